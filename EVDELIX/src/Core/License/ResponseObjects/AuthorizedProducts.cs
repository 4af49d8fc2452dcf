/*
 * Holds the product codes that a license response grants and checks codes against them. The
 * constructor creates an empty list and passes any response to ParseResponseData, which replaces
 * the list only when the response has entries. Clear empties the list, and IsAuthorized looks
 * codes up in it.
 */
namespace EVDELIX.Core.License.ResponseObjects
{
    #region Using declarations
    using System;
    using System.Collections.Generic;
    using EVDELIX.Gui;
    #endregion

    internal class AuthorizedProducts : IResponseObject
    {
        #region Properties
        public List<String> Products
        {
            get;
            private set;
        }
            #endregion

        #region Methods
        public AuthorizedProducts(List<String> responseData = null) : base()
        {
            Products = new List<string>();
            this.ParseResponseData(responseData);
        }

        public void ParseResponseData(List<String> responseData)
        {
            // Data arrives as: ["Product_code1"]["Product_code_n"]
            if (responseData == null) return;
            // An empty response returns before Clear, so the codes stored earlier stay in place.
            if (responseData.Count == 0) return;

            try
            {
                Products.Clear();
                foreach (String productCode in responseData)
                {
                    Products.Add(productCode);
                }
            }
            catch (Exception e)
            {
                Dialogs.ShowErrorDialog(e.Message, "", true, false);
            }
        }

        public void Clear()
        {
            if (Products == null) return;
            Products.Clear();
        }

        public Boolean IsAuthorized(String productCode)
        {
            if (Products == null) return false;

            // Contains compares whole strings exactly and is case-sensitive, so "abc" does not
            // match "ABC".
            return Products.Contains(productCode);
        }

        #endregion
    }
}
