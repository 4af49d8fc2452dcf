/*
 * Wraps work handlers into AsyncAction objects and runs each on its own BackgroundWorker.
 * PrepareAction builds the action and RunAction starts it. A shared counter of running actions
 * raises ActionStarted on each start and ActionStopped once the counter returns to zero.
 */
#region Using declarations
using System;
using System.ComponentModel;
using NinjaTrader.Cbi;
#endregion

namespace EVDELIX.Core.License
{
    internal delegate void ActionStartedEventHandler(string action);
    internal delegate void ActionStoppedEventHandler();

	internal static class ActionWorker
	{
		public static event ActionStartedEventHandler ActionStarted;
		public static event ActionStoppedEventHandler ActionStopped;
		// Keep track of all started actions
		private static int actionCounter = 0;

		public static AsyncAction PrepareAction(string actionCaption = null, DoWorkEventHandler actionHandler = null, RunWorkerCompletedEventHandler actionCompleteHandler = null)
		{
			// Without a work handler no action is built, and RunAction ignores the null it
			// receives.
			if (actionHandler == null)
				return null;

			AsyncAction action = new AsyncAction(actionCaption, actionHandler, actionCompleteHandler);
			return action;
		}

		public static void RunAction(ref AsyncAction action)
		{
			if (action != null)
			{
				if (ActionStarted != null)
				{
					ActionWorker.ActionStarted(action.Caption);
				}

				BackgroundWorker candleWorker = new BackgroundWorker();
				candleWorker.DoWork += action.ActionHandler;
				candleWorker.RunWorkerCompleted += ActionComplete;
				candleWorker.RunWorkerCompleted += action.ActionCompleteHandler;
				candleWorker.RunWorkerAsync(action.ActionParameters);

				// Through the ref parameter this clears the caller's variable, so it no longer
				// points to the started action.
				action = null;

				actionCounter++;
			}
		}

		private static void ActionComplete(object sender, RunWorkerCompletedEventArgs e)
		{
			// ActionComplete is subscribed ahead of the caller's completion handler, so
			// ActionStopped fires first. With two runs active, completions go 2→1, then 1→0, and
			// only the second raises ActionStopped.
			actionCounter = Math.Max(--actionCounter, 0);

			if (ActionStopped != null && actionCounter == 0)
			{
				ActionStopped();
			}
		}
	}
}
