/*
 * Turns a license response into a list of CustomLevelsFile entries, one for each pipe-separated
 * string. ParseResponseData replaces the list when the response is not empty. It resolves each
 * entry's product through GetProductByCodeName and skips entries whose product cannot be resolved.
 * A parse failure is shown in an error dialog. Clear empties the list.
 */
namespace EVDELIX.Core.License.ResponseObjects
{
    #region Using declarations
    using System;
    using System.Collections.Generic;
    using EVDELIX.Common;
    using EVDELIX.Gui;
    using EVDELIX.Util.Extensions;
    #endregion

    internal class CustomLevelsFiles : IResponseObject
    {
        #region Properties
        public List<CustomLevelsFile> Files
        {
            get;
            private set;
        }
        #endregion

        #region Methods
        public CustomLevelsFiles(List<String> responseData = null) : base()
        {
            Files = new List<CustomLevelsFile>();
            this.ParseResponseData(responseData);
        }

        private Product? GetProductByCodeName(String codeName)
        {
            if (codeName.IsEmpty())
                return null;

            // Checks every Product value and returns the first one whose license product name
            // exactly equals codeName. Null means no match, and the caller then drops the entry.
            foreach (Product product in Enum.GetValues(typeof(Product)))
            {
                if (product.GetLicenseProductName().Equals(codeName))
                    return product;
            }
            return null;
        }

        /// <summary>
        /// Parses the response data received from the server, one pipe-separated entry per file
        /// </summary>
        /// <param name="responseData"></param>
        public void ParseResponseData(List<String> responseData)
        {
            if (responseData == null) return;
            if (responseData.Count == 0) return;

            try
            {
                Files.Clear();
                Product? product; // PRODUCT_CODE
                Int32 uid; // UID
                
                foreach (String levelFileName in responseData)
                {
                    // Fields 0 to 4 are read, so an entry with fewer than five fields throws. The
                    // catch shows the dialog, the files added before it stay and the entries after
                    // it are not read.
                    String[] fileSplit = levelFileName.Split('|');
                    product = null;
                    if (fileSplit[1].IsEmpty())
                    {
                        product = Product.None;
                    }
                    else
                    {
                        product = GetProductByCodeName(fileSplit[2]);
                    }
                    // A missing UID becomes -1, and a non-numeric one makes Convert.ToInt32 throw.
                    // For example, "levels.dat||||Easy" has an empty field 1, so it is added as
                    // Product.None with UID -1 and the name "Easy".
                    uid = -1;
                    if (!fileSplit[3].IsEmpty())
                    {
                        uid = Convert.ToInt32(fileSplit[3]);
                    }
                    if (product.HasValue)
                    {
                        Files.Add(new CustomLevelsFile(fileSplit[0],
                                                            uid,
                                                            fileSplit[4],
                                                            product.Value));
                    }
                }
            }
            catch (Exception e)
            {
                Dialogs.ShowErrorDialog(e.Message, "", true, false);
            }
        }

        public void Clear()
        {
            if (Files == null) return;
            Files.Clear();
        }
    }
    #endregion
}
