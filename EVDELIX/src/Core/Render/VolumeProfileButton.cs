/*
 * Models one clickable button drawn on a volume profile, with a label, a type (two toggle kinds or
 * an enum kind), a numeric status and a screen rectangle. Render picks a colour scheme from the
 * supplied styles by type and status and draws a bevelled button, or a flat one from the button's
 * own brushes when no scheme is picked. TryPressButton hit-tests a point against Area and then
 * runs the click callback followed by the refresh callback. The refresh callback also runs at
 * construction and after copying. WPF colours get defaults in onCreateResources and become
 * Direct2D brushes in onCreateDxResources, so that order must hold before the flat path draws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using SD = System.Drawing;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Profile;
using EVDELIX.Drawing;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using EVDELIX.Common;
using Brush = SharpDX.Direct2D1.Brush;
using Rectangle = EVDELIX.Drawing.Rectangle;
using Point = System.Windows.Point;

namespace EVDELIX.Core.Render
{
    /// <summary>
    /// A VolumeProfileButton has the following general features:
    ///   - Toggle and enum types
    /// </summary>
    internal class VolumeProfileButton : CopyableDrawingObjectBase
    {
        /// <summary>
        /// Kept in Side together with Position and copied with the button; the drawing code here
        /// places the button only by Area.
        /// </summary>
        internal enum ProfileSide
        {
            Left,
            Right,
            Top,
            Bottom
        }
        /// <summary>
        /// Toggle1 and Toggle2 each have an On and an Off scheme chosen by Status, while Enum uses
        /// one scheme whatever the Status is.
        /// </summary>
        internal enum ButtonType
        {
            Toggle1,
            Toggle2,
            Enum
        }

        #region Properties
        internal VolumeProfile Profile { get; private set; }
        internal VolumeProfileRendererSettings Settings { get; private set; }
        internal bool IsVisible { get; set; }
        /// <summary>
        /// Ids of other buttons. The constructor replaces null with an empty array, so the
        /// collection is non-null until Free or onDispose clears it.
        /// </summary>
        internal ICollection<string> AttachedButtons { get; private set; }
        /// <summary>
        /// Both the hit test and the default drawing rectangle; while it is null or invalid the
        /// button can neither be pressed nor drawn through Render without an explicit area.
        /// </summary>
        internal Rectangle Area { get; set; }
        
        public string Id { get; private set; }
        private string text = "";
        private Action<VolumeProfileButton> onClick;
        private Action<VolumeProfileButton> onRefresh;
        private ButtonType type = ButtonType.Toggle1;
        public ButtonType Type
        {
            get { return type; }
            set
            {
                if (value == type)
                    return;
                type = value;
                OnPropertyChanged("Type");
            }
        }
        /// <summary>
        /// Defaults to -1 when no width is given; this class stores and copies it but draws at
        /// Area's size.
        /// </summary>
        private int width = -1;
        public int Width
        {
            get { return width; }
            set
            {
                if (value == width)
                    return;
                width = value;
                OnPropertyChanged("Width");
            }
        }

        public string Text
        {
            get { return text; }
            set
            {
                if (value == text)
                    return;
                text = value;
                OnPropertyChanged("Text");
            }
        }
        /// <summary>
        /// For the toggle types only the value 1 selects the On scheme; 0 or any other value
        /// selects Off.
        /// </summary>
        private int status;
        public int Status
        {
            get { return status; }
            set
            {
                if (value == status)
                    return;
                status = value;
                OnPropertyChanged("Status");
            }
        }
        private ProfileSide side = ProfileSide.Top;
        public ProfileSide Side
        {
            get { return side; }
            set
            {
                if (value == side)
                    return;
                side = value;
                OnPropertyChanged("Side");
            }
        }
        private int position;
        public int Position
        {
            get { return position; }
            set
            {
                if (value == position)
                    return;
                position = value;
                OnPropertyChanged("Position");
            }
        }

        [Resource]
        private System.Windows.Media.Brush colorBack;
        public System.Windows.Media.Brush ColorBack
        {
            get { return colorBack; }
            set
            {
                // A null value is never treated as unchanged, so assigning null always reaches
                // GetFrozenBrush and raises the change notification.
                if ((value != null) && value.Equals(colorBack))
                    return; 

                colorBack = DrawingUtil.GetFrozenBrush(value);
                OnPropertyChanged("ColorBack");
            }
        }
        [Resource]
        private System.Windows.Media.Brush colorText;
        public System.Windows.Media.Brush ColorText
        {
            get { return colorText; }
            set
            {
                if ((value != null) && value.Equals(colorText))
                    return;

                colorText = DrawingUtil.GetFrozenBrush(value);
                OnPropertyChanged("ColorText");
            }
        }
        [Resource]
        private System.Windows.Media.Brush colorBorder;
        public System.Windows.Media.Brush ColorBorder
        {
            get { return colorBorder; }
            set
            {
                if ((value != null) && value.Equals(colorBorder))
                    return; 

                colorBorder = DrawingUtil.GetFrozenBrush(value);
                OnPropertyChanged("ColorBorder");
            }
        }
        
        /// <summary>
        /// Built from ColorBack, ColorText and ColorBorder in onCreateDxResources and read only by
        /// the flat drawing path in RenderButton.
        /// </summary>
        [DxResource]
        internal Brush DxBrushBack { get; private set; }
        [DxResource]
        internal Brush DxBrushText { get; private set; }
        [DxResource]
        internal Brush DxBrushBorder { get; private set; }
        #endregion

        #region Constructor / Destructor
        public VolumeProfileButton(
            VolumeProfile profile, VolumeProfileRendererSettings settings, 
            string id, string text, 
            ProfileSide side, int position, 
            Action<VolumeProfileButton> onClick, Action<VolumeProfileButton> onRefresh,
            ICollection<string> attachedButtons = null, ButtonType buttonType = ButtonType.Toggle1, int width = -1)
        {
            // Both callbacks are required because the constructor ends by calling SendRefresh.
            if (profile == null)
                throw new ArgumentNullException("profile");
            if (settings == null)
                throw new ArgumentNullException("settings");
            if (onClick == null)
                throw new ArgumentNullException("onClick");
            if (onRefresh == null)
                throw new ArgumentNullException("onRefresh");

            Profile = profile;
            Settings = settings;
            
            Id = id;
            Text = text;
            Side = side;
            Position = position;
            Type = buttonType;
            Width = width;
            IsVisible = true;
            // The empty array keeps later code such as onCopyFrom's ToArray from meeting a null
            // collection.
            AttachedButtons = attachedButtons ?? new string[0];

            this.onClick = onClick;
            this.onRefresh = onRefresh;
            
            // Runs the refresh callback once so it can set Status or Text from the profile and
            // settings before the first render.
            SendRefresh();
        }

        /// <summary>
        /// Copies every field through CopyFrom, including the callbacks, which then also runs the
        /// refresh callback.
        /// </summary>
        public VolumeProfileButton(VolumeProfileButton other) { CopyFrom(other); }
        #endregion

        #region Free
        internal override void Free()
        {
            onClick = null;
            onRefresh = null;
            Settings = null;
            Profile = null;
            // Releases the attached-id collection through Disposer before the reference is
            // dropped.
            Disposer.FreeCollection(AttachedButtons);
            Area = null;
            AttachedButtons = null;
            base.Free();
        }
        #endregion

        #region onCopyFrom
        /// <summary>
        /// Profile, Settings and both callbacks are shared with the source by reference.
        /// AttachedButtons gets a new array, and colours go through the setters, so they pass
        /// through GetFrozenBrush again. The result is SendRefresh's, which is true when a refresh
        /// callback was copied.
        /// </summary>
        protected override bool onCopyFrom(object other)
        {
            if (!base.onCopyFrom(other))
                return false;

            var otherButton = other as VolumeProfileButton;

            Profile = (VolumeProfile)otherButton.Profile;
            Settings = (VolumeProfileRendererSettings)otherButton.Settings;
            Text = (string)otherButton.Text;
            Status = otherButton.Status;
            Side = otherButton.Side;
            Position = otherButton.Position;
            Area = (Rectangle)otherButton.Area;
            Type = otherButton.Type;
            Width = otherButton.Width;
            IsVisible = otherButton.IsVisible;
            AttachedButtons = otherButton.AttachedButtons.ToArray();
            ColorBack = otherButton.ColorBack;
            ColorBorder = otherButton.ColorBorder;
            ColorText = otherButton.ColorText;
            onClick = otherButton.onClick;
            onRefresh = otherButton.onRefresh;

            return SendRefresh();
        }
        #endregion
        
        #region onDispose
        protected override void onDispose()
        {
            Profile = null;
            Settings = null;
            AttachedButtons = null;
        }
        #endregion
        
        #region onCreateResources
        protected override void onCreateResources()
        {
            base.onCreateResources();
            // The object cast makes this a plain reference null test, so a colour set earlier, for
            // example by onCopyFrom, is kept.
            if ((object)ColorBack == null)
                ColorBack = Brushes.LightBlue;
            if ((object)ColorBorder == null)
                ColorBorder = Brushes.Gray;
            if ((object)ColorText == null)
                ColorText = Brushes.Black;
        }
        #endregion
        
        #region onCreateDxResources
        /// <summary>
        /// Relies on onCreateResources having filled in all three colours before they are converted
        /// for this render target.
        /// </summary>
        protected override void onCreateDxResources(RenderTarget target)
        {
            base.onCreateDxResources(target);
            DxBrushText = ColorText.ToDxBrush(target);
            DxBrushBack = ColorBack.ToDxBrush(target);
            DxBrushBorder = ColorBorder.ToDxBrush(target);
        }
        #endregion

        #region Button rendering & pressing
        /// <summary>
        /// The area must be non-null; Render guarantees it by falling back to Area and returning
        /// early when both are missing.
        /// </summary>
        private void RenderButton(RendererHelper helper, ButtonColorScheme style, TextFormat font, Rectangle area = null, Brush brushClear = null)
        {
            if (!IsVisible)
                return;

            // The measured width is used only to centre the label horizontally.
            var sizeText = helper.GetTextSize(Text, font);

            if (style == null)
            {
                helper.FillRectangle(Rectangle.ToRectangleF(area), DxBrushBack, brushClear);
                // Centring uses integer division on the truncated text width: with Left 10, Width
                // 60 and a text width of 23.7, x = 10 + (60 - 23) / 2 = 28. The flat text sits one
                // pixel below the top and the bevelled text sits two pixels below.
                helper.DrawText(new Vector2(area.Left + (area.Width - (int)sizeText.Width) / 2, area.Top + 1), Text, font, DxBrushText);
                helper.DrawRectangle(Rectangle.ToRectangleF(area), DxBrushBorder, brushClear, false, 1f, LineDashStyle.Solid);
                return;
            }

            // The bevel draws two lines per edge, each with its own brush from the scheme, the
            // inner line inset by one pixel. The outer right and lower lines sit at Right + 1 and
            // Bottom + 1, so the bevel reaches one pixel past the area.
            helper.FillRectangle(Rectangle.ToRectangleF(area), style.DxBackground, brushClear);
            helper.DrawLine(area.Left, area.Top, area.Right + 1, area.Top, style.DxUpperEdgeOuter);
            helper.DrawLine(area.Left + 1, area.Top + 1, area.Right, area.Top + 1, style.DxUpperEdgeInner);

            helper.DrawLine(area.Left + 1, area.Top, area.Left + 1, area.Bottom, style.DxLeftEdgeOuter);
            helper.DrawLine(area.Left + 2, area.Top + 1, area.Left + 2, area.Bottom - 1, style.DxLeftEdgeInner);

            helper.DrawLine(area.Right + 1, area.Top, area.Right + 1, area.Bottom + 1, style.DxRightEdgeOuter);
            helper.DrawLine(area.Right, area.Top + 1, area.Right, area.Bottom - 1, style.DxRightEdgeInner);

            helper.DrawLine(area.Left, area.Bottom + 1, area.Right + 1, area.Bottom + 1, style.DxLowerEdgeOuter);
            helper.DrawLine(area.Left + 1, area.Bottom, area.Right, area.Bottom, style.DxLowerEdgeInner);

            helper.DrawText(new Vector2(area.Left + (area.Width - (int)sizeText.Width) / 2, area.Top + 2), Text, font, style.DxText);
        }
        /// <summary>
        /// Returns without drawing on a missing helper or font, a missing or invalid area, or a
        /// hidden button. An explicit area takes precedence over Area, and the button's own Area is
        /// left unchanged.
        /// </summary>
        public void Render(RendererHelper helper, VolumeProfileButtonStyles buttonstyles, TextFormat font, Rectangle area = null, Brush brushClear = null)
        {
            if (helper == null)
                return;
            if (font == null)
                return;
            if (area == null)
                area = Area;
            if (area == null)
                return;
            if (!area.IsValid)
                return;
            if (!IsVisible)
                return;

            ButtonColorScheme style;
            switch (Type)
            {
                case ButtonType.Toggle1:
                    // Example: a Toggle1 button with Status 1 takes the Toggle1_On scheme, and
                    // with Status 0 or 2 it takes Toggle1_Off.
                    style = Status == 1 ? (ButtonColorScheme)buttonstyles[VolumeProfileButtonStyles.StatusStyle.Toggle1_On] : (ButtonColorScheme)buttonstyles[VolumeProfileButtonStyles.StatusStyle.Toggle1_Off];
                    break;
                case ButtonType.Toggle2:
                    style = Status == 1 ? (ButtonColorScheme)buttonstyles[VolumeProfileButtonStyles.StatusStyle.Toggle2_On] : (ButtonColorScheme)buttonstyles[VolumeProfileButtonStyles.StatusStyle.Toggle2_Off];
                    break;
                case ButtonType.Enum:
                    style = (ButtonColorScheme)buttonstyles[VolumeProfileButtonStyles.StatusStyle.Enum];
                    break;
                // Only a Type value outside the three named members reaches this case, which sends
                // RenderButton down the flat path.
                default:
                    style = null;
                    break;
            }
            
            RenderButton(helper, style, font, area, brushClear);
        }
        
        /// <summary>
        /// Returns true only when the button had a valid Area, was visible and contained the point,
        /// in which case it has been pressed.
        /// </summary>
        public bool TryPressButton(Point point)
        {
            if (Area != null)
                if (Area.IsValid)
                    if (IsVisible)
                        if (Area.Contains(point))
                        {
                            PressButton();
                            return true;
                        }

            return false;
        }
        
        /// <summary>
        /// Click runs before refresh, so the refresh callback sees any Status or Text change that
        /// the click made.
        /// </summary>
        private void PressButton()
        {
            SendClick();
            SendRefresh();
        }
        
        /// <summary>
        /// Calling this directly runs the click without the hit test and without the follow-up
        /// refresh. It returns false once Free has cleared the callback.
        /// </summary>
        public bool SendClick()
        {
            if (onClick == null)
                return false;
            onClick.Invoke(this);
            return true;
        }
        #endregion
    
        #region SendRefresh
        /// <summary>
        /// Returns false after Free has cleared the callback, so a freed button neither refreshes
        /// nor fails here.
        /// </summary>
        public bool SendRefresh()
        {
            if (onRefresh == null)
                return false;
            onRefresh.Invoke(this);
            return true;
        }
        #endregion
   }
}
