/*
 * Holds the state of a NinjaTrader window that edits one custom level: three guard flags, the
 * edited level, two DataTables, caption and line brushes, and references to the WPF controls for
 * caption, price range, validity dates, line style, file and linked levels. Callers pass a level
 * in through CurrentLevel, whose setter hands it to LoadCurrentLevel. The window reports back
 * through two events: a change notification with no arguments, and OnFormClosed, whose handlers
 * receive a CustomLevelWindowResult together with a CustomLevelBase.
 */
using EVDELIX.Common.CustomLevel;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NinjaTrader.Gui.Tools;
using NinjaTrader.Data;
using System.Data;
using NinjaTrader.Gui.NinjaScript;
using System.Runtime.ExceptionServices;
using EVDELIX.Common;
using System.Windows.Controls.Primitives;

namespace EVDELIX.Gui.CustomLevel
{
    internal partial class CustomLevelWindow : NTWindow
	{
        #region Private Variables

        /// <summary>
        /// Three independent flags that all start false, since no initializer is given.
        /// </summary>
        private bool changing;
        private bool formClosing;
        private bool loading;

        /// <summary>
        /// Backing field read by the CurrentLevel getter; nothing in this part of the class assigns
        /// it.
        /// </summary>
        private CustomLevelBase currentLevel;
        private DataTable alertsDataTable;
        private DataTable linkedLevelsDataTable;

        private CustomLevelCaptionPosition captionPosition;
        private Brush borderBrush;
        private Brush defaultCaptionColor;
        private Brush defaultCaptionBorderColor;
        private Brush fontBrush;
        /// <summary>
        /// Brushes.Black and Brushes.Transparent are shared, frozen WPF brushes, so they cannot be
        /// modified in place; to change a colour, assign a new brush to the field.
        /// </summary>
        private SolidColorBrush primaryTextColor = Brushes.Black;
        private SolidColorBrush inactiveTextColor = Brushes.Transparent;

        private Button btnOk;
        private Grid gridMain;
        private Label lblType;

        private Button btnConvertToCustomLevel;
        private Label lblLeftAbove;
        private Label lblLeft;
        private Label lblLeftBelow;
        private Label lblCenterAbove;
        private Label lblCenter;
        private Label lblCenterBelow;
        private Label lblRightAbove;
        private Label lblRight;
        private Label lblRightBelow;

        private System.Windows.Shapes.Rectangle cpLeftAbove;
        private System.Windows.Shapes.Rectangle cpLeft;
        private System.Windows.Shapes.Rectangle cpLeftBelow;
        private System.Windows.Shapes.Rectangle cpCenterAbove;
        private System.Windows.Shapes.Rectangle cpCenter;
        private System.Windows.Shapes.Rectangle cpCenterBelow;
        private System.Windows.Shapes.Rectangle cpRightAbove;
        private System.Windows.Shapes.Rectangle cpRight;
        private System.Windows.Shapes.Rectangle cpRightBelow;

        private TextBox tbCaption;
        private TextBox tbPrice;
        private TextBox tbPriceRangeUpper;
        private TextBox tbPriceRangeLower;
        private Label btnAddAlert;
        private Label btnRemoveAlert;

        private CheckBox chbValidFrom;
        private CheckBox chbValidTo;

        private TextBox tbFromDate;
        private TextBox tbFromHours;
        private TextBox tbFromMinutes;
        private TextBox tbFromSeconds;
        private TextBox tbToDate;
        private TextBox tbToHours;
        private TextBox tbToMinutes;
        private TextBox tbToSeconds;

        private Grid pnlLineColor;
        private ComboBox cbLineStyle;
        private TextBox tbLineWidth;

        private TextBox tbLevelID;
        private ComboBox cbFileName;
        private CheckBox chbShowInAllWorkspaces;

        private DataGrid dgAlerts;
        private DataGrid dgLinkedLevels;
        private Label btnAddLinkedLevel;
        private Label btnRemoveLinkedLevel;
        private Label lblLinkedLevels;
        private Grid gridLinkedLevels;

        private Calendar calFromDate;
        private Calendar calToDate;
        /// <summary>
        /// Declared with the same Calendar type as calFromDate and calToDate, so it can refer to
        /// either one.
        /// </summary>
        private Calendar currentDisplayedCalendar;

        private Label btnTemplates;
        /// <summary>
        /// Starts false because it has no initializer.
        /// </summary>
        private bool templatesExpanded;
        private Label lblArrows;
        private Label btnTemplateSave;
        private Label btnTemplateLoad;

        private Button btnRemoveLevel;

        /// <summary>
        /// Same type as the first argument of CloseFormHandler.
        /// </summary>
        private CustomLevelWindowResult windowResult;

        private EVDELIX.Core.IEngine engine;

        #endregion

        #region Public Variables

        /// <summary>
        /// The setter never writes currentLevel itself, so after an assignment the getter returns
        /// only whatever LoadCurrentLevel stored.
        /// </summary>
        public CustomLevelBase CurrentLevel { get { return currentLevel;}
            set
            {
                LoadCurrentLevel(value);
            }
        }


        #endregion

        #region Events

        public delegate void PropertyValueChangedHandler();
        /// <summary>
        /// The handler takes no arguments, so subscribers must read any changed values from the
        /// window themselves.
        /// </summary>
        public event PropertyValueChangedHandler OnPropertyValueChanged;

        public delegate void CloseFormHandler(CustomLevelWindowResult result, CustomLevelBase processedLevel);
        /// <summary>
        /// Subscribers get the result and the level as separate arguments; neither value is bundled
        /// into an EventArgs object.
        /// </summary>
        public event CloseFormHandler OnFormClosed;

        #endregion

    }
}
