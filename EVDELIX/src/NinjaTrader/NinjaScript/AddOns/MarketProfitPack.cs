/*
 * Connects a NinjaTrader add-on to the platform lifecycle and to the Control Center window.
 * Configure starts shared globals and subscribes to process, settings and one-second timer events.
 * Terminated, Finalized or process exit unsubscribes them. Each timer tick checks a set of static
 * due times: custom-level reload, a version check every six hours, reference printing every 60
 * seconds and an optional garbage collection every 10 minutes. When the Control Center is created,
 * a submenu is appended under Tools, and it is removed when that window is destroyed. A version
 * check can add a red download item at the front of the main menu through the window's dispatcher.
 */
namespace NinjaTrader.NinjaScript.AddOns
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    using NinjaTrader.Gui;
    using NinjaTrader.Gui.Tools;

    using EVDELIX.Common;
    using EVDELIX.Common.CustomLevel;
    using EVDELIX.Core.License;
    using EVDELIX.Util;
    using EVDELIX.Util.Extensions;

    /// <summary>
    /// Menu fields belong to each instance, while the schedule fields and the lock are static and
    /// so shared by every instance of the add-on in the process.
    /// </summary>
    public class MarketProfitPack : NinjaTrader.NinjaScript.AddOnBase
    {
        /// <summary>
        /// True while this instance's items are in the Control Center menu, so items are added once
        /// and removed only after they were added.
        /// </summary>
        private bool initialized = false;
        /// <summary>
        /// Makes Start and Stop idempotent, so repeated Configure calls, or Terminated and
        /// Finalized both arriving, subscribe and unsubscribe only once.
        /// </summary>
        private bool isStarted = false;
        /// <summary>
        /// Serializes updates of the reload due time with the reload itself.
        /// </summary>
        private static object levelsLockObject;

        /// <summary>
        /// The same separator instance must be kept so that removal can take exactly this object
        /// out of the Tools list.
        /// </summary>
        private Separator evdelixMainMenuSeparator = null;

        /// <summary>
        /// DateTime.MinValue in any of these due-time fields means not yet scheduled; the first
        /// timer tick fills it in.
        /// </summary>
        private static DateTime nextObjectManagerPrintTime = DateTime.MinValue;

        /// <summary>
        /// Holds only the most recently opened window; each License Manager click replaces it with
        /// a new one.
        /// </summary>
        private static LicenseManagerWindow licenseManagerWindow = null;

        private static DateTime nextCustomLevelsAutoReloadTime = DateTime.MinValue;
        /// <summary>
        /// Stays MinValue until the first check, so the first tick that meets the check conditions
        /// runs it at once.
        /// </summary>
        private static DateTime nextCheckForNewEvdelixVersionTime = DateTime.MinValue;
        private static DateTime nextGCCollectTime = DateTime.MinValue;

        private NTMenuItem evdelixMainMenuItem = null;
        /// <summary>
        /// Null while no download item is shown; a non-null value stops a second one from being
        /// added.
        /// </summary>
        private NTMenuItem evdelixDownloadMainMenuItem = null;
        /// <summary>
        /// Children added under the submenu, kept so removal can detach their click handlers; it
        /// also holds a separator, which has no handler.
        /// </summary>
        private List<Control> createdMenuItems;
        /// <summary>
        /// Set on the first Control Center creation; version checks and main-menu changes use it
        /// and its dispatcher.
        /// </summary>
        private ControlCenter controlCenterWindow = null;

        /// <summary>
        /// SetDefaults only sets the name and description; Configure starts the work; either end
        /// state stops it, and Stop's guard makes the second call a no-op.
        /// </summary>
        protected override void OnStateChange()
        {
            if (State == State.SetDefaults)
            {
                Description = string.Format(Constants.OwnerLabelVersionFormat, Constants.PackageProductName);
                Name = Constants.PackageProductName;
            }
            else if (State == State.Configure)
            {
                Start();
            }
            else if (State.IsIn(new[] { State.Terminated, State.Finalized }))
            {
                Stop();
            }
        }

        /// <summary>
        /// Stop undoes these steps in reverse order, and the flag is set last so a half-done start
        /// is not marked as started.
        /// </summary>
        private void Start()
        {
            if (isStarted)
            {
                return;
            }

            EVDELIX.Common.Globals.Start();

            // The unhandled-exception event only lets the code observe the failure; ProcessExit
            // calls Stop so subscriptions are released even if the add-on never reaches
            // Terminated.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledExceptionHandler);
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(OnMainProcessExit);

            Settings.Instance.Loaded += new SettingsLoaded(OnSettingsLoadedHandler);

            // All periodic work in this class is driven by this one-second tick.
            EVDELIX.Common.OneSecondTimer.Instance.Tick += new OnSecondTimerHandler(OnSecondTimerTickHandler);

            isStarted = true;
        }

        /// <summary>
        /// Each -= builds a new delegate, which equals the subscribed one because it has the same
        /// target and method, so it is removed.
        /// </summary>
        private void Stop()
        {
            if (!isStarted)
            {
                return;
            }

            EVDELIX.Common.OneSecondTimer.Instance.Tick -= new OnSecondTimerHandler(OnSecondTimerTickHandler);

            Settings.Instance.Loaded -= new SettingsLoaded(OnSettingsLoadedHandler);

            AppDomain.CurrentDomain.ProcessExit -= new EventHandler(OnMainProcessExit);
            AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(OnUnhandledExceptionHandler);

            EVDELIX.Common.Globals.Stop();

            isStarted = false;
        }

        /// <summary>
        /// Setting the due time to now makes the next tick reload custom levels with the newly
        /// loaded settings, if the interval is above zero; the log shows "off" when the interval is
        /// 0.
        /// </summary>
        private void OnSettingsLoadedHandler()
        {
            MarketProfitPack.nextCustomLevelsAutoReloadTime = DateTime.UtcNow;

            EVDELIX.Common.Logger.Instance.Debug(string.Format("nextCustomLevelsAutoReloadTime: {0} ({1})", MarketProfitPack.nextCustomLevelsAutoReloadTime, Settings.Instance.CustomLevelsAutoReloadInterval == 0 ? "off" : Settings.Instance.CustomLevelsAutoReloadInterval.ToString()), Features.FeatureDetail.CustomLevel);
        }

        /// <summary>
        /// All timing uses args.Time, not the clock. Example: a first tick at 12:00:00 makes a
        /// reload due now, sets printing for 12:01:00 and GC for 12:10:00, and the version check is
        /// due at once if its conditions hold.
        /// </summary>
        private void OnSecondTimerTickHandler(EVDELIX.Common.OneSecondTimerEventArgs args)
        {
            // MinValue here means settings have not signalled a load yet; taking the tick time
            // makes a reload due on this same tick.
            if (MarketProfitPack.nextCustomLevelsAutoReloadTime == DateTime.MinValue)
            {
                lock (MarketProfitPack.levelsLockObject)
                {
                    MarketProfitPack.nextCustomLevelsAutoReloadTime = args.Time;
                    EVDELIX.Common.Logger.Instance.Debug("nextCustomLevelsAutoReloadTime: " + MarketProfitPack.nextCustomLevelsAutoReloadTime, Features.FeatureDetail.CustomLevel);
                }
            }

            if (MarketProfitPack.nextGCCollectTime == DateTime.MinValue)
            {
                MarketProfitPack.nextGCCollectTime = args.Time.AddMinutes(10);
            }

            if (MarketProfitPack.nextObjectManagerPrintTime == DateTime.MinValue)
            {
                MarketProfitPack.nextObjectManagerPrintTime = args.Time.AddSeconds(60);
            }

            // The interval is in minutes, and 0 or less turns reloading off. Example: interval 5
            // at 12:00:00 reloads now and schedules 12:05:00.
            if (Settings.Instance.CustomLevelsAutoReloadInterval > 0 && args.Time >= MarketProfitPack.nextCustomLevelsAutoReloadTime)
            {
                lock (MarketProfitPack.levelsLockObject)
                {
                    // Rescheduling happens before the load, so the message passed to
                    // LoadAllLevelsFromXml carries the next due time, not the current one.
                    MarketProfitPack.nextCustomLevelsAutoReloadTime = args.Time.AddMinutes(Settings.Instance.CustomLevelsAutoReloadInterval);
                    EVDELIX.Common.Logger.Instance.Debug("nextCustomLevelsAutoReloadTime: " + MarketProfitPack.nextCustomLevelsAutoReloadTime, Features.FeatureDetail.CustomLevel);

                    EVDELIX.Common.CustomLevel.CustomLevelManager.Instance.LoadAllLevelsFromXml(
                        "Partial (x time) reloading from memory at: " + MarketProfitPack.nextCustomLevelsAutoReloadTime.ToString(EVDELIX.Common.Constants.DateFormatyyyyMMddHHmmssFftt));
                }
            }

            // If variables are not started or no Control Center is known, the due time is not
            // advanced, so the check is tried again every second until both hold.
            if (args.Time >= MarketProfitPack.nextCheckForNewEvdelixVersionTime && EvdelixVariables.Instance.IsStarted && this.controlCenterWindow != null)
            {
                MarketProfitPack.nextCheckForNewEvdelixVersionTime = args.Time.AddHours(6);

                CheckForNewEvdelixVersion();
            }

            // Runs every 60 seconds but prints only when the object manager reports a change since
            // its last print.
            if (args.Time >= MarketProfitPack.nextObjectManagerPrintTime)
            {
                MarketProfitPack.nextObjectManagerPrintTime = args.Time.AddSeconds(60);

                if (ObjectManager.Instance.IsChangedSinceLastPrint)
                {
                    EVDELIX.Common.ObjectManager.Instance.PrintAllReferences();
                }
            }

            // The 10-minute schedule always advances, but a full collection of all generations
            // runs only when the GarbageCollector memory detail is on.
            if (args.Time >= MarketProfitPack.nextGCCollectTime)
            {
                MarketProfitPack.nextGCCollectTime = args.Time.AddMinutes(10);

                if (Features.Instance.Memory.HasDetail(Features.FeatureDetail.GarbageCollector))
                {
                    EVDELIX.Common.Logger.Instance.DebugAndPrint("ObjectManager.PrintAllReferences", Features.FeatureDetail.SystemInfo, PrintTo.OutputTab1, false);

                    System.GC.Collect(GC.MaxGeneration);
                }
            }
        }

        /// <summary>
        /// Process-wide handler: it sees exceptions from every add-on, so it logs only those whose
        /// stack trace goes through EVDELIX.Common or EVDELIX.Reloader, and ignores null args,
        /// non-Exception objects and empty traces.
        /// </summary>
        private void OnUnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            Exception exc = e.ExceptionObject as Exception;

            if (exc == null)
            {
                return;
            }

            if (String.IsNullOrEmpty(exc.StackTrace))
            {
                return;
            }

            // This is a substring test, so any frame whose text contains either namespace string
            // counts.
            if (!exc.StackTrace.Contains("EVDELIX.Common") && !exc.StackTrace.Contains("EVDELIX.Reloader"))
            {
                return;
            }

            EVDELIX.Common.Logger.Instance.Error("Unhandled Exception!", exc);
        }

        /// <summary>
        /// Stop's isStarted guard makes this harmless if Terminated or Finalized already stopped
        /// the add-on.
        /// </summary>
        private void OnMainProcessExit(object sender, EventArgs e)
        {
            Stop();
        }

        /// <summary>
        /// Called for every window, but only the first Control Center acts; the stored reference is
        /// later used for version checks and dispatcher calls.
        /// </summary>
        protected override void OnWindowCreated(Window window)
        {
            if (window is NinjaTrader.Gui.ControlCenter == false)
            {
                return;
            }

            if (this.initialized)
            {
                return;
            }

            this.controlCenterWindow = window as NinjaTrader.Gui.ControlCenter;

            AddMMPPMenuItems(window);

            this.initialized = true;
        }

        /// <summary>
        /// Removes the items only if they were added, then clears the flag so a later Control
        /// Center gets a fresh set.
        /// </summary>
        protected override void OnWindowDestroyed(Window window)
        {
            if (window is NinjaTrader.Gui.ControlCenter == false)
            {
                return;
            }

            if (initialized == false)
            {
                return;
            }

            RemoveEVDELIXMenuItems(window);

            this.initialized = false;
        }

        /// <summary>
        /// Finds the Tools menu by the name "ToolsMenuItem"; if the window, menu or item collection
        /// is missing, it returns without adding anything.
        /// </summary>
        private void AddMMPPMenuItems(Window window)
        {
            if (window is NinjaTrader.Gui.ControlCenter == false)
            {
                return;
            }

            NinjaTrader.Gui.ControlCenter controlCenter = window as NinjaTrader.Gui.ControlCenter;

            if (controlCenter == null)
            {
                return;
            }

            NinjaTrader.Gui.Tools.NTMenuItem newtoolsMenuItem = controlCenter.FindFirst("ToolsMenuItem") as NinjaTrader.Gui.Tools.NTMenuItem;

            if (newtoolsMenuItem == null)
            {
                return;
            }

            ItemCollection toolsMenuItemsCollection = newtoolsMenuItem.Items as ItemCollection;

            if (toolsMenuItemsCollection == null)
            {
                return;
            }

            // Appends a separator and the top-level item to the end of Tools, then adds Settings,
            // Reload Licenses, Custom Levels Service, a separator and License Manager beneath it.
            lock (toolsMenuItemsCollection)
            {
                Separator separator = new Separator();
                separator.Name = "EvdelixMainMenuSeparator";
                separator.Style = Application.Current.TryFindResource("MainMenuSeparator") as Style;
                this.evdelixMainMenuSeparator = separator;

                this.evdelixMainMenuItem = new NinjaTrader.Gui.Tools.NTMenuItem() { Name = "EvdelixMainMenuItem", Header = string.Format(Constants.OwnerProductNameFormat, Constants.PackageProductName), Style = Application.Current.TryFindResource("MainMenuItem") as Style };
                toolsMenuItemsCollection.Add(this.evdelixMainMenuSeparator);
                toolsMenuItemsCollection.Add(this.evdelixMainMenuItem);
                NTMenuItem evdelixChangeSettingsMenuItem = new NTMenuItem() { Name = "EvdelixSettingsMenuItem", Header = "Settings", Style = Application.Current.TryFindResource("MainMenuItem") as Style };
                this.evdelixMainMenuItem.Items.Add(evdelixChangeSettingsMenuItem);
                // Each child is recorded in createdMenuItems; RemoveEVDELIXMenuItems picks the
                // handler to detach by the Name given here, so the two must stay in step.
                this.createdMenuItems.Add(evdelixChangeSettingsMenuItem);
                evdelixChangeSettingsMenuItem.Click += new System.Windows.RoutedEventHandler(this.OnEvdelixSettingsMenuItemClick);
                NTMenuItem evdelixReloadUserLicensesMenuItem = new NTMenuItem() { Name = "EvdelixReloadLicensesMenuItem", Header = "Reload Licenses", Style = Application.Current.TryFindResource("MainMenuItem") as Style, IsEnabled = true };
                this.evdelixMainMenuItem.Items.Add(evdelixReloadUserLicensesMenuItem);
                this.createdMenuItems.Add(evdelixReloadUserLicensesMenuItem);
                evdelixReloadUserLicensesMenuItem.Click += new System.Windows.RoutedEventHandler(this.OnEvdelixReloadUserLicensesMenuItemClick);
                NTMenuItem evdelixCustomLevelsServiceMenuItem = new NTMenuItem() { Name = "EvdelixCustomLevelsService", Header = "Custom Levels Service", Style = Application.Current.TryFindResource("MainMenuItem") as Style, IsEnabled = true };
                this.evdelixMainMenuItem.Items.Add(evdelixCustomLevelsServiceMenuItem);
                this.createdMenuItems.Add(evdelixCustomLevelsServiceMenuItem);
                evdelixCustomLevelsServiceMenuItem.Click += new System.Windows.RoutedEventHandler(this.OnEvdelixCustomLevelsServiceMenuItemClick);
                // This separator is not an NTMenuItem, so removal detaches no handler from it but
                // still removes it.
                Separator licenseManagerSeparator = new Separator() { Style = Application.Current.TryFindResource("MainMenuSeparator") as Style };
                this.evdelixMainMenuItem.Items.Add(licenseManagerSeparator);
                this.createdMenuItems.Add(licenseManagerSeparator);
                NTMenuItem evdelixOpenLicenseManagerLinkMenuItem = new NTMenuItem() { Name = "EvdelixLicenseManagerMenuItem", Header = "License Manager", Style = Application.Current.TryFindResource("MainMenuItem") as Style, IsEnabled = true };
                evdelixOpenLicenseManagerLinkMenuItem.Click += new System.Windows.RoutedEventHandler(this.OnEvdelixLicenseManagerMenuItemClick);
                this.evdelixMainMenuItem.Items.Add(evdelixOpenLicenseManagerLinkMenuItem);
                this.createdMenuItems.Add(evdelixOpenLicenseManagerLinkMenuItem);
            }
        }

        /// <summary>
        /// Mirrors AddMMPPMenuItems: it detaches handlers by name, removes the children and then
        /// the separator and top item from Tools, and finally takes any download item out of the
        /// main menu.
        /// </summary>
        private void RemoveEVDELIXMenuItems(Window window)
        {
            if (window is NinjaTrader.Gui.ControlCenter == false)
            {
                return;
            }

            NinjaTrader.Gui.ControlCenter controlCenter = window as NinjaTrader.Gui.ControlCenter;

            if (controlCenter == null)
            {
                return;
            }

            NinjaTrader.Gui.Tools.NTMenuItem newtoolsMenuItem = controlCenter.FindFirst("ToolsMenuItem") as NinjaTrader.Gui.Tools.NTMenuItem;

            if (newtoolsMenuItem == null)
            {
                return;
            }

            ItemCollection toolsMenuItemsCollection = newtoolsMenuItem.Items as ItemCollection;

            if (toolsMenuItemsCollection == null)
            {
                return;
            }

            lock (toolsMenuItemsCollection)
            {
                // The children are removed only when the top item exists, but the list is cleared
                // either way.
                if (this.evdelixMainMenuItem != null && this.createdMenuItems.Count > 0)
                {
                    foreach (Control ctrl in this.createdMenuItems)
                    {
                        if (ctrl is NTMenuItem)
                        {
                            if (ctrl.Name.Equals("EvdelixSettingsMenuItem"))
                            {
                                ((NTMenuItem)ctrl).Click -= new System.Windows.RoutedEventHandler(this.OnEvdelixSettingsMenuItemClick);
                            }

                            if (ctrl.Name.Equals("EvdelixReloadLicensesMenuItem"))
                            {
                                ((NTMenuItem)ctrl).Click -= new System.Windows.RoutedEventHandler(this.OnEvdelixReloadUserLicensesMenuItemClick);
                            }

                            if (ctrl.Name.Equals("EvdelixLicenseManagerMenuItem"))
                            {
                                ((NTMenuItem)ctrl).Click -= new System.Windows.RoutedEventHandler(this.OnEvdelixLicenseManagerMenuItemClick);
                            }

                            if (ctrl.Name.Equals("EvdelixCustomLevelsService"))
                            {
                                ((NTMenuItem)ctrl).Click -= new System.Windows.RoutedEventHandler(this.OnEvdelixCustomLevelsServiceMenuItemClick);
                            }
                        }

                        // Removal is safe inside the loop because the loop walks createdMenuItems,
                        // not the Items collection it changes.
                        this.evdelixMainMenuItem.Items.Remove(ctrl);
                    }
                }

                this.createdMenuItems.Clear();
                toolsMenuItemsCollection.Remove(this.evdelixMainMenuSeparator);
                toolsMenuItemsCollection.Remove(this.evdelixMainMenuItem);
            }

            // The download item sits in the main menu, not under Tools, so it is handled
            // separately.
            ObservableCollection<object> toolsMainMenu = controlCenter.MainMenu;

            lock (toolsMainMenu)
            {
                if (this.evdelixDownloadMainMenuItem == null)
                {
                    return;
                }

                controlCenter.MainMenu.Remove(this.evdelixDownloadMainMenuItem);
                this.evdelixDownloadMainMenuItem = null;
            }
        }

        private void OnEvdelixSettingsMenuItemClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Settings.Instance.LoadFromXml();
        }

        /// <summary>
        /// Passes true to GetLicenses, then refreshes the variables, which the version check also
        /// reads.
        /// </summary>
        private void OnEvdelixReloadUserLicensesMenuItemClick(object sender, System.Windows.RoutedEventArgs e)
        {
            EvdelixLicenseManager.Instance.GetLicenses(true);
            EvdelixVariables.Instance.GetVariables();
        }

        /// <summary>
        /// Each click creates a new window asynchronously on the platform's RandomDispatcher;
        /// Topmost and Focus bring it in front of the Control Center.
        /// </summary>
        private void OnEvdelixLicenseManagerMenuItemClick(object sender, System.Windows.RoutedEventArgs e)
        {
            NinjaTrader.Core.Globals.RandomDispatcher.InvokeAsync(() =>
            {
                MarketProfitPack.licenseManagerWindow = new LicenseManagerWindow();

                MarketProfitPack.licenseManagerWindow.Topmost = true;
                MarketProfitPack.licenseManagerWindow.Show();

                MarketProfitPack.licenseManagerWindow.Focus();
            });
        }

        /// <summary>
        /// The window is created on the clicking thread and no reference to it is kept.
        /// </summary>
        private void OnEvdelixCustomLevelsServiceMenuItemClick(object sender, System.Windows.RoutedEventArgs e)
        {
            EVDELIX.Common.CustomLevel.CustomLevelsServicesWindow window = new CustomLevelsServicesWindow();
            window.Show();
        }

        /// <summary>
        /// Variables are refreshed first, so the version test and the download info read current
        /// values. While a newer version stays available, the dialog appears on every check, which
        /// is every six hours.
        /// </summary>
        private void CheckForNewEvdelixVersion()
        {
            EvdelixVariables.Instance.GetVariables();

            if (controlCenterWindow == null)
            {
                return;
            }

            if (VariousUtil.IsNewVersionAvailable() == false)
            {
                EVDELIX.Common.Logger.Instance.Log(string.Format("{0}: No new version available.", EVDELIX.Common.Constants.PackageProductName));

                if (this.evdelixDownloadMainMenuItem != null)
                {
                    // The item is captured in a local because the field is cleared right away,
                    // while the dispatcher removes that exact item later.
                    NTMenuItem downloadMenuItem = this.evdelixDownloadMainMenuItem;
                    this.controlCenterWindow.Dispatcher.BeginInvoke(new System.Action(() => InvokeRemoveEvdelixDownloadMainMenu(downloadMenuItem)));
                    this.evdelixDownloadMainMenuItem = null;
                }

                return;
            }

            // Carries the message and the owner into the callback queued on the dispatcher.
            CheckForNewEvdelixVersion_Impl impl = new CheckForNewEvdelixVersion_Impl();

            impl.ownerClass = this;

            impl.info = string.Format("{0} - Version {1} has been updated." + Environment.NewLine + Environment.NewLine + "{2}", Constants.PackageProductName, EVDELIX.Common.Version.ProductVersion, EvdelixVariables.Instance.GetVariableValue<string>("NT8_LatestDownloadInfo", ""));

            EVDELIX.Common.Logger.Instance.Log(impl.info);

            EVDELIX.Gui.Dialogs.ShowInfoDialog(impl.info, EVDELIX.Common.Constants.PackageProductName + ": New Version is available!", false, false);

            // An item already shown means the dialog repeats but the menu item is not duplicated.
            if (this.evdelixDownloadMainMenuItem != null)
            {
                return;
            }

            // The main-menu change is queued on the Control Center's dispatcher, the thread that
            // owns that WPF collection.
            controlCenterWindow.Dispatcher.BeginInvoke(new System.Action(impl.AddDownloadMainMenuItem));
        }

        /// <summary>
        /// Opens the URL stored under the download key through the shell; nothing happens when the
        /// variable is absent.
        /// </summary>
        private void OnDownloadClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (EvdelixVariables.Instance.VariableExists(EVDELIX.Common.Constants.LatestDownloadWinUrlKey))
            {
                Process.Start((string)EvdelixVariables.Instance.Variables[EVDELIX.Common.Constants.LatestDownloadWinUrlKey]);
            }
        }

        /// <summary>
        /// The list must exist before the Control Center appears, because adding and removing menu
        /// items both use it.
        /// </summary>
        public MarketProfitPack()
        {
            this.createdMenuItems = new List<Control>();
        }

        /// <summary>
        /// Creates the shared lock before any tick can use it and resets the shared schedule, which
        /// belongs to the process rather than to one instance.
        /// </summary>
        static MarketProfitPack()
        {
            MarketProfitPack.levelsLockObject = new object();

            MarketProfitPack.licenseManagerWindow = null;

            MarketProfitPack.nextCheckForNewEvdelixVersionTime = DateTime.MinValue;
            MarketProfitPack.nextCustomLevelsAutoReloadTime = DateTime.MinValue;
            MarketProfitPack.nextGCCollectTime = DateTime.MinValue;
            MarketProfitPack.nextObjectManagerPrintTime = DateTime.MinValue;
        }

        /// <summary>
        /// Runs on the dispatcher with the item captured at queue time, so it removes that item
        /// even after the field has been cleared.
        /// </summary>
        private void InvokeRemoveEvdelixDownloadMainMenu(NTMenuItem downloadMenuItem)
        {
            ObservableCollection<object> mainMenu = this.controlCenterWindow.MainMenu;

            lock (mainMenu)
            {
                this.controlCenterWindow.MainMenu.Remove(downloadMenuItem);
            }
        }

        /// <summary>
        /// Holds the state that the queued AddDownloadMainMenuItem call needs: the dialog text and
        /// the add-on instance whose fields it updates.
        /// </summary>
        private class CheckForNewEvdelixVersion_Impl
        {
            public string info;

            public MarketProfitPack ownerClass;

            /// <summary>
            /// Creates the red download item with the version message as its tooltip, stores it in
            /// the owner's field and inserts it at index 0, so it is the first main-menu entry.
            /// </summary>
            internal void AddDownloadMainMenuItem()
            {
                ObservableCollection<object> mainMenu = ownerClass.controlCenterWindow.MainMenu;

                lock (mainMenu)
                {
                    // Add download item
                    ownerClass.evdelixDownloadMainMenuItem = new NTMenuItem()
                    {
                        Name = "EvdelixDownloadNewVersionMenuItem",
                        Header = "New Version of " + EVDELIX.Common.Constants.PackageProductName + " is available!",
                        Style = Application.Current.TryFindResource("MainMenuItem") as Style,
                        ToolTip = info,
                        Foreground = Brushes.Red
                    };

                    // A click opens the download URL through OnDownloadClick.
                    ownerClass.evdelixDownloadMainMenuItem.Click += new RoutedEventHandler(ownerClass.OnDownloadClick);

                    ownerClass.controlCenterWindow.MainMenu.Insert(0, ownerClass.evdelixDownloadMainMenuItem);
                }
            }
        }
    }
}
