/*
 * Shows an indicator's processing progress as a bottom-docked strip with a caption on the left and
 * a 0–100 progress bar on the right, with the percentage drawn over the bar. The constructor
 * builds all three children once. Callers then drive it only through Value. Close drops the
 * references, so later Value writes do nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EVDELIX.Common;
using EVDELIX.Core.Indicator;
using EVDELIX.Util.Extensions;
using NinjaTrader.Gui.NinjaScript;

namespace EVDELIX.Gui
{
    public class ProcessingProgressBar : Grid
    {
        ProgressBar progressBar;
        TextBlock indicatorPercent;

        public MarketProfitPackIndicatorBase Indicator { get; private set; }
        public int Value
        {
            get { return (int) progressBar.Value; }
            // The text and the bar are each skipped when null. For 42 the text reads "42%". The
            // bar keeps its value within 0–100, so 150 shows "150%" over a full bar.
            set
            {
                if (indicatorPercent != null)
                {
                    indicatorPercent.Text = value.ToString() + "%";
                }

                if (progressBar != null)
                {
                    progressBar.Value = value;
                }
            }
        }

        public ProcessingProgressBar(MarketProfitPackIndicatorBase indicator, string caption = "")
        {
            // Without a chart control the grid is left with no children and all fields null.
            if (indicator == null || indicator.ChartControl == null) { return; }

            Indicator = indicator;

            // A null or empty caption falls back to the product name formatted through the owner
            // format.
            CreateProcessingProgressBar(indicator.ChartControl.Properties.ChartBackground, String.IsNullOrEmpty(caption) ? String.Format(Constants.OwnerProductNameFormat, indicator.ProductName) : caption);
        }

        public void Close()
        {
            progressBar = null;
            indicatorPercent = null;
            Indicator = null;
        }

        void CreateProcessingProgressBar(Brush background, string caption)
        {
            Height = 18;
            VerticalAlignment = VerticalAlignment.Bottom;
            Width = 555;

            progressBar = new ProgressBar()
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0),
                Width = 250,
                Height = 16,
                Value = 0,
                Minimum = 0,
                Maximum = 100
            };

            // It has the same width and right alignment as the bar, so the centred percentage sits
            // over the bar.
            indicatorPercent = new TextBlock()
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0),
                Width = 250,
                TextAlignment = TextAlignment.Center,
                Foreground = progressBar.Background.Inverse()
            };

            // The 255 right margin puts this 300-wide caption just left of the 250-wide bar.
            // Together 255 + 300 fill the grid's 555 width.
            Label indicatorCaption = new Label
            {
                Content = caption,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 0, 255, 0),
                Padding = new Thickness(0, 0, 0, 0),
                Width = 300,
                Foreground = background.Inverse()
            };

            // This only takes effect when the grid is placed inside a DockPanel.
            DockPanel.SetDock(this, Dock.Bottom);
            Children.Add(indicatorCaption);

            Margin = new Thickness(0, 2, 1, 0);
            Children.Add(progressBar);
            Children.Add(indicatorPercent);
        }
    }
}
