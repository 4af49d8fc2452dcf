/*
 * Collects license IDs and pastes them onto a target CUID through the license API. Add fills the
 * list, ProcessPaste sets the target, sends GetAPIData's array through CopyAssignedLicenses, then
 * reads the manager's current request to set ResultMessage. Clear empties the IDs and both CUIDs.
 */
using System.Collections.Generic;

namespace EVDELIX.Core.License
{
    internal class AssignedProductsCache : IAPIDataProvider
    {
        public string FromCUID { get; set; }
        public string ToCUID { get; set; }
        public List<int> License_IDs { get; set; }
        /// <summary>
        /// Yields -1 when the list is null, so an empty list (0) stays distinguishable.
        /// </summary>
        public int Count => License_IDs?.Count ?? -1;

        public string ResultMessage { get; private set; }

        public void ProcessPaste(string toCUID)
        {
            ToCUID = toCUID;
            APICommandRequests.CopyAssignedLicenses(GetAPIData());
            var request = EvdelixLicenseManager.Instance.API?.CurrentRequest;
            // A missing request or a response with an error both give the failure message.
            ResultMessage = request == null || request.Response.HasError ? "The licenses could not be pasted." : "The licenses have been pasted.";
        }

        public AssignedProductsCache()
        {
            License_IDs = new List<int>();
        }

        public void Add(int license_ID)
        {
            if (License_IDs == null)
                return;

            License_IDs.Add(license_ID);
        }

        public void Clear()
        {
            if (License_IDs != null)
                License_IDs.Clear();

            ToCUID = "";
            FromCUID = "";
        }

        public string[] GetAPIData()
        {
            // Without a target or any IDs this returns null.
            if (string.IsNullOrEmpty(ToCUID))
                return null;

            if (License_IDs == null || License_IDs.Count == 0)
                return null;

            var list = License_IDs.ConvertAll(x => x.ToString());
            // The target CUID comes first, then the IDs; target "B" with IDs 5 and 7 gives ["B",
            // "5", "7"].
            list.Insert(0, ToCUID);
            return list.ToArray();
        }
    }
}
