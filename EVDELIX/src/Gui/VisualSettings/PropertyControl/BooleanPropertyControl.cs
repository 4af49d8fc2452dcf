/*
 * Shows each boolean settings property as a checkbox in the settings grid and writes clicks back
 * to that property. One shared instance serves every property, keeping the property in the
 * checkbox Tag. A click goes through DoPropertyChange to onDoPropertyChange, which stores the
 * value, notifies the window and reads the value back.
 */
using EVDELIX.Gui.VisualSettings;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EVDELIX.Gui.VisualSettings.PropertyControl
{
  internal class BooleanPropertyControl : PropertyControlBase
  {
    private static BooleanPropertyControl instance;

    public static BooleanPropertyControl Instance
    {
      get
      {
        // The instance is created on first access and reused afterwards.
        if (BooleanPropertyControl.instance == null)
          BooleanPropertyControl.instance = new BooleanPropertyControl();
        return BooleanPropertyControl.instance;
      }
    }

    private BooleanPropertyControl()
    {
    }

    protected override bool onSupportsProperty(VisualSettingsProperty visualProperty)
    {
      return visualProperty.Property.PropertyType == typeof (bool);
    }

    protected override bool onAddPropertyControl(
      VisualSettingsProperty visualProperty,
      Grid grid,
      ref int top)
    {
      CheckBox checkBox = new CheckBox();
      checkBox.HorizontalAlignment = HorizontalAlignment.Left;
      checkBox.VerticalAlignment = VerticalAlignment.Top;
      // The checkbox sits in a fixed column 350 units from the left, 3 units below the row's top.
      checkBox.Margin = new Thickness(350.0, (double) (top + 3), 0.0, 0.0);
      checkBox.Tag = visualProperty;
      checkBox.IsChecked = new bool?((bool) visualProperty.GetValue());
      CheckBox element = checkBox;
      element.Click += new RoutedEventHandler(this.OnCheckBoxClickHandler);
      grid.Children.Add((UIElement) element);
      // Moves the caller's row position down 22 units so the next control is placed below this
      // one.
      top += 22;
      return true;
    }

    protected override bool onDoPropertyChange(object sender, VisualSettingsWindow window)
    {
      // Any sender that is not a checkbox, or has no property in its Tag, is reported as not
      // handled.
      if (!(sender is CheckBox checkBox) || (VisualSettingsProperty) checkBox.Tag == null)
        return false;
      VisualSettingsProperty tag = (VisualSettingsProperty) checkBox.Tag;
      tag.SetValue((object) checkBox.IsChecked);
      window.CallPropertyChanged(tag.Name, true, false);
      // Reads the value back after notifying the window, so the checkbox shows whatever the
      // property holds then.
      checkBox.IsChecked = new bool?((bool) tag.GetValue());
      return true;
    }

    private void OnCheckBoxClickHandler(object sender, RoutedEventArgs e)
    {
      this.DoPropertyChange(sender);
    }
  }
}
