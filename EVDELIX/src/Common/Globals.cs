#region Using declarations

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using EVDELIX.Common.CustomLevel;
using EVDELIX.Core.License;
using EVDELIX.Core.Render;
using EVDELIX.Drawing;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using NinjaTrader.Core;
using NinjaTrader.Cbi;

#endregion

namespace EVDELIX.Common
{
    /// <summary>
    /// Static entry point that brings the add-on's services up in Start and down in Stop, hands out
    /// unique internal ids, and collects the set of licensed products found on the registered
    /// indicators and market analyzer columns.
    /// </summary>
    internal static class Globals
    {
        /// <summary>
        /// Filled only by the two registration passes, one entry per distinct LicenseProductCode
        /// value, because the HashSet collapses duplicates; it stays empty until Start has run them
        /// and is emptied again in Stop.
        /// </summary>
        private static HashSet<Product> availableProducts = new HashSet<Product>();

        internal static HashSet<Product> AvailableProducts { get { return availableProducts; } }

        #region Start

        /// <summary>
        /// The order matters: the logger starts first so every later step can log, settings and
        /// custom levels are loaded before the timers, license manager and services start, and the
        /// indicator and column registrations run last so the product set is complete before it is
        /// logged.
        /// </summary>
        public static void Start()
        {
            Logger.Instance.Start();

            Logger.Instance.Log("Starting EVDELIX");
            Logger.Instance.Log(String.Format("Version v{0} from {1}", Version.ProductVersion, Version.Assembly.Location));

            Features.Instance.Start();
            Settings.Instance.LoadFromXml();
            CustomLevelManager.Instance.LoadAllLevelsFromXml();
            OneSecondTimer.Instance.Start();
            Core.Render.RenderTimer.Instance.Start();
            EVDELIX.Core.License.EvdelixLicenseManager.Instance.Start();
            CustomLevelsServices.Instance.Start();
            SourcesToReleaseCollector.Instance.Start();
            RegisterAllIndicators();
            RegisterAllMarketAnalyzerColumns();

            // The set is logged only after both registration passes, since those are the only code
            // here that adds to it; types without a LicenseProductCode property add nothing.
            Logger.Instance.Log(String.Format("Available Products: {0}", String.Join(", ", availableProducts.Select(p => p.GetLabel()))));

            // List all drawingObjects types.
            ListAllDrawingObjectTypesStructure();

            // Initialize main static variables.
            EvdelixVariables.Instance.Start();

            // The workspace handler is attached as the final step of Start, and Stop detaches it
            // before anything else is shut down.
            NinjaTrader.Core.Globals.ActiveWorkspaceChanged += OnActiveWorkspaceChangedHandler;
        }

        #endregion

        #region Stop

        /// <summary>
        /// Shuts services down in roughly the reverse order of Start; levels and settings are
        /// written back to XML after the timers and services stop, and the logger stops last so
        /// every earlier step can still write to it.
        /// </summary>
        public static void Stop()
        {
            NinjaTrader.Core.Globals.ActiveWorkspaceChanged -= OnActiveWorkspaceChangedHandler;

            SourcesToReleaseCollector.Instance.Stop();
            EvdelixVariables.Instance.Stop();
            UnregisterAllMarketAnalyzerColumns();
            UnregisterAllIndicators();

            // Cleared after the unregister passes, so a later Start rebuilds the set from the
            // registration passes alone.
            availableProducts.Clear();

            CustomLevelsServices.Instance.Stop();
            EVDELIX.Core.License.EvdelixLicenseManager.Instance.Stop();
            Core.Render.RenderTimer.Instance.Stop();
            OneSecondTimer.Instance.Stop();
            CustomLevelManager.Instance.SaveAllLevelsToXml();
            Settings.Instance.SaveToXml();
            Features.Instance.Stop();

            Logger.Instance.Log("Stopping EVDELIX" + Environment.NewLine);
            Logger.Instance.Stop();
        }

        #endregion

        #region GetIndicatorInternalId

        private static long EvdelixIndicatorInternalIdCounter;
        /// <summary>
        /// Interlocked.Increment returns the new value, so the counter starting at zero gives ids
        /// 1, 2, 3 and so on, each unique even when called from several threads at once.
        /// </summary>
        public static long GetIndicatorInternalId()
        {
            return Interlocked.Increment(ref EvdelixIndicatorInternalIdCounter);
        }

        #endregion

        #region GetMarketAnalyzerColumnInternalId

        private static long EvdelixMarketAnalyzerColumnInternalIdCounter;
        /// <summary>
        /// Kept on its own counter, so a column id can equal an indicator or engine id; ids are
        /// unique only within one kind.
        /// </summary>
        public static long GetMarketAnalyzerColumnInternalId()
        {
            return Interlocked.Increment(ref EvdelixMarketAnalyzerColumnInternalIdCounter);
        }

        #endregion

        #region GetEngineInternalId

        private static long EvdelixEngineInternalIdCounter;
        /// <summary>
        /// Same scheme as the other id counters: the first call returns 1.
        /// </summary>
        public static long GetEngineInternalId()
        {
            return Interlocked.Increment(ref EvdelixEngineInternalIdCounter);
        }

        #endregion

        #region OnActiveWorkspaceChangedHandler

        /// <summary>
        /// Only writes a log entry naming the newly active workspace.
        /// </summary>
        private static void OnActiveWorkspaceChangedHandler(object sender, object e)
        {
            Logger.Instance.Log(String.Format("Closing EVDELIX because Workspace has changed to {0}", NTUtil.GetActiveWorkspaceName()));
        }

        #endregion

        #region RegisterAllIndicators

        /// <summary>
        /// Scans the public types of the assembly returned by GetCallingAssembly for classes in the
        /// exact indicator namespace that derive from MarketProfitPackIndicatorBase; IsSubclassOf
        /// leaves out the base class itself.
        /// </summary>
        private static void RegisterAllIndicators()
        {
            Logger.Instance.Log("List of EVDELIX Indicators:");
            var indicatorType = typeof(EVDELIX.Core.Indicator.MarketProfitPackIndicatorBase);
            Assembly.GetCallingAssembly().GetExportedTypes()
                .Where(t => t.IsClass && t.Namespace == "NinjaTrader.NinjaScript.Indicators.Altezo" && t.IsSubclassOf(indicatorType))
                    .ToList()
                        .ForEach(t =>
                        {
                            // GetProperty returns null when a type has no public
                            // LicenseProductCode property, and GetValue(null) reads it as a static
                            // property, so its value must be a Product for the cast to succeed.
                            var pInfo = t.GetProperty("LicenseProductCode");
                            if (pInfo != null)
                            {
                                availableProducts.Add((Product)pInfo.GetValue(null));
                            }
                            Logger.Instance.Log("\t- " + t.Name);
                            // RegisterIndicator is passed by name as a string, so renaming that
                            // method on the indicator classes has to be matched here.
                            Binding.InvokeMethod(t, "RegisterIndicator", null);
                        });
            Logger.Instance.Log("EVDELIX Indicators registered.");
        }

        #endregion

        #region UnregisterAllIndicators

        /// <summary>
        /// Uses the same namespace and base class filter as RegisterAllIndicators, so the two
        /// filters must stay in step for each registered type to be unregistered; the product set
        /// is not touched here.
        /// </summary>
        private static void UnregisterAllIndicators()
        {
            Logger.Instance.Log("\r\nForce cleanup product available flags...");
            var indicatorType = typeof(EVDELIX.Core.Indicator.MarketProfitPackIndicatorBase);
            Assembly.GetCallingAssembly().GetExportedTypes()
                .Where(t => t.IsClass && t.Namespace == "NinjaTrader.NinjaScript.Indicators.Altezo" && t.IsSubclassOf(indicatorType))
                    .ToList()
                        .ForEach(t =>
                        {
                            Logger.Instance.Log("\t- " + t.Name);
                            Binding.InvokeMethod(t, "UnregisterIndicator", null);
                        });
            Logger.Instance.Log("EVDELIX Indicators unregistered.");
        }
        #endregion

        #region RegisterAllMarketAnalyzerColumns

        /// <summary>
        /// Same reflection pattern as RegisterAllIndicators, but it matches the market analyzer
        /// column namespace and base class and calls ComponentLoaded on each match.
        /// </summary>
        private static void RegisterAllMarketAnalyzerColumns()
        {
            Logger.Instance.Log("List of EVDELIX MarketAnalyzerColumns:");
            var marketAnalyzerColumnType = typeof(EVDELIX.Core.MarketAnalyzer.MarketProfitPackMarketAnalyzerColumnBase);
            Assembly.GetCallingAssembly().GetExportedTypes()
                .Where(t => t.IsClass && t.Namespace == "NinjaTrader.NinjaScript.MarketAnalyzerColumns.Altezo" && t.IsSubclassOf(marketAnalyzerColumnType))
                    .ToList()
                        .ForEach(t =>
                        {
                            var pInfo = t.GetProperty("LicenseProductCode");
                            if (pInfo != null)
                            {
                                availableProducts.Add((Product)pInfo.GetValue(null));
                            }
                            Logger.Instance.Log("\t- " + t.Name);
                            Binding.InvokeMethod(t, "ComponentLoaded", null);
                        });
            Logger.Instance.Log("EVDELIX MarketAnalyzerColumns registered.");
        }

        #endregion

        #region UnregisterAllMarketAnalyzerColumns

        /// <summary>
        /// Counterpart of RegisterAllMarketAnalyzerColumns with the same filter, calling
        /// ComponentUnloaded on each matching type.
        /// </summary>
        private static void UnregisterAllMarketAnalyzerColumns()
        {
            Logger.Instance.Log("\r\nForce cleanup product available flags...");
            var marketAnalyzerColumnType = typeof(EVDELIX.Core.MarketAnalyzer.MarketProfitPackMarketAnalyzerColumnBase);
            Assembly.GetCallingAssembly().GetExportedTypes()
                .Where(t => t.IsClass && t.Namespace == "NinjaTrader.NinjaScript.MarketAnalyzerColumns.Altezo" && t.IsSubclassOf(marketAnalyzerColumnType))
                    .ToList()
                        .ForEach(t =>
                        {
                            Logger.Instance.Log("\t- " + t.Name);
                            Binding.InvokeMethod(t, "ComponentUnloaded", null);
                        });
            Logger.Instance.Log("EVDELIX MarketAnalyzerColumns unregistered.");
        }

        #endregion

        #region ListAllDrawingObjectTypesStructure

        /// <summary>
        /// List all drawing objects classes based on EVDELIX.Drawing.DrawingObjectBase class.
        /// </summary>
        private static void ListAllDrawingObjectTypesStructure()
        {
            var drawingObjectType = typeof(EVDELIX.Drawing.DrawingObjectBase);
            MemberInfo[] drawingObjects = null;
            MemberInfo[] resources = null;
            MemberInfo[] dxResources = null;
            var result = "Drawing objects structure:\r\n";
            // GetTypes also returns non-public types, and IsAssignableFrom is true for
            // DrawingObjectBase itself, so the base class is listed too; sorting by name keeps the
            // log order stable from run to run.
            Assembly.GetCallingAssembly().GetTypes()
               .Where(t => t.IsClass && drawingObjectType.IsAssignableFrom(t))
                   .OrderBy(t => t.Name)
                   .ToList()
                       .ForEach(t =>
                       {
                           // The three out arrays are reused for each class and filled with that
                           // class's annotated members before they are formatted.
                           DrawingObjectBase.GetAllAnnotatedMembers(t, out drawingObjects, out resources, out dxResources);
                           // Each class appends a block to result, for example a class Foo with
                           // drawing objects A and B gives "Class 'Foo':" followed by
                           // "DrawingObjects: [A, B]" and the two resource lists, each on its own
                           // tab-indented line.
                           result = String.Format("{0}Class '{1}':\r\n\tDrawingObjects: [{2}]\r\n\tResources: [{3}]\r\n\tDxResources: [{4}]", 
                                                            result, t.Name,
                                                            String.Join(", ", drawingObjects.Select(m => m.Name)),
                                                            String.Join(", ", resources.Select(m => m.Name)),
                                                            String.Join(", ", dxResources.Select(m => m.Name)));
                       });
            // The whole structure goes out as a single Info-level print to the first output tab,
            // followed by a separate closing line.
            Logger.Instance.DebugAndPrint(result, Features.FeatureDetail.Info, NinjaTrader.NinjaScript.PrintTo.OutputTab1, false);
            Logger.Instance.DebugAndPrint("End of drawing objects structure.", Features.FeatureDetail.Info, NinjaTrader.NinjaScript.PrintTo.OutputTab1, false);
        }
        #endregion
    }
}
