/*
 * Keeps a per-engine copy of the levels that the shared CustomLevelManager holds for the source's
 * instrument and workspace, and raises alerts when ticks reach them. Starting subscribes to the
 * manager's Changed event and loads the list; stopping unsubscribes and empties it, so starts and
 * stops must pair up. A change flagged NeedsReload filters the list again and raises both events,
 * any other change raises only LevelsUpdated, and every change ends with Refresh.
 */
using System.Linq;
using System.Windows.Media;
using EVDELIX.Common;
using EVDELIX.Common.Condition;
using EVDELIX.Common.CustomLevel;
using EVDELIX.Common.Data;
using EVDELIX.Core;

namespace EVDELIX.Indicator.CustomLevels.Core
{
    internal delegate void CustomLevelsEventHandler();

    /// <summary>
    /// Custom levels engine: serves the instrument's levels from the custom level manager.
    /// </summary>
    internal class CustomLevelsEngine : EngineBase<CustomLevelsParameters>
    {
        /// <summary>
        /// Starts as an empty array and is reset to one on stop, so CustomLevels and
        /// CustomLevelsFiles see an empty array rather than null before start and after stop.
        /// </summary>
        private CustomLevelBase[] customLevels = new CustomLevelBase[0];

        /// <summary>
        /// Raised after the level list was rebuilt from the manager (files loaded, levels added or removed).
        /// </summary>
        public event CustomLevelsEventHandler LevelsReloaded;

        /// <summary>
        /// Raised after any change of the served levels, including a reload.
        /// </summary>
        public event CustomLevelsEventHandler LevelsUpdated;

        internal CustomLevelBase[] CustomLevels => customLevels;

        /// <summary>
        /// Built anew on each read by taking the levels' file names and dropping repeats; for
        /// example, levels from files a, a and b give two entries.
        /// </summary>
        internal string[] CustomLevelsFiles => customLevels.Select(level => level.FileName).Distinct().ToArray();

        public CustomLevelsEngine(NinjaScriptBaseSource source, CustomLevelsParameters parameters, Product[] licenseCheckProducts = null)
            : base(source, parameters, licenseCheckProducts)
        {
        }

        protected override bool onStart()
        {
            if (!base.onStart())
                return false;

            CustomLevelManager.Instance.Changed += OnLevelsChangedHandler;
            ReloadLevels();
            return true;
        }

        protected override void onStop()
        {
            CustomLevelManager.Instance.Changed -= OnLevelsChangedHandler;
            customLevels = new CustomLevelBase[0];
            base.onStop();
        }

        protected override void CheckForAlerts(Tick tick)
        {
            base.CheckForAlerts(tick);

            foreach (var alert in CustomLevelManager.Instance.CheckAlerts(this, tick.Price, customLevels))
                TriggerLevelAlert(alert, tick);
        }

        private void TriggerLevelAlert(CustomLevelAlert alert, Tick tick)
        {
            var placeholders = alert.GetPlaceholders(this, tick.Price);
            if (alert.AlertPrint)
                Logger.Instance.Print(Placeholder.Replace(alert.Message, placeholders));

            TriggerAlert(alert.Id, tick.Time, AlertPriority.High, alert.Message, alert.SoundFile, alert.Parent.Line.Color, Brushes.White,
                placeholders, true, alert.SendEmail, Parameters.EmailAddress, alert.EmailSubject, alert.EmailMessage);
        }

        private void ReloadLevels()
        {
            customLevels = CustomLevelManager.Instance.Filter(Source.InstrumentName, Workspace);

            LevelsReloaded?.Invoke();
            LevelsUpdated?.Invoke();
        }

        private void OnLevelsChangedHandler(CustomLevelChangeStatus status)
        {
            // The flag is tested bitwise, so a status that combines NeedsReload with other bits
            // still reloads. ReloadLevels raises LevelsUpdated itself, so the else branch keeps
            // that event from firing twice.
            if ((status & CustomLevelChangeStatus.NeedsReload) != 0)
                ReloadLevels();
            else
                LevelsUpdated?.Invoke();

            Refresh();
        }
    }
}
