/*
 * Describes one custom levels file listed in a license response: its file name, number, display
 * name and licensed product. Setting Active to false also deletes that file from the custom levels
 * folder on disk.
 */
namespace EVDELIX.Core.License.ResponseObjects
{
    #region Using declarations
    using System;
    using EVDELIX.Common;
    #endregion

    internal class CustomLevelsFile
    {
        #region Fields
        private Boolean active;
        #endregion

        #region Properties
		public String FileName
		{
			get;
			private set;
		}

        public Product LicensedProduct
        {
            get;
            private set;
        }

        public Int32 UID
        {
            get;
            private set;
        }

        public String Name
        {
            get;
            private set;
        }

        public Boolean Active
        {
            get { return active; }
            set
            {
                active = value;
                if (active == false)
                    DeleteCustomLevelsFile();
            }
        }
        #endregion

        #region Methods
        public CustomLevelsFile(String fileName, Int32 uid, String name, Product licensedProduct = Product.None)
        {
            // This sets the field directly rather than Active, so creating an entry never deletes
            // its file.
            this.active = false;
            this.FileName = fileName;
            this.UID = uid;
            this.Name = name;
            this.LicensedProduct = licensedProduct;
        }

        private void DeleteCustomLevelsFile()
        {
            // The path is the folder constant joined directly with FileName. The existence check
            // keeps a repeated deactivation from failing once the file is gone.
            if (System.IO.File.Exists(Constants.Path_CustomLevels + FileName))
                System.IO.File.Delete(Constants.Path_CustomLevels + FileName);
        }
        #endregion
    }
}
