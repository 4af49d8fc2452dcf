/*
 * Logs a message and then shows it in an EvdelixMessageWindow built on the dispatcher from
 * NinjaTrader.Core.Globals.RandomDispatcher. ShowDialog does all the work, and the warning, info
 * and error wrappers only fix the dialog type. Logging runs first, on the caller's thread. The
 * window is then either built through a blocking Invoke or queued through InvokeAsync, depending
 * on showAsDialog. Each call overwrites the one static window reference.
 */
namespace EVDELIX.Gui
{
    using System;
    using System.Linq;
    using System.Windows;
    using NinjaTrader.Core;
    using EVDELIX.Common;
    using System.Runtime.CompilerServices;

    internal static class Dialogs
    {
        /// <summary>
        /// Points only at the window from the most recent call, because every call replaces it.
        /// </summary>
        private static EvdelixMessageWindow evdelixMessageWindow;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShowDialog(object message, DialogType dialogType, string headline = "", bool writeToLog = true, bool showAsDialog = false)
        {
            // This is a cast, not a conversion, so a non-string message throws here before
            // anything is logged.
            string text = (string)message;

            if (writeToLog)
            {
                // Example: Warning with headline "Save" and text "Done" gives "Warning: Save", a
                // newline, then "Done". An empty headline drops both the headline and its line
                // break, giving "Warning: Done".
                string logText = string.Concat(dialogType, ": ", headline.Length > 0 ? headline + Environment.NewLine : "", text);

                // Only Error goes to Logger.Error under the "Dialog" category, while Warning and
                // Information both use plain Log.
                if (dialogType == DialogType.Error)
                    Logger.Instance.Error("Dialog", logText);
                else
                    Logger.Instance.Log(logText);
            }

            if (showAsDialog)
            {
                // Invoke blocks the caller until the lambda has run on the dispatcher, so the
                // window is set up and shown before ShowDialog returns.
                NinjaTrader.Core.Globals.RandomDispatcher.Invoke(new Action(() => {
                    evdelixMessageWindow = new EvdelixMessageWindow();
                    evdelixMessageWindow.DialogType = dialogType;
                    evdelixMessageWindow.Headline = headline;
                    evdelixMessageWindow.Message = text;
                    evdelixMessageWindow.Show(showAsDialog);
                }));
            }     
            else
            {
                // InvokeAsync only queues the same work, so ShowDialog returns at once and the
                // window appears later on the dispatcher thread.
                NinjaTrader.Core.Globals.RandomDispatcher.InvokeAsync(new Action(() => {
                    evdelixMessageWindow = new EvdelixMessageWindow();
                    evdelixMessageWindow.DialogType = dialogType;
                    evdelixMessageWindow.Headline = headline;
                    evdelixMessageWindow.Message = text;
                    evdelixMessageWindow.Show(showAsDialog);
                }));
            } 
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShowWarningDialog(object message, string headline = "", bool writeToLog = true, bool showAsDialog = false)
        {
            ShowDialog(message, DialogType.Warning, headline, writeToLog, showAsDialog);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShowInfoDialog(object message, string headline = "", bool writeToLog = true, bool showAsDialog = false)
        {
            ShowDialog(message, DialogType.Information, headline, writeToLog, showAsDialog);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShowErrorDialog(object message, string headline = "", bool writeToLog = true, bool showAsDialog = false)
        {
            ShowDialog(message, DialogType.Error, headline, writeToLog, showAsDialog);
        }
    }
}
