/*
 * Keeps, for each licensed product, a list of custom level XML files obtained from the license
 * API, and downloads the active ones from a server URL into the local custom levels folder,
 * reloading all levels when any download succeeds. The single shared instance must be started with
 * Start, which fetches the URL, rebuilds Services, creates the repeating timer, applies saved
 * settings, starts the timer and runs one download pass at once. Services is read by timer threads
 * and rebuilt by callers, and UpdatingLock guards both. SaveXMLSettings writes the interval and
 * Active flags in the layout LoadXMLSettings reads back.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Timers;
using System.Collections.Generic;
using System.Net;
using System.Xml;
using System.Threading;

using EVDELIX.Core.License;
using EVDELIX.Core.License.ResponseObjects;

using Timer = System.Timers.Timer;

namespace EVDELIX.Common.CustomLevel {
    /// <summary>
    /// Custom levels services
    /// </summary>
    internal class CustomLevelsServices : LoggableObjectBase {
        /// <summary>
        /// Instance lock object (static)
        /// </summary>
        static object instanceLock = new object();

        /// <summary>
        /// Services update lock
        /// </summary>
        private object updatingLock = new object();

        /// <summary>
        /// Download timer
        /// </summary>
        private Timer downloadTimer;

        /// <summary>
        /// Location of custom levels XML server
        /// </summary>
        private String url;

        /// <summary>
        /// Update time interval
        /// </summary>
        private int downloadIntervalInMinutes = 1;

        /// <summary>
        /// Custom levels services
        /// </summary>
        private Dictionary<Product, CustomLevelsService> services;

        /// <summary>
        /// Instance object (static)
        /// </summary>
        static object instance;

        /// <summary>
        /// Gets the server location (where is available xml files with custom levels)
        /// </summary>
        public String URL {
            get {
                return this.url;
            }
            private set {
                this.url = value;
            }
        }

        /// <summary>
        /// Gets the list of custom levels services
        /// </summary>
        public Dictionary<Product, CustomLevelsService> Services {
            get {
                return this.services;
            }
            private set {
                this.services = value;
            }
        }

        /// <summary>
        /// Gets or sets the interval for querying the custom levels xml file in minutes
        /// </summary>
        public int DownloadIntervalInMinutes {
            get {
                return this.downloadIntervalInMinutes;
            }
            set {
                // The comparison uses the raw value and the stored value is then clamped, so
                // setting 0 or a negative number while the interval is 1 still stores 1, which is
                // 60000 ms.
                if (this.downloadIntervalInMinutes != value) {
                    this.downloadIntervalInMinutes = Math.Max(1, value);
                    // Before Start has created the timer only the field changes, and Start reads
                    // it when building the timer; LoadXMLSettings runs after the timer exists, so
                    // a loaded interval reaches the timer through this branch.
                    if (this.downloadTimer != null) {
                        this.downloadTimer.Interval = this.downloadIntervalInMinutes * 1000 * 60;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the Services update locker
        /// </summary>
        public object UpdatingLock {
            get {
                return this.updatingLock;
            }
        }

        /// <summary>
        /// Gets the instance object of CustomLevelsServices
        /// </summary>
        public static CustomLevelsServices Instance {
            get {
                // Lazy creation under a static lock, so concurrent first callers all get the same
                // object.
                lock (CustomLevelsServices.instanceLock) {
                    if (CustomLevelsServices.instance == null) {
                        CustomLevelsServices.instance = new CustomLevelsServices();
                    }
                    return ((CustomLevelsServices)CustomLevelsServices.instance);
                }
            }
        }

        /// <summary>
        /// Start the service
        /// </summary>
        public void Start() {
            this.GetCustomLevelsFilesURL();
            // Services must be filled before LoadXMLSettings, which skips products missing from
            // Services and finds files by UID, so saved Active flags only apply to files already
            // listed.
            this.GetCustomLevelsServices();
            // Created disabled, with the handler attached before DownloadingStart enables it;
            // System.Timers.Timer repeats by default and raises Elapsed on a thread-pool thread.
            this.downloadTimer = new Timer(((double)(this.downloadIntervalInMinutes * 1000 * 60)));
            this.downloadTimer.Enabled = false;

            this.downloadTimer.Elapsed += new ElapsedEventHandler(this.DownloadCustomLevelsFilesHandler);

            this.LoadXMLSettings();
            this.DownloadingStart();
            Logger.Instance.Log("CustomLevelsServices->Start", "Custom levels service started, download interval " + this.DownloadIntervalInMinutes + " min");
            // The first pass runs synchronously on the calling thread rather than waiting a full
            // interval.
            this.DownloadCustomLevelsFiles();
        }

        /// <summary>
        /// Stop the service
        /// </summary>
        public void Stop() {
            // Expects Start to have run, because the timer is dereferenced on the next line
            // without the null check DownloadingStart and DownloadingStop use; a new delegate for
            // the same method and target removes the handler added in Start.
            this.DownloadingStop();
            this.downloadTimer.Elapsed -= new ElapsedEventHandler(this.DownloadCustomLevelsFilesHandler);
            Logger.Instance.Log("CustomLevelsServices->Stop");
        }

        /// <summary>
        /// Starts repetitive downloading of custom levels XML files
        /// </summary>
        public void DownloadingStart() {
            if(this.downloadTimer == null)
            {
                return;
            }
            this.downloadTimer.Start();
        }

        /// <summary>
        /// Stops repetitive downloading of custom levels XML files
        /// </summary>
        public void DownloadingStop() {
            if (this.downloadTimer == null) {
                return;
            }
            this.downloadTimer.Stop();
        }

        /// <summary>
        /// Download the custom levels XML file in the list of services
        /// </summary>
        public void DownloadCustomLevelsFiles() {
            // The handler ignores its arguments, so a manual pass can pass nulls and shares the
            // same locking as timer passes.
            this.DownloadCustomLevelsFilesHandler(null, null);
        }

        /// <summary>
        /// Get custom levels files URL
        /// </summary>
        public void GetCustomLevelsFilesURL() {
            APIEngine _api = (APIEngine)EvdelixLicenseManager.Instance.API;

            if (_api == null) {
                return;
            }

            // The result is read back through _api.CurrentRequest rather than a return value.
            APICommandRequests.GetCustomLevelsURL();

            if (_api.CurrentRequest == null) {
                return;
            }

            // URL is emptied only once a request exists; if the API or request is missing the
            // previous URL is kept, while an error or null response leaves it empty, which makes
            // the download handler do nothing.
            this.URL = "";

            if (_api.CurrentRequest.Response.HasError) {
                this._WriteError("Error while getting URL for custom levels files, error: " + _api.CurrentRequest.Response.Error.FullDescription);
                return;
            }

            string url = (string)_api.CurrentRequest.Response.ResponseObject;

            if (url == null) {
                return;
            }

            this.URL = url;
        }

        /// <summary>
        /// Get the all custom levels satus
        /// </summary>
        public void GetCustomLevelsServices() {
            APIEngine _api = null;
            object updateLock = this.UpdatingLock;
            bool locked = false;
            CustomLevelsService currentService;

            // The dictionary is cleared in its own short lock and the lock is released during the
            // API call, so other threads can briefly see an empty Services; on any later failure
            // it stays empty rather than null.
            try {
                Monitor.Enter(updateLock, ref locked);
                if (this.Services == null) {
                    this.Services = new Dictionary<Product, CustomLevelsService>();
                }
                else {
                    this.Services.Clear();
                }
            }
            finally {
                if (locked) Monitor.Exit(updateLock);
            }

            _api = (APIEngine)EvdelixLicenseManager.Instance.API;

            if (_api == null) {
                return;
            }

            APICommandRequests.GetAssignedCustomLevelsFiles();

            if (_api.CurrentRequest == null) {
                return;
            }

            if (_api.CurrentRequest.Response.HasError) {
                Logger.Instance.Error("CustomLevelsServices->GetCustomLevelsServices", "Error while getting assigned custom levels file, " + _api.CurrentRequest.Response.Error.FullDescription);
                return;
            }

            CustomLevelsFiles currentResponseObject = (CustomLevelsFiles)_api.CurrentRequest.Response.ResponseObject;

            if (currentResponseObject == null) {
                return;
            }

            locked = false;
            try {
                Monitor.Enter(updateLock, ref locked);

                foreach (CustomLevelsFile file in currentResponseObject.Files) {
                    // Files for Product.None skip the license check; any other product is kept
                    // only when its license verifies.
                    if (file.LicensedProduct != Product.None && !EvdelixLicenseManager.Instance.SimplyVerifyLicense(file.LicensedProduct)) {
                        continue;
                    }

                    //add service if not exists
                    if (!this.Services.ContainsKey(file.LicensedProduct)) {
                        // The first file of a product creates its service; later files of the same
                        // product are appended below. Each entry is a new CustomLevelsFile built
                        // from the response fields.
                        currentService = new CustomLevelsService();

                        currentService.CustomLevelsFiles.Add(new CustomLevelsFile(file.FileName, file.UID, file.Name, file.LicensedProduct));

                        this.Services.Add(file.LicensedProduct, currentService);

                        continue;
                    }

                    this.Services[file.LicensedProduct].CustomLevelsFiles.Add(new CustomLevelsFile(file.FileName, file.UID, file.Name, file.LicensedProduct));
                }
            }
            finally {
                if (locked) Monitor.Exit(updateLock);
            }
        }

        /// <summary>
        /// Load the settings from XML
        /// </summary>
        public void LoadXMLSettings() {
            if (!File.Exists(Constants.CustomLevelsService_SettingsFilename)) return;

            try {
                XmlDocument xmlDoc = new XmlDocument();
                // No resolver, so external DTDs or entities referenced by the settings file are
                // not fetched.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(Constants.CustomLevelsService_SettingsFilename);

                // The root is taken as the document's first node; if that node is not an element
                // the cast throws and the catch logs it.
                XmlElement customLevelsServices = (XmlElement)xmlDoc.FirstChild;
                XmlNodeList tmpNodeList, tmpNodeList1;

                // GetElementsByTagName searches all descendants; the value goes through the
                // property setter so it is clamped to at least 1 and the running timer is updated.
                tmpNodeList = customLevelsServices.GetElementsByTagName("downloadIntervalInMinutes");
                if (tmpNodeList != null)
                {
                    this.DownloadIntervalInMinutes = Convert.ToInt32(tmpNodeList[0].InnerText);
                }

                tmpNodeList = customLevelsServices.GetElementsByTagName("files");
                if (tmpNodeList == null)
                {
                    return;
                }

                CustomLevelsFile tmpFile;
                int tmpUID;

                // Any exception here, such as a missing element or attribute or a non-numeric uid,
                // abandons the rest of the load and is only logged.
                foreach (XmlElement file in tmpNodeList[0].ChildNodes) {
                    Product tmpProduct;

                    // Enum.TryParse accepts member names and numeric strings; unrecognised
                    // products are skipped.
                    if (Enum.TryParse(file.Attributes["product"].Value, out tmpProduct) == false) {
                        continue;
                    }

                    if (this.Services.ContainsKey(tmpProduct) == false) {
                        continue;
                    }

                    tmpNodeList1 = file.ChildNodes;
                    foreach (XmlElement tmpFileData in tmpNodeList1) {
                        tmpUID = Convert.ToInt32(tmpFileData.Attributes["uid"].Value);
                        tmpFile = this.Services[tmpProduct].FindCustomLevelsFileByUID(tmpUID);

                        if (tmpFile == null) {
                            continue;
                        }

                        // Case-insensitive match with "True", so "true" or "TRUE" activate the
                        // file and any other text deactivates it.
                        tmpFile.Active = tmpFileData.InnerText.ToUpper() == bool.TrueString.ToUpper();
                    }
                }

                xmlDoc = null;
            }
            catch (Exception ex) {
                Logger.Instance.Error("CustomLevelsService->LoadXmlSettings failed", ex.Message + ", " + ex.Source);
            }
        }

        /// <summary>
        /// Save the settings to XML
        /// </summary>
        public void SaveXMLSettings() {
            try {
                XmlDocument xmlDoc = new XmlDocument();
                // Layout: settings root with description and version attributes, a
                // downloadIntervalInMinutes element, then files holding one file element per
                // product with an active child per level file.
                XmlElement customLevelsServices = (XmlElement)xmlDoc.AppendChild(xmlDoc.CreateElement("settings"));
                XmlElement tmpNode;
                XmlNode nodesFiles;

                customLevelsServices.SetAttribute("description", "Custom levels");
                customLevelsServices.SetAttribute("version", "1.0");

                tmpNode = (XmlElement)customLevelsServices.AppendChild(xmlDoc.CreateElement("downloadIntervalInMinutes"));
                tmpNode.InnerText = this.DownloadIntervalInMinutes.ToString();
                nodesFiles = customLevelsServices.AppendChild(xmlDoc.CreateElement("files"));

                XmlElement nodeFile;

                foreach (KeyValuePair<Product, CustomLevelsService> service in this.Services) {
                    nodeFile = (XmlElement)nodesFiles.AppendChild(xmlDoc.CreateElement("file"));
                    nodeFile.SetAttribute("product", service.Key.ToString());

                    foreach (CustomLevelsFile file in service.Value.CustomLevelsFiles) {
                        tmpNode = (XmlElement)nodeFile.AppendChild(xmlDoc.CreateElement("active"));
                        tmpNode.SetAttribute("uid", file.UID.ToString());
                        // bool.ToString gives "True" or "False", e.g. <active
                        // uid="7">True</active>, matching the comparison in LoadXMLSettings.
                        tmpNode.InnerText = file.Active.ToString();
                    }
                }

                // Overwrites the whole settings file; products or files absent from Services at
                // this moment are not written.
                xmlDoc.Save(Constants.CustomLevelsService_SettingsFilename);
                xmlDoc = null;
            }
            catch (Exception ex) {
                Logger.Instance.Error("CustomLevelsService->SaveXmlSettings failed", ex.Message + ", " + ex.Source);
            }
        }

        /// <summary>
        /// Check the connection to custom levels XML server
        /// </summary>
        /// <returns>true if server is avaiable, otherwise false</returns>
        public bool CheckCustomLevelsServer() {
            string[] tmpURI;

            if (String.IsNullOrEmpty(this.URL)) {
                return false;
            }

            Ping customLevelsServer = new Ping();
            tmpURI = this.URL.Replace("http://", "").Replace("https://", "").Split('/');

            // Send throws on resolution or network failure, which counts as an unavailable server.
            PingReply reply;
            try {
                // An ICMP echo, so a server that answers HTTP but not pings is reported as
                // unavailable.
                reply = customLevelsServer.Send(tmpURI[0]);
            }
            catch (PingException) {
                return false;
            }
            if (reply.Status != System.Net.NetworkInformation.IPStatus.Success) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handler, handles the download of custom levels XML files
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownloadCustomLevelsFilesHandler(object sender, ElapsedEventArgs e) {
            bool needActualizeCustomLevels = false;
            object updateLock = this.UpdatingLock;
            bool locked = false;

            try {
                // The lock is held for the whole pass, including the ping and every download, so
                // GetCustomLevelsServices waits before clearing Services; the early returns still
                // release it in the finally.
                Monitor.Enter(updateLock, ref locked);

                if (this.Services == null || String.IsNullOrEmpty(this.URL)) {
                    return;
                }

                if (!this.CheckCustomLevelsServer()) {
                    Logger.Instance.Error("CustomLevelsService->DownloadCustomLevelsFilesHandler: Couldn't connect to specified custom levels server.", (Exception)null);
                    return;
                }

                foreach (KeyValuePair<Product, CustomLevelsService> kvp in this.Services) {
                    foreach (CustomLevelsFile file in kvp.Value.CustomLevelsFiles) {
                        if (!file.Active) {
                            continue;
                        }

                        // File names come from the license API response; a name that resolves
                        // outside the custom levels folder, e.g. containing "..", is logged and
                        // skipped.
                        if (!IsPathInsideFolder(Constants.Path_CustomLevels, Constants.Path_CustomLevels + file.FileName)) {
                            Logger.Instance.Error("CustomLevelsService->DownloadCustomLevelsFilesHandler: Invalid custom levels file name: " + file.FileName, (Exception)null);
                            continue;
                        }

                        // URL and folder are joined by plain concatenation, so both must already
                        // end with a separator; |= keeps the flag true once any single file has
                        // been written.
                        needActualizeCustomLevels |= this.DownloadXMLFile(this.URL + file.FileName, Constants.Path_CustomLevels + file.FileName);
                    }
                }
            }
            finally {
                if (locked) Monitor.Exit(updateLock);
            }

            // Levels are reloaded after the lock is released and only if at least one file was
            // written in this pass.
            if (needActualizeCustomLevels) {
                CustomLevelManager.Instance.LoadAllLevelsFromXml("");
            }
        }

        /// <summary>
        /// Checks whether the given path resolves to a location inside the given folder
        /// </summary>
        private static bool IsPathInsideFolder(string folder, string path) {
            try {
                // An empty folder means the current directory; the trailing separator is added so
                // that a folder "levels" does not accept a sibling such as "levels2".
                string basePath = Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder);
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                    basePath += Path.DirectorySeparatorChar;
                }
                string fullPath = Path.GetFullPath(path);
                // Example: folder "levels" resolving to C:\app\levels\ accepts "levels\a.xml",
                // rejects "levels\..\a.xml" (C:\app\a.xml), and rejects the folder itself by the
                // length test; the comparison ignores case.
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) && fullPath.Length > basePath.Length;
            }
            catch (Exception) {
                // Paths that GetFullPath cannot resolve, such as those with invalid characters,
                // count as outside.
                return false;
            }
        }

        /// <summary>
        /// Download specified custom levels XML file
        /// </summary>
        /// <param name="xmlFileURL">XML file to be download</param>
        /// <param name="xmlFileNameAndPath">The location where to save the downloaded XML file</param>
        private bool DownloadXMLFile(string xmlFileURL, string xmlFileNameAndPath) {
            // Returns true only when non-empty content was written; an empty response leaves any
            // existing file untouched and returns false.
            try {
                using (WebClient wc = new WebClient()) {
                    string tmpDownload = wc.DownloadString(xmlFileURL);
                    if (!String.IsNullOrEmpty(tmpDownload)) {
                        // Overwrites the target file with the downloaded text.
                        File.WriteAllText(xmlFileNameAndPath, tmpDownload);
                        return true;
                    }
                }
            } catch (Exception ex) {
                // Network and file errors are logged per file and do not stop the other downloads
                // in the pass.
                Logger.Instance.Error("CustomLevelsService->DownloadXMLFile error while downloading file: " + xmlFileURL, ex);
                return false;
            }

            return false;
        }
    }
}
