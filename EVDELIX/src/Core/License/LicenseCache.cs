#region Using declarations
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EVDELIX.Common;
#endregion

namespace EVDELIX.Core.License
{
    /// <summary>
    /// In-memory licence state per product; a missing product reads as NotFound rather than
    /// Unknown.
    /// </summary>
    internal class LicenseCache
    {
	    private Dictionary<Product, LicenseState> states = null;

	    /// <summary>
	    /// Add a LicenseState to the product cache. Under the hood this utilizes the use of the Product which is the enum license product based.
	    /// </summary>
	    public void Add(Product product, LicenseState state)
	    {
		    if (this.states == null)
			    return;

		    // Add keeps the first state stored for a product; use AddOrUpdate to replace it.
		    if (!this.states.ContainsKey(product))
		    {
				this.states.Add(product, state);
		    }
	    }

	    /// <summary>
	    /// Add or Update a LicenseState to the product cache.  Under the hood this utilizes the use of the Product which is the enum license product based.
	    /// </summary>
	    public void AddOrUpdate(Product product, LicenseState state)
	    {
		    if (this.states == null)
			    return;

		    if (this.states.ContainsKey(product))
		    {
			    this.states[product] = state;
		    }
		    else
		    {
				this.states.Add(product, state);
		    }
	    }

	    /// <summary>
	    /// Gets the LicenseState from the product cache. Under the hood this utilizes the use of the Product which is the enum license product based.
	    /// </summary>
	    public LicenseState Get(Product product)
	    {
		    // Unknown means no dictionary exists; NotFound means the product has no entry.
		    return this.states == null ? LicenseState.Unknown : this.states.ContainsKey(product) ? this.states[product] : LicenseState.NotFound;
	    }



	    /// <summary>
	    /// Removes a product from the product cache
	    /// </summary>
	    public void Remove(Product product)
	    {
		    if (this.states == null)
			    return;
		    this.states.Remove(product);
	    }



	    /// <summary>
	    /// Clears all products from the license cache
	    /// </summary>
	    public void Clear()
	    {
		    if (this.states == null)
			    return;
		    this.states.Clear();
	    }

	    /// <summary>
	    /// The dictionary is created here, so the null checks in the other members only return
	    /// early if it is absent.
	    /// </summary>
	    public LicenseCache()
	    {
		    if (this.states == null)
			    this.states = new Dictionary<Product, LicenseState>();
	    }
    }
}
