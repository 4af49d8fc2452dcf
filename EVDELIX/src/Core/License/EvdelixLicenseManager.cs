/*
 * Keeps the product licenses in one shared manager. Start builds the API engine, the license list
 * and a per-product state cache, then fetches licenses from the server. GetLicenses empties the
 * list and asks the server. On success it stores the parsed licenses and saves them to the license
 * file. On a failed request it falls back to that file for a limited number of offline days and
 * rejects a clock set backwards. VerifyLicense answers from the cache and fills it on a miss,
 * showing dialogs, while the SimplyVerifyLicense overloads read the list directly without dialogs.
 */
#region

using EVDELIX.Common;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using NinjaTrader.Cbi;
using NinjaTrader.NinjaScript;
using System;
using System.IO;
using static EVDELIX.Common.Constants;
using static EVDELIX.Common.Features;
using static EVDELIX.Gui.Dialogs;
using Connection = NinjaTrader.Cbi.Connection;

#endregion /*using*/

namespace EVDELIX.Core.License
{
    /// <summary>
    /// Event signature with no arguments, so listeners have to read Licenses themselves to see the
    /// reloaded state.
    /// </summary>
    internal delegate void LicensesReloadedHandler();

    /// <summary>
    /// Reached through Instance, and only usable between Start and Stop: while API, Licenses or the
    /// cache are null, GetLicenses does nothing and every verify method returns false.
    /// </summary>
    internal class EvdelixLicenseManager : LoggableObjectBase
    {
        #region Instance management

        #region Fields

        private static object instanceLock = new object();
        /// <summary>
        /// Static lock taken around clears, lookups and updates of Licenses and licenseCache;
        /// dialogs are shown after it is released.
        /// </summary>
        private static object license_lock = new object();
        private static EvdelixLicenseManager instance = null;

        #endregion /*Fields*/
        #region Events

        public event LicensesReloadedHandler LicensesReloaded;

        #endregion /*Events*/
        #region Properties

        public static EvdelixLicenseManager Instance
        {
            get
            {
                // Lazy creation under instanceLock, so threads reading Instance at the same moment
                // receive the same object.
                lock (instanceLock)
                {
                    if (instance == null) instance = new EvdelixLicenseManager();

                    return instance;
                }
            }
        }

        #endregion /*Properties*/

        #endregion /*Instance management*/

        #region Private attributes

        /// <summary>
        /// Remembered LicenseState per product for VerifyLicense; it is cleared each time the
        /// license list is cleared so cached states do not outlive the licenses they came from.
        /// </summary>
        private LicenseCache licenseCache = null;

        #endregion /*Private attributes*/

        #region Public attributes

        public APIEngine API { get; private set; }
        public string ComputerUID { get; private set; }
        public Licenses Licenses { get; private set; }
        public bool IsKeepMeLoggedIn { get; set; }

        #endregion /*Public attributes*/

        #region Constructor(s) & co

        public EvdelixLicenseManager() : base() { }

        /// <summary>
        /// ComputerUID, API and Licenses must be set before GetLicenses runs, because it returns
        /// early when any of them is missing or empty.
        /// </summary>
        public void Start()
        {
            _WriteDebug(@"EvdelixLicenseManager.Start()", FeatureDetail.None);

            ComputerUID = SecurityUtils.GetIdentifierEncoded();

            API = new APIEngine();

            this.Licenses = new Licenses();

            licenseCache = new LicenseCache();

            Connection.ConnectionStatusUpdate += OnConnectionStatusUpdate;

            GetLicenses(false);
        }

        /// <summary>
        /// Undoes Start: unsubscribes, disposes the list, clears the cache, then nulls the fields
        /// and blanks ComputerUID so later refresh and verify calls bail out early.
        /// </summary>
        public void Stop()
        {
            Connection.ConnectionStatusUpdate -= OnConnectionStatusUpdate;
            if (this.Licenses != null)
            {
                this.Licenses.Dispose();
            }
            if (licenseCache != null)
            {
                licenseCache.Clear();
            }
            licenseCache = null;
            this.Licenses = null;
            API = null;
            ComputerUID = "";
            _WriteDebug(@"EvdelixLicenseManager.Dispose()", FeatureDetail.None);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Refreshes the license list from the server, falling back to the saved license file when
        /// the request reports an error; showDialog only affects the success message.
        /// </summary>
        public void GetLicenses(bool showDialog = false)
        {
            if (API == null) return;

            if (this.Licenses == null) return;

            if (string.IsNullOrEmpty(ComputerUID)) return;

            lock (license_lock)
            {
                // Emptied before the request, so a failed request leaves no licenses unless the
                // offline file is loaded below.
                this.Licenses.Clear();

                // Avoid incoherent cached data
                ClearLicenseCache();
            }

            // The outcome is read from API.CurrentRequest right after this call; with no request
            // recorded the method returns without raising LicensesReloaded and the list stays
            // empty.
            APICommandRequests.GetLicenses();

            if (API.CurrentRequest == null) return;

            // Level 4 errors are shown to the user as a dialog; levels 1 to 3 and any other level
            // are only logged, and all of them continue into the offline fallback.
            if (API.CurrentRequest.Response.HasError)
            {
                if (API.CurrentRequest.Response.Error.Level == 1)
                {
                    _WriteLogAndError(@"Communication with the server failed: " + API.CurrentRequest.Response.Error.Message,
                        API.CurrentRequest.Response.Error.Exception, "");
                }
                else if (API.CurrentRequest.Response.Error.Level == 2)
                {
                    _WriteLogAndError(@"A server error has occured: " + API.CurrentRequest.Response.Error.Message,
                        API.CurrentRequest.Response.Error.Exception, "");
                }
                else if (API.CurrentRequest.Response.Error.Level == 3)
                {
                    _WriteLogAndError(@"Operation failed: " + API.CurrentRequest.Response.Error.Message,
                        API.CurrentRequest.Response.Error.Exception, "");
                }
                else if (API.CurrentRequest.Response.Error.Level == 4)
                {
                    ShowErrorDialog(API.CurrentRequest.Response.Error.Message, @"EVDELIX - Licensing", true, false);
                }
                else
                {
                    _WriteLogAndError(@"GetLicenses() failed. Error = " + API.CurrentRequest.Response.Error.Message,
                        API.CurrentRequest.Response.Error.Exception, "");
                }

                // No response from server, so offline analysis.
                string licenseFile = License_File;

                // Without a saved file the list stays empty after an error.
                if (File.Exists(licenseFile))
                {
                    lock (license_lock)
                    {
                        this.Licenses.LoadFromFile();
                    }

                    // A current time earlier than the last offline check means the clock was moved
                    // back, so the licenses loaded from the file are discarded.
                    if (DateTime.Now < this.Licenses.LastOfflineCheck)
                    {
                        lock (license_lock)
                        {
                            this.Licenses.Clear();

                            // Avoid incoherent cached data
                            ClearLicenseCache();
                        }

                        ShowWarningDialog(@"System date is earlier than the last license check. Licenses have been disabled.",
                            @"EVDELIX - Licensing", true, false);
                    }
                    else
                    {
                        TimeSpan timeSpan = DateTime.Now - this.Licenses.LastOfflineCheck;
                        // Whole elapsed days, rounded down: 2 days 20 hours gives days = 2, and
                        // with a limit of 5 the message reports 3 remaining days.
                        int days = (int)Math.Floor(timeSpan.TotalDays);
                        string message = "";

                        // At or past the limit the list is cleared and the file deleted, so the
                        // next failed request finds no file to fall back on.
                        if (days >= License_OfflineDays)
                        {
                            lock (license_lock)
                            {
                                this.Licenses.Clear();

                                // Avoid incoherent cached data
                                ClearLicenseCache();
                            }

                            File.Delete(licenseFile);

                            message = @"Offline mode has expired. Please check internet connection and try again.";

                            ShowWarningDialog(message, @"EVDELIX - Licensing", true, false);
                        }
                        else
                        {
                            message = @"Offline mode is authorized for "
                                + License_OfflineDays
                                + @" days. Licenses will be checked online before the end of the period. Remaining days: "
                                + (License_OfflineDays - days);

                            ShowWarningDialog(message, @"EVDELIX - Licensing", false, false);

                            // Stamps LastOfflineCheck with the current time and saves, so the next
                            // offline start counts days from this run.
                            lock (license_lock)
                            {
                                this.Licenses.LastOfflineCheck = DateTime.Now;
                                this.Licenses.SaveToFile();
                            }
                        }
                    }
                }
            }
            else if (API.CurrentRequest.Response.HasData)
            {
                // Parsing, duplicate checking and saving all happen under the lock so verify calls
                // never see a half-filled list.
                lock (license_lock)
                {
                    if (Features.Instance.License.IsEnabled)
                    {
                        Logger.Instance.DebugAndPrint(@"EvdelixLicenseManager.GetLicenses()", FeatureDetail.License, PrintTo.OutputTab1, false);
                    }

                    foreach (string json in API.CurrentRequest.Response.Data)
                    {
                        License fromJson = License.FromString(json);

                        // Entries that fail to parse or carry the Error flag are skipped; non-null
                        // ones are still logged below.
                        if (fromJson != null && !fromJson.Error)
                        {
                            this.Licenses.AddLicense(fromJson);
                        }

                        if (Features.Instance.License.IsEnabled && fromJson != null)
                        {
                            Logger.Instance.DebugAndPrint(@"License", fromJson.ToString(), FeatureDetail.License, PrintTo.OutputTab1, false);
                        }
                    }

                    if (Features.Instance.License.IsEnabled)
                    {
                        Logger.Instance.DebugAndPrint(@"License", @"Licenses number = " + this.Licenses.Count.ToString(),
                            FeatureDetail.License, PrintTo.OutputTab1, false);
                        Logger.Instance.DebugAndPrint(@"EvdelixLicenseManager.GetLicenses()", FeatureDetail.License, PrintTo.OutputTab1, false);
                    }

                    // Duplicates are checked only after every entry is added; the saved result
                    // becomes the file the offline fallback reads.
                    this.Licenses.CheckDuplicateLicences();

                    this.Licenses.LastOnlineCheck = DateTime.Now;
                    this.Licenses.SaveToFile();
                }

                // Start passes false, so the success dialog appears only when a caller asks for
                // it.
                if (showDialog)
                {
                    ShowInfoDialog(@"Licenses have been successfully refreshed.", @"EVDELIX - Licensing", false, false);
                }
            }

            // Raised after both the success and the error paths, including when the licenses were
            // cleared.
            callLicensesReloaded();
        }

        /// <summary>
        /// Answers from the cache first; on NotFound it looks the product up, records the state and
        /// shows the matching dialog, so later calls can be answered from the cache without
        /// dialogs.
        /// </summary>
        public bool VerifyLicense(Product product)
        {
            LicenseState state = LicenseState.Unknown;

            if (this.Licenses == null) return false;

            if (licenseCache == null) return false;

            lock (license_lock)
            {
                state = licenseCache.Get(product);
            }

            if (Features.Instance.License.IsEnabled)
            {
                Logger.Instance.DebugAndPrint(@"****** LOG LICENSE", product.ToString() + @" - " + state.ToString(),
                    FeatureDetail.License, PrintTo.OutputTab1, false);
            }

            switch (state)
            {
                case LicenseState.NotFound:

                    License l;

                    lock (license_lock)
                    {
                        // Cache lookup and list lookup use separate lock acquisitions.
                        l = (License)Licenses[product];
                    }

                    if (l == null)
                    {
                        lock (license_lock)
                        {
                            // A missing license is cached as Invalid, which later falls to the
                            // default branch and returns false without showing the dialog again.
                            licenseCache.AddOrUpdate(product, LicenseState.Invalid);
                        }

                        if (Features.Instance.License.IsEnabled)
                        {
                            Logger.Instance.DebugAndPrint(@"****** LOG LICENSE", product.ToString() + @" - License not found",
                                FeatureDetail.License, PrintTo.OutputTab1, false);
                        }

                        LicenseDialogs.ShowLicenseInvalidDialog(product);

                        return false;
                    }

                    lock (license_lock)
                    {
                        licenseCache.AddOrUpdate(product, l.LicenseState);
                    }

                    if (Features.Instance.License.IsEnabled)
                    {
                        Logger.Instance.DebugAndPrint(@"****** LOG LICENSE", product.ToString() + @" - " + l.LicenseState,
                            FeatureDetail.License, PrintTo.OutputTab1, false);
                    }

                    switch (l.LicenseState)
                    {
                        case LicenseState.Expired:
                            LicenseDialogs.ShowLicenseExpiredDialog(product);
                            return false;

                        // An expiring license still passes but warns with the remaining days.
                        case LicenseState.ExpireSoon:
                            LicenseDialogs.ShowLicenseExpireSoonDialog(product, l.DaysToExpire);
                            return true;

                        case LicenseState.OK:
                            return true;

                        default:
                            return false;
                    }

                // Cache hits return directly; no dialog is shown for them.
                case LicenseState.OK:
                case LicenseState.ExpireSoon:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Same acceptance rule as VerifyLicense, OK or ExpireSoon, read straight from the list
        /// without the cache or dialogs; the cache null check only rejects calls before Start or
        /// after Stop.
        /// </summary>
        internal bool SimplyVerifyLicense(Product product)
        {
            if (this.Licenses == null) return false;

            if (licenseCache != null)
            {
                lock (license_lock)
                {
                    License l = (License)Licenses[product];

                    return l == null ? false : l.LicenseState.IsIn(LicenseState.OK, LicenseState.ExpireSoon);
                }
            }
            else return false;
        }

        /// <summary>
        /// With mustBeValidForAll every product must pass, otherwise one is enough: for A (OK) and
        /// B (Expired), AND returns false at B and OR returns true at A.
        /// </summary>
        internal bool SimplyVerifyLicense(bool mustBeValidForAll, params Product[] products)
        {
            if (this.Licenses == null) return false;

            if (licenseCache != null)
            {
                lock (license_lock)
                {
                    foreach (Product product in products)
                    {
                        License l = (License)Licenses[product];
                        bool itemOK = l == null ? false :
                            l.LicenseState.IsIn(LicenseState.OK, LicenseState.ExpireSoon);

                        // AND operation
                        if (mustBeValidForAll && !itemOK) return false;

                        // OR operation
                        if (!mustBeValidForAll && itemOK) return true;
                    }

                    // Reached when no early return fired: all passed under AND, none under OR. An
                    // empty product list gives true for AND and false for OR.
                    return mustBeValidForAll;
                }

            }
            else return false;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Only checks that the manager has been started; connection status changes trigger no
        /// license work.
        /// </summary>
        private void OnConnectionStatusUpdate(object sender, ConnectionStatusEventArgs e)
        {
            if (API == null) return;
        }

        /// <summary>
        /// Tolerates a null cache so it can be called whatever the cache state.
        /// </summary>
        private void ClearLicenseCache()
        {
            if (licenseCache != null)
            {
                licenseCache.Clear();
            }
        }

        private void callLicensesReloaded()
        {
            // Copied to a local so an unsubscribe between the null check and the call cannot leave
            // a null handler to invoke.
            LicensesReloadedHandler handler = LicensesReloaded;

            if (handler != null)
            {
                handler();
            }
        }

        #endregion /*Private methods*/
    }
}
