/*
 * Loads view markup and moves keyboard focus in WPF windows. LoadContent turns an embedded
 * resource name or raw XAML text into a Page's content, and FocusToNextElement moves focus to the
 * next element in tab order.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Markup;
using NinjaTrader.Gui.Tools;
using EVDELIX.Util.Extensions;

namespace EVDELIX.Util
{
	internal class WindowUtil
	{
	    public static DependencyObject LoadContent(object xamlstring)
		{
			if (((System.Collections.IEnumerable)xamlstring).IsNullOrEmpty())
				return null;
			// A view name reads the markup embedded in this assembly under that name, or that name plus ".xaml".
			var view = typeof(WindowUtil).Assembly.GetManifestResourceStream((string)xamlstring) ?? typeof(WindowUtil).Assembly.GetManifestResourceStream(xamlstring + ".xaml");
			if (view != null)
				using (var reader = new System.IO.StreamReader(view))
					xamlstring = reader.ReadToEnd();
				
			try 
			{
				// Markup whose root is not a Page gives null, and parse errors are shown in a
				// message box instead of being thrown.
				var page = XamlReader.Parse((string)xamlstring) as Page;	
                if (page != null)
					return page.Content as DependencyObject;
					
				return null;

			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message);
				return null;
			}
		}
		
	 	public static UIElement GetFocusedElement()
	 	{
	 	  return Keyboard.FocusedElement as UIElement;
	 	}
	 	
	 	public static void FocusToNextElement(KeyEventArgs e = null)
	 	{
	 		FocusNavigationDirection next = FocusNavigationDirection.Next;
	 		TraversalRequest tRequest = new TraversalRequest(next);

	 		UIElement keyboardFocus = WindowUtil.GetFocusedElement() as UIElement;
	 		
	 		if (keyboardFocus != null)
	 		{
	 			// The key event is marked handled only when focus actually moved, so otherwise the
	 			// key still reaches other handlers.
	 			if (keyboardFocus.MoveFocus(tRequest) && e != null)
	 				e.Handled = true; 
	 		}

	 	}
	}
}
