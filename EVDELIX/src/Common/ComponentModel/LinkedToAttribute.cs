/*
 * Attribute linking a target either to one Product or to a products string. Each constructor sets
 * only its own property and leaves the other at its default value.
 */
using System;

namespace EVDELIX.Common.ComponentModel
{
    internal class LinkedToAttribute : System.Attribute
    {
        public Product Product { get; private set; }
        public string Products { get; private set; }

        public LinkedToAttribute(Product product) 
        {
            Product = product;
        }

        public LinkedToAttribute(string products)
        {
            Products = products;
        }
    }
}
