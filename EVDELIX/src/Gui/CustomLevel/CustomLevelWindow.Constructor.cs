/*
 * Handles the caption-position picker, the custom-level file list, construction and notifications
 * of the custom level window. setCaptionPosition clears every position's highlight through
 * DefaultCaptionPosition, highlights the chosen label and shape with fontBrush, and stores the
 * choice both in the captionPosition field and on currentLevel's caption. Changes are reported to
 * listeners through callPropertyChanged, which linked levels also reach through
 * LinkeLevelPropertyValueChanged. The window's Name is set in the constructor and later used by
 * LoadCustomLevelFiles to build the file search pattern.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using EVDELIX.Common;
using EVDELIX.Common.CustomLevel;
using EVDELIX.Core;
using EVDELIX.Util;

namespace EVDELIX.Gui.CustomLevel
{
    internal partial class CustomLevelWindow
    {
        /// <summary>
        /// Sets the position for the caption in the form
        /// </summary>
        /// <param name="captionPosition">Caption position</param>
        /// <param name="loading">True if running during the load of the levels and false otherwise</param>
        private void setCaptionPosition(CustomLevelCaptionPosition captionPosition, bool loading = false)
        {
            //Resets all caption positions before highlighting the selected one
            DefaultCaptionPosition();

            // The field and currentLevel.Caption.Position receive the same value, so the window
            // and the level stay in agreement; currentLevel must already be assigned here or this
            // line throws.
            this.captionPosition = captionPosition;
            currentLevel.Caption.Position = this.captionPosition;

            //Sets the fore and border color for the caption position
            switch (captionPosition)
            {
                // Each case paints one label and one shape with fontBrush, so after the reset
                // above exactly one position looks selected. A value matching no case is still
                // stored and reported, but leaves every position in its default colors.
                case CustomLevelCaptionPosition.LeftAbove:
                    lblLeftAbove.Foreground = fontBrush;                        
                    cpLeftAbove.Stroke = fontBrush;
                    // While levels are loading, focus is not moved, so loading a saved caption
                    // position does not pull keyboard focus onto the picker.
                    if (!loading)
                        cpLeftAbove.Focus();
                break;

                case CustomLevelCaptionPosition.LeftBelow:
                    lblLeftBelow.Foreground = fontBrush;                        
                    cpLeftBelow.Stroke = fontBrush;
                    if (!loading)
                        cpLeftBelow.Focus();
                break;

                case CustomLevelCaptionPosition.Left:
                    lblLeft.Foreground = fontBrush;                        
                    cpLeft.Stroke = fontBrush;
                    if (!loading)
                        cpLeft.Focus();
                break;

                case CustomLevelCaptionPosition.CenterAbove:
                    lblCenterAbove.Foreground = fontBrush;
                    cpCenterAbove.Stroke = fontBrush;
                    if (!loading)
                        cpCenterAbove.Focus();
                break;
                
                case CustomLevelCaptionPosition.CenterBelow:
                    lblCenterBelow.Foreground = fontBrush;
                    cpCenterBelow.Stroke = fontBrush;
                    if (!loading)
                        cpCenterBelow.Focus();
                break;

                case CustomLevelCaptionPosition.Center:
                    lblCenter.Foreground = fontBrush;                        
                    cpCenter.Stroke = fontBrush;
                    if (!loading)
                        cpCenter.Focus();
                break;

                case CustomLevelCaptionPosition.RightAbove:       
                    lblRightAbove.Foreground = fontBrush;                        
                    cpRightAbove.Stroke = fontBrush;
                    if (!loading)
                        cpRightAbove.Focus();
                break;

                case CustomLevelCaptionPosition.RightBelow:
                    lblRightBelow.Foreground = fontBrush;                        
                    cpRightBelow.Stroke = fontBrush;
                    if (!loading)
                        cpRightBelow.Focus();
                break;

                case CustomLevelCaptionPosition.Right:
                    lblRight.Foreground = fontBrush;                        
                    cpRight.Stroke = fontBrush;
                    if (!loading)
                        cpRight.Focus();
                break;
            }
            
            // Listeners are notified only after the field, the level and the colors are all
            // updated, so a handler reading them sees the new position.
            callPropertyChanged();
        }

        /// <summary>
        /// Sets default caption positions
        /// </summary>
        private void DefaultCaptionPosition()
        {
            //Reset font and border colors for all available caption positions
            
            //Left above
            if (lblLeftAbove != null)
                lblLeftAbove.Foreground = defaultCaptionColor;
            // Each label and shape is checked for null separately, so the reset skips any control
            // that is absent rather than throwing.
            if (cpLeftAbove != null)
                cpLeftAbove.Stroke = defaultCaptionBorderColor;
            
            //Center above
            if (lblCenterAbove != null)
                lblCenterAbove.Foreground = defaultCaptionColor;
            if (cpCenterAbove != null)
                cpCenterAbove.Stroke = defaultCaptionBorderColor;
            
            //Right above
            if (lblRightAbove != null)
                lblRightAbove.Foreground = defaultCaptionColor;
            if (cpRightAbove != null)
                cpRightAbove.Stroke = defaultCaptionBorderColor;

            //Left
            if (lblLeft != null)
                lblLeft.Foreground = defaultCaptionColor;
            if (cpLeft != null)
                cpLeft.Stroke = defaultCaptionBorderColor;

            //Center
            if (lblCenter != null)
                lblCenter.Foreground = defaultCaptionColor;
            if (cpCenter != null)
                cpCenter.Stroke = defaultCaptionBorderColor;

            //Right
            if (lblRight != null)
                lblRight.Foreground = defaultCaptionColor;
            if (cpRight != null)
                cpRight.Stroke = defaultCaptionBorderColor;

            //Left below
            if (lblLeftBelow != null)
                lblLeftBelow.Foreground = defaultCaptionColor;
            if (cpLeftBelow != null)
                cpLeftBelow.Stroke = defaultCaptionBorderColor;
            
            //Center below
            if (lblCenterBelow != null)
                lblCenterBelow.Foreground = defaultCaptionColor;
            if (cpCenterBelow != null)
                cpCenterBelow.Stroke = defaultCaptionBorderColor;
            
            //Right below
            if (lblRightBelow != null)
                lblRightBelow.Foreground = defaultCaptionColor;
            // Labels take defaultCaptionColor and shapes take defaultCaptionBorderColor, so
            // selected and unselected shapes can differ in border color from their text.
            if (cpRightBelow != null)
                cpRightBelow.Stroke = defaultCaptionBorderColor;
        }

        /// <summary>
        /// Handles a property value change of a linked level
        /// </summary>
        private void LinkeLevelPropertyValueChanged()
        {
            // A change in a linked level is forwarded unchanged, so this window's listeners see it
            // as a change of their own.
            callPropertyChanged();
        }

        /// <summary>
        /// Load the custom level files
        /// </summary>
        /// <param name="comboBox">Combo box that receives the names of the custom level files</param>
        private void LoadCustomLevelFiles(ComboBox comboBox)
        {
            // A null combo box means nothing is loaded and no error is raised.
            if (comboBox == null)
                return;

            // The same Name-based text serves as the search pattern below and as the part stripped
            // from each file name to get the displayed entry.
            string filter = Name + Constants.Filter_Xml;
            var directoryInfo = new System.IO.DirectoryInfo(Constants.Path_CustomLevels);
            // GetFiles throws DirectoryNotFoundException if the custom levels folder does not
            // exist; no handling is done here, so the exception reaches the caller.
            System.IO.FileInfo[] myFileInfo = directoryInfo.GetFiles(Name + Constants.Filter_Xml);
            
            foreach (System.IO.FileInfo customIndicatorFile in myFileInfo)
            {
                // Replace removes every occurrence of the filter text, not just a trailing one, so
                // the entry is the file name with that text taken out wherever it appears.
                string file = customIndicatorFile.Name.Replace(filter, "");
                // The default levels file is left out using a case-insensitive comparison. Items
                // are appended without clearing the box, so loading twice lists each file twice.
                if (!(file.Equals(Constants.Default_CustomLevelsFile, StringComparison.OrdinalIgnoreCase)))
                    comboBox.Items.Add(file);
            }     
        }

        #region Constructor, Events, Click methods

        /// <summary>
        /// Creates the custom level window for the given engine
        /// </summary>
        /// <param name="engine">Engine used by the window</param>
        public CustomLevelWindow(IEngine engine)
        {
            // The engine is checked before any other state is set, so a null engine leaves no
            // partly built window behind.
            if (engine == null)
                throw new ArgumentNullException("L0008");
            this.engine = engine;

            // Name has to be set before the file list is loaded, because LoadCustomLevelFiles
            // builds its search pattern from it.
            Name = "L0005";
            Caption = "L0060";
            Title = GetString("L0060");

            // The loaded content is cast with as, so InitControls receives null if the content is
            // not a DependencyObject.
            Content = WindowUtil.LoadContent("CustomLevelWindow.xaml");
            InitControls(Content as System.Windows.DependencyObject);
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Topmost = true;
            // The window sizes itself to its loaded content and stays above other windows,
            // centered on screen.
            SizeToContent = SizeToContent.WidthAndHeight;
        }
        
        /// <summary>
        /// PropertyChanged event
        /// </summary>
        private void callPropertyChanged()
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a NullReferenceException.
            PropertyValueChangedHandler processaPropertyValueChanged = OnPropertyValueChanged;
            if (processaPropertyValueChanged != null)
                processaPropertyValueChanged.Invoke();
        }

        /// <summary>
        /// Raises the close form callback
        /// </summary>
        /// <param name="result">Result of the window</param>
        /// <param name="processedLevel">Level processed by the window</param>
        private void callCloseForm(CustomLevelWindowResult result, CustomLevelBase processedLevel = null)
        {
            // Same local-copy pattern as callPropertyChanged; processedLevel defaults to null when
            // the caller passes no level, for example on a result without a level.
            CloseFormHandler closeFormHandler = OnFormClosed;
            if (closeFormHandler != null)
                closeFormHandler(result, processedLevel);
        }

        #endregion

        private static string GetString(string id)
        {
            return "";
        }
    }
}
