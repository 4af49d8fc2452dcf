/*
 * Edits string and char properties through one lazily created shared instance.
 * onAddPropertyControl places a TextBox whose Tag holds the property. Its Return key and
 * focus-loss handlers go through DoPropertyChange into onDoPropertyChange, which writes the text
 * back, notifies the window and shows the stored value again. An edit rejected on focus loss keeps
 * focus in the box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace EVDELIX.Gui.VisualSettings.PropertyControl
{
    internal class StringPropertyControl : PropertyControlBase
    {
        private StringPropertyControl()
        {

        }
        private static StringPropertyControl instance;
        public static StringPropertyControl Instance {
            get { 
                if(instance == null)
                {
                    instance = new StringPropertyControl();
                }
                return instance;
            }
        }
        
        protected override bool onSupportsProperty(VisualSettingsProperty visualProperty)
        {
            return (visualProperty.Property.PropertyType == typeof(String) || visualProperty.Property.PropertyType == typeof(char));
        }
        
        protected override bool onAddPropertyControl(VisualSettingsProperty visualProperty, Grid grid, ref int top)
        {
            TextBox textBox				= new TextBox();
			textBox.HorizontalAlignment	= HorizontalAlignment.Left;
			textBox.VerticalAlignment	= VerticalAlignment.Top;
			// The editor column starts 350 units from the left, and the box sits 2 units below the
			// row's top offset.
			textBox.Margin				= new Thickness(350, top + 2, 0, 0);
			// onDoPropertyChange later reads the Tag to find which property this box edits.
			textBox.Tag					= visualProperty;
			textBox.Text				= visualProperty.GetValue().ToString();
			textBox.Width				= 300;
			if(visualProperty.Property.PropertyType == typeof(char))
			{
				// A char property accepts exactly one typed character, so the box is narrowed to
				// 50.
				textBox.MaxLength	= 1;
				textBox.Width		= 50;
			}

            textBox.KeyDown += new KeyEventHandler(OnTextBoxChangedHandler);
			textBox.GotFocus += (sender, e) =>
            {
                (sender as TextBox).SelectAll();
            };
            // The preview event is used so that marking it handled can cancel the focus change
            // when an edit is rejected.
            textBox.PreviewLostKeyboardFocus += new KeyboardFocusChangedEventHandler(OnTextBoxLostFocusHandler);

			grid.Children.Add(textBox);
			
			// Rows are 22 units apart: a call with top 0 places its box at 2 and leaves top at 22
			// for the next row.
			top			                = top + 22;
			return			            true;
        }
        
        protected override bool onDoPropertyChange(object sender, VisualSettingsWindow window)
        {
            TextBox tBox                = sender as TextBox;
            if(tBox == null)
            {
                return false;
            }
			VisualSettingsProperty tag  = tBox.Tag as VisualSettingsProperty;
			if(tag == null)
			{
				return false;
            }else{
				bool charType	        = tag.Property.PropertyType == typeof(char);
				if(charType)
				{
					// An empty box cannot supply a char, so the old value is restored and false
					// makes the focus-loss handler keep focus here.
					if(tBox.Text.Length == 0)
					{
						tBox.Text	    = tag.GetValue().ToString();
						return	        false;
					}
				    tag.SetValue(tBox.Text[0]);
				}
				else
				{
					tag.SetValue(tBox.Text);
				}
                window.CallPropertyChanged(tag.Name);
                // The text is reread from the property so the box shows what was actually stored
                // after the window handled the change.
                tBox.Text               = tag.GetValue().ToString();
            }
			return	                    true;
        }
        
        private void OnTextBoxLostFocusHandler(object sender, KeyboardFocusChangedEventArgs e)
        {
            if(!DoPropertyChange(sender))
            {
			TextBox tBox			    = sender as TextBox;
			tBox.SelectAll();
			tBox.Focus();
            // Marking the event handled cancels the focus loss, so the user must correct the text
            // before leaving the box.
            e.Handled = true;
			}
        }

        private void OnTextBoxChangedHandler(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
            // The result is ignored here; on Return the text is re-selected and focus kept whether
            // or not the change succeeded.
            DoPropertyChange(sender);
			TextBox tBox			    = sender as TextBox;
			tBox.SelectAll();
			tBox.Focus();
			}
        }
    }
}
