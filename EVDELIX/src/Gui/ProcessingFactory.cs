/*
 * Keeps one right-aligned DockPanel per chart panel to hold indicator progress bars, and adds,
 * removes and updates those bars through the chart's dispatcher at Render priority. AddProgressBar
 * creates or reuses the panel's dock, attaches it to the indicator's user control collection and
 * gives the indicator one bar. RemoveProgressBar closes the indicator's bars and drops the dock
 * once it is empty. The shared dictionary is guarded by one lock object, and UpdateProcessingValue
 * turns the engine's bar position into a percentage.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using EVDELIX.Core.Indicator;
using NinjaTrader.Gui.Chart;
using System.Windows;
using EVDELIX.Core;
using EVDELIX.Gui;
using NinjaTrader.Gui.NinjaScript;
using System.Windows.Threading;

namespace EVDELIX.Gui
{
	static class ProcessingFactory
	{
		/// <summary>
		/// Shared by every indicator on every chart, so reads and writes go through sync.
		/// </summary>
		private static Dictionary<ChartPanel, DockPanel> chartProcessingDocks;
		private static readonly object sync;
		
		public static Dictionary<ChartPanel, DockPanel> ChartProcessingDocks {
			get { return chartProcessingDocks; }
		}
		
		static ProcessingFactory()
		{
			chartProcessingDocks = new Dictionary<ChartPanel, DockPanel>();
			sync = new object();		
		}
		
		/// <summary>
		/// Returns the registered dock for the panel; if none exists and createNew is true it
		/// builds and registers a 570-wide right-aligned dock, otherwise it returns null. The
		/// nested lock re-enters the same monitor, which C# allows.
		/// </summary>
		private static DockPanel GetProcessingDock(object parent, bool createNew = true)
		{
			lock(sync) {
			if (chartProcessingDocks.ContainsKey((ChartPanel)parent)) {
				return chartProcessingDocks[(ChartPanel)parent];
			} else {
				
				if (createNew) {
					DockPanel pDock = null;
					
					lock(sync) {
						pDock = new DockPanel();
						pDock.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
						pDock.Margin = new Thickness(0, 10, 10, 10);
						pDock.LastChildFill = false;
						pDock.Width = 570;
						
						chartProcessingDocks.Add((ChartPanel)parent, pDock);
					}
					
					return pDock;
				} else {
					return null;
				}
			}
			}
		}
		
		/// <summary>
		/// The dock is dropped only once it has no children. Its removal from the collection is
		/// queued on the dispatcher, but the dictionary entry goes at once, so a later add builds a
		/// new dock.
		/// </summary>
		private static void TryRemoveProcessingDock(object indicator)
		{
			MarketProfitPackIndicatorBase ind;
			
			ind = (MarketProfitPackIndicatorBase)indicator;
			if (ind == null) {
				return;
			}
			if (ind.ChartControl == null) {
				return;
			}
			if (ind.ChartPanel == null) {
				return;
			}
			if (ind.UserControlCollection == null) {
				return;
			}
			lock(sync) {
				DockPanel processingDock;
				
				if (!chartProcessingDocks.TryGetValue((ChartPanel)ind.ChartPanel, out processingDock)) {
					return;
				}
				if (processingDock.Children.Count == 0) {
					ind.ChartControl.Dispatcher.InvokeAsync(new System.Action(() => ind.UserControlCollection.Remove(processingDock)), DispatcherPriority.Render);
					chartProcessingDocks.Remove((ChartPanel)ind.ChartPanel);
				}
			}
		}
		
		/// <summary>
		/// Matches by object reference on Indicator, so only this indicator's bars are returned;
		/// null arguments give an empty array.
		/// </summary>
		private static ProcessingProgressBar[] GetProgressBarsForIndicator(object processingDock, object indicator)
		{
			if (processingDock == null) {
				return new ProcessingProgressBar[0];
			}
			if (indicator == null) {
				return new ProcessingProgressBar[0];
			}
			
			List<ProcessingProgressBar> l;
			ProcessingProgressBar pB;
			
			l = new List<ProcessingProgressBar>();
			
			foreach(object o in ((DockPanel)processingDock).Children) {
				pB = (o as ProcessingProgressBar);
				
				if (pB == null) {
					continue;
				}
				
				if ((object)pB.Indicator != indicator) {					
					continue;
				}
				
				l.Add(pB);
			}
			
			return l.ToArray();
		}
		
		public static void AddProgressBar(object indicator, string caption = "")
		{
			MarketProfitPackIndicatorBase ind;
			DockPanel dockPanel;
			
			// The direct cast throws for an object of another type; only a null argument reaches
			// the check below.
			ind = (MarketProfitPackIndicatorBase)indicator;
			if (ind == null) {
				return;
			}
			if (ind.ChartControl == null) {
				return;
			}
			if (ind.ChartPanel == null) {
				return;
			}
			if (ind.UserControlCollection != null) {
				ind.ChartControl.Dispatcher.InvokeAsync(new System.Action(() => {
					ProcessingProgressBar[] pBars;
					
					// With createNew true a dock always comes back, so the later null check does
					// not stop the attach step.
					dockPanel = GetProcessingDock(ind.ChartPanel, true);
					if (!ind.UserControlCollection.Contains(dockPanel)) {
						ind.UserControlCollection.Add(dockPanel);
					}
					if (dockPanel == null) {
						return;
					}
					
					pBars = GetProgressBarsForIndicator(dockPanel, ind);
					// An indicator that already holds a bar keeps it; otherwise a bar already in
					// the dock for it is adopted, and a new one is made only when none exists.
					if (ind.ProcessingProgressBar != null) {
						return;
					}
					if (pBars.Length != 0) {
						ind.ProcessingProgressBar = pBars[0];
						return;
					}
					
					ind.ProcessingProgressBar = new ProcessingProgressBar(ind, caption);
					dockPanel.Children.Add(ind.ProcessingProgressBar);
				}), DispatcherPriority.Render);
			}
		}
		
		public static void RemoveProgressBar(object indicator)
		{
			MarketProfitPackIndicatorBase ind;
			ProcessingProgressBar[] pBars;
			DockPanel dockPanel;
			int i;
			ProcessingProgressBar b;
			
			ind = (MarketProfitPackIndicatorBase)indicator;
			if (ind == null) {
				return;
			}
			if (ind.ChartControl == null) {
				return;
			}
			if (ind.ChartPanel == null) {
				return;
			}
			
			ind.ChartControl.Dispatcher.InvokeAsync(new System.Action(() => {
				dockPanel = GetProcessingDock(ind.ChartPanel, false);
				if (dockPanel == null) {
					return;
				}
				
				pBars = GetProgressBarsForIndicator(dockPanel, ind);
				for (i = 0; i < pBars.Length; i++) {
					b = pBars[i];
					b.Close();
					dockPanel.Children.Remove(b);
				}
				
				// Clearing the reference lets a later AddProgressBar create a fresh bar and makes
				// UpdateProcessingValue return early.
				ind.ProcessingProgressBar = null;
				TryRemoveProcessingDock(ind);
			}), DispatcherPriority.Render);
		}
		
		public static void UpdateProcessingValue(object indicator)
		{
			MarketProfitPackIndicatorBase ind;
			int value;
			
			ind = (MarketProfitPackIndicatorBase)indicator;
			if (ind == null) {
				return;
			}
			if (ind.ChartControl == null) {
				return;
			}
			if (ind.ChartPanel == null) {
				return;
			}
			if (ind.ProcessingProgressBar == null) {
				return;
			}
			
			// For example, bar index 37 of 200 chart bars gives 0.185 × 100 = 18.5, floored to 18.
			value = (int)Math.Floor(((double)(ind.Engine.CurrentBarIndex) / (double)ind.ChartBars.Count) * 100);
			// Invoke waits for the UI update, unlike the queued calls elsewhere; the bar is
			// checked again because RemoveProgressBar may have cleared it meanwhile.
			ind.ChartControl.Dispatcher.Invoke(new System.Action(() => {
				if (ind.ProcessingProgressBar != null) {
					ind.ProcessingProgressBar.Value = value;
				}
			}), DispatcherPriority.Render);
		}
	}
}
