/*
 * Keeps one license per product in a dictionary and persists the set to an encoded license file
 * guarded by SHA-256 hashes. AddLicense queues any product whose key is already present, and
 * CheckDuplicateLicences later drops every queued product. SaveToFile writes a magic-word prefix,
 * a header row bound to the machine UID and the check dates, one row per license, and a closing
 * digest over all rows. LoadFromFile rebuilds the same running string from the rows it reads and
 * accepts the licenses only when that digest matches. Load failures set Error instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime;
using EVDELIX.Common;
using EVDELIX.Util;

namespace EVDELIX.Core.License
{
    internal class Licenses : IDisposable
    {
        #region Members

        /// <summary>
        /// Mixed into every row hash: before the text for the hash stored inside a row, and after
        /// it for the closing digest. Load and save must use the same value.
        /// </summary>
        private const String HashSalt = "<HASH_SALT>";

        private Dictionary<Product, License> licensesList;
        /// <summary>
        /// Can hold the same product more than once; that is harmless because removing a missing
        /// key does nothing.
        /// </summary>
        private List<Product> licensesToRemove;

        private DateTime lastOnlineCheck = DateTime.MinValue;
        private DateTime lastOfflineCheck = DateTime.MinValue;

        #endregion Members

    	#region Properties

    	public LicenseMode Mode { get; private set; }
    	public bool Error { get; private set; }
    	/// <summary>
    	/// Setting the online check also moves the offline check to the same time, so a distinct
    	/// offline value must be set afterwards, as LoadFromFile does.
    	/// </summary>
    	public DateTime LastOnlineCheck { get { return lastOnlineCheck; } set { lastOnlineCheck = value; lastOfflineCheck = value; } }
    	public DateTime LastOfflineCheck { get { return lastOfflineCheck; } set { lastOfflineCheck = value; } }

    	/// <summary>
    	/// -1 marks a disposed instance, as distinct from 0 for an empty list.
    	/// </summary>
    	public int Count
        {
            get
            {
                if (licensesList == null)
                    return -1;

                return licensesList.Count;
            }
        }
        public Dictionary<Product, License> AllLicenses { get { return licensesList; } }

        /// <summary>
        /// Returns null both for an unknown product and after Dispose.
        /// </summary>
        public License this[Product index]
        {
            get
            {
                License license;

                if (licensesList != null && licensesList.TryGetValue(index, out license))
                    return license;

                return null;
            }
        }

        #endregion Properties

        #region Methods

        public Licenses()
        {
            Debug.WriteLine("Create Licenses");

            licensesList = new Dictionary<Product, License>();
            licensesToRemove = new List<Product>();

            // Set through the property so both check dates start at MinValue; SaveToFile refuses
            // to write while the online check is still MinValue.
            LastOnlineCheck = DateTime.MinValue;

            Mode = LicenseMode.OffLine;

            Error = false;
        }

        /// <summary>
        /// Only Count, the indexer, Clear and CheckDuplicateLicences check for the nulled lists;
        /// AddLicense, LoadFromFile and SaveToFile use them directly.
        /// </summary>
        public void Dispose()
        {
            Debug.WriteLine("Dispose Licenses");

            if (licensesList != null)
            {
                licensesList.Clear();

                licensesList = null;
            }

            if (licensesToRemove != null)
            {
                licensesToRemove.Clear();

                licensesToRemove = null;
            }
        }

        public void Clear()
        {
            Debug.WriteLine("Clear Licences");

            if (licensesList != null)
                licensesList.Clear();

            if (licensesToRemove != null)
                licensesToRemove.Clear();
        }

        public void AddLicense(Product product, LicenseType licenseType, int daysToExpire)
        {
            License license = new License { Product = product, LicenseType = licenseType, DaysToExpire = daysToExpire };

            AddLicense(license);
        }

        /// <summary>
        /// A repeated product is not replaced. If product A is added twice, the first license stays
        /// and A is queued, so after CheckDuplicateLicences no license for A remains. Null is
        /// ignored.
        /// </summary>
        public void AddLicense(License license)
        {
            if (license == null)
                return;

            if (licensesList.ContainsKey(license.Product))
                licensesToRemove.Add(license.Product);
            else
                licensesList.Add(license.Product, license);
        }

        /// <summary>
        /// Meant to run after a batch of AddLicense calls and before the list is used or saved.
        /// </summary>
        public void CheckDuplicateLicences()
        {
            if (licensesToRemove == null)
                return;

            if (licensesToRemove.Count <= 0)
                return;

            foreach (Product product in licensesToRemove)
                licensesList.Remove(product);

            licensesToRemove.Clear();
        }

        /// <summary>
        /// After the outer decode, a row must be "hash|encodedItem". Splitting yields two parts
        /// only if the encoded item contains no '|', while the decoded item may contain several.
        /// </summary>
        private int GetRowContext(Security security, String context, out String dataHash, out String dataItem)
        {
            /*
               Return Value:
                    0 => Success
                    1 => Bad format
                    2 => Bad hash item
                    3 => Empty item
            */

            dataHash = "";
            dataItem = "";

            String rowDecoded = (String)security.Decode(context);

            String[] columnArray = (String[])rowDecoded.Split('|');

            if (columnArray.Length != 2)
                return 1;

            String hashRead = columnArray[0];
            String itemRead = (String)security.Decode(columnArray[1]);

            // Salt comes before the item here, matching the hash that SaveToFile writes inside
            // each row.
            if (!hashRead.Equals(SecurityUtils.HashSHA256(HashSalt + itemRead)))
                return 2;

            String[] dataArray = (String[])itemRead.Split('|');

            if (dataArray.Length == 0)
                return 3;

            dataHash = hashRead;
            dataItem = itemRead;

            return 0;
        }

        public void LoadFromFile()
        {
            License license;

            String filePath = Constants.License_File;

            // The list is cleared first, and licenses are added only after the closing digest
            // passes, so a file rejected at any check leaves the list empty.
            licensesList.Clear();

            StreamReader streamReader = null;

            try
            {
                if (!File.Exists(filePath))
                {
                    Error = true;

                    return;
                }

                List<String> licensesDataItemsTemp = new List<String>();

                String itemLine;

                streamReader = new StreamReader(filePath);

                itemLine = streamReader.ReadLine();

                String dataHash = "";

                // SaveToFile writes the magic-word prefix without a newline, so the first line
                // holds the prefix and the encoded header row. The remainder handed back is
                // expected to start with "LH". A remainder shorter than two characters makes
                // Substring throw, which the catch turns into Error.
                Security security = new Security(itemLine, out dataHash);

                if (dataHash.Substring(0, 2) != "LH")
                {
                    streamReader.Close();

                    Error = true;

                    return;
                }

                // Starts the running string exactly as SaveToFile starts strToEncrypt, so the two
                // digests can match.
                String dataHashTemp = security.GetMagicalWord() + "LH";

                itemLine = dataHash.Substring(2);

                String context = "", dataItemRead = "";

                int validity = GetRowContext(security, itemLine, out context, out dataItemRead);

                if (validity == 1)
                {
                    streamReader.Close();

                    Error = true;

                    return;
                }

                if (validity == 2)
                {
                    streamReader.Close();

                    Error = true;

                    return;
                }

                /*
                    EVDELIXLicensesItemsArray
                      0 => Machine UID
                      1 => Last Check On Line
                      2 => Time Check Off Line
                      3 => Number Licences
                */
                String[] EVDELIXLicensesItemsArray = (String[])dataItemRead.Split('|');

                // Binds the file to this machine: a file copied from another computer fails here.
                if (EVDELIXLicensesItemsArray[0] != EvdelixLicenseManager.Instance.ComputerUID)
                {
                    streamReader.Close();

                    Error = true;

                    return;
                }

                // The order matters: the LastOnlineCheck setter also overwrites the offline date,
                // so the offline date must be assigned second.
                LastOnlineCheck = Convert.ToDateTime(EVDELIXLicensesItemsArray[1]);
                LastOfflineCheck = Convert.ToDateTime(EVDELIXLicensesItemsArray[2]);

                int count = Convert.ToInt32(EVDELIXLicensesItemsArray[3]);

                // Here the salt follows the item, the same form SaveToFile uses for the closing
                // digest.
                dataHashTemp += SecurityUtils.HashSHA256(dataItemRead + HashSalt) + security.Encode(dataItemRead);

                // Reads at most the declared count of rows and stops early at the end of the
                // stream.
                for (int i = 0; (!(streamReader.EndOfStream)) && i < count; i++)
                {
                    itemLine = streamReader.ReadLine();

                    validity = GetRowContext(security, itemLine, out context, out dataItemRead);

                    // A row that fails validation is skipped and also left out of the running
                    // string. Because save hashed every row, the closing digest then fails to
                    // match and the whole file is rejected.
                    if (validity == 0)
                    {
                        licensesDataItemsTemp.Add(dataItemRead);

                        dataHashTemp += SecurityUtils.HashSHA256(dataItemRead + HashSalt) + security.Encode(dataItemRead);
                    }
                }

                itemLine = streamReader.ReadLine();

                // The last line holds the encoded digest of the whole running string.
                if (security.Decode(itemLine) != SecurityUtils.HashSHA256(dataHashTemp))
                {
                    streamReader.Close();

                    Error = true;

                    return;
                }

                Mode = LicenseMode.OffLine;

                // Unlike AddLicense, a repeated product here overwrites the earlier entry, so the
                // last row wins. Rows that License.FromString flags with an error are skipped.
                foreach (String strLicense in licensesDataItemsTemp)
                {
                    license = (License)License.FromString(strLicense);

                    if (license.Error)
                        continue;

                    if (licensesList.ContainsKey(license.Product))
                        licensesList[license.Product] = license;
                    else
                        licensesList.Add(license.Product, license);
                }
            }
            catch (Exception)
            {
                // Covers parse failures as well, such as a malformed date or count in the header.
                Error = true;
            }
            finally
            {
                if (streamReader != null)
                {
                    streamReader.Close();
                    streamReader.Dispose();
                    streamReader = null;
                }
            }
        }

        public void SaveToFile()
        {
            StreamWriter streamWriter = null;

            // These checks run before the try block, so they throw to the caller instead of
            // reaching the error dialog.
            if (String.IsNullOrEmpty(EvdelixLicenseManager.Instance.ComputerUID))
                throw new Exception("Computer UID is NULL");

            if (LastOnlineCheck == DateTime.MinValue)
                throw new Exception("Last Online Check is NULL");

            if (licensesList.Count == 0)
                throw new Exception("Licenses is NULL");

            try
            {
                Random random = new Random();

                // Fresh random parameters are picked on each save, so saving the same data twice
                // gives different file text. The load side rebuilds its Security from the first
                // line, which starts with this object's magic word.
                Security security = new Security(random.Next(25), random.Next(25), random.Next(20), random.Next(74));

                String dataHash = security.GetMagicalWord() + "LH";

                List<String> licensesDataItems = new List<String>();

                // Dates are written with ToShortDateString, so the time of day is lost: a check at
                // 14:30 reads back as midnight of that day. The count field equals the number of
                // license rows that follow.
                licensesDataItems.Add(EvdelixLicenseManager.Instance.ComputerUID + "|" + LastOnlineCheck.ToShortDateString() + "|" + LastOfflineCheck.ToShortDateString() + "|" + licensesList.Count);

                foreach (KeyValuePair<Product, License> keyValuePair in licensesList)
                {
                    licensesDataItems.Add(keyValuePair.Value.ToString());
                }

                String strToEncrypt = dataHash;

                String strFilePath = VariousUtil.GetPath(Constants.License_File, "");

                // The old file is deleted before the new one is opened, so a failure after this
                // point leaves no license file.
                if (File.Exists(strFilePath))
                    File.Delete(strFilePath);

                streamWriter = new StreamWriter(strFilePath);

                // Write rather than WriteLine keeps the prefix and the header row on one line,
                // which LoadFromFile then splits.
                streamWriter.Write(dataHash);
                foreach (String line in licensesDataItems)
                {
                    // Each row is Encode(hash(salt + line) + "|" + Encode(line)), the shape
                    // GetRowContext takes apart.
                    streamWriter.WriteLine(security.Encode(SecurityUtils.HashSHA256(HashSalt + line) + "|" + security.Encode(line)));
                    strToEncrypt += SecurityUtils.HashSHA256(line + HashSalt) + security.Encode(line);
                }
                streamWriter.WriteLine(security.Encode(SecurityUtils.HashSHA256(strToEncrypt)));

                streamWriter.Flush();
            }
            catch (Exception ex)
            {
                // Errors are shown and logged but not rethrown, so the caller cannot tell that the
                // save failed.
                Gui.Dialogs.ShowErrorDialog("An error occurred saving license ftom file.\n" + ex.Message, "", true, false);
                Logger.Instance.LogAndError("Licenses", "Save licenses from file error", ex, "");
            }
            finally
            {
                if (streamWriter != null)
                {
                    streamWriter.Close();
                    streamWriter.Dispose();
                    streamWriter = null;
                }
            }
        }

        #endregion Methods
    }
}
