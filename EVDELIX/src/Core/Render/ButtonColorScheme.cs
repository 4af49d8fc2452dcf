/*
 * Holds the ten WPF brushes used to paint a button (text, background, and an outer and an inner
 * brush for each of the four edges) and turns them into matching Direct2D brushes for a render
 * target. Each setter ignores null or identical values, stores what DrawingUtil.GetFrozenBrush
 * returns, and then raises a change notification by property name. The Direct2D copies are built
 * only in onCreateDxResources, from whatever the WPF brushes hold at that moment. Brushes should
 * therefore be assigned before that call, and a later change to a WPF brush does not reach its Dx
 * counterpart until the resources are created again.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Drawing;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;

namespace EVDELIX.Core.Render
{
    /// <summary>
    /// 按钮颜色方案
    /// </summary>
    internal class ButtonColorScheme : DrawingObjectBase
    {
        #region Brushes

        /// <summary>
        /// The text brush.
        /// </summary>
        [Resource]
        private Brush text;

        /// <summary>
        /// The background brush.
        /// </summary>
        [Resource]
        private Brush background;

        /// <summary>
        /// The upper edge outer brush.
        /// </summary>
        [Resource]
        private Brush upperEdgeOuter;

        /// <summary>
        /// The upper edge inner brush.
        /// </summary>
        [Resource]
        private Brush upperEdgeInner;

        /// <summary>
        /// The left edge outer brush.
        /// </summary>
        [Resource]
        private Brush leftEdgeOuter;

        /// <summary>
        /// The left edge inner brush.
        /// </summary>
        [Resource]
        private Brush leftEdgeInner;

        /// <summary>
        /// The right edge inner brush.
        /// </summary>
        [Resource]
        private Brush rightEdgeInner;

        /// <summary>
        /// The right edge outer brush.
        /// </summary>
        [Resource]
        private Brush rightEdgeOuter;

        /// <summary>
        /// The lower edge inner brush.
        /// </summary>
        [Resource]
        private Brush lowerEdgeInner;

        /// <summary>
        /// The lower edge outer brush.
        /// </summary>
        [Resource]
        private Brush lowerEdgeOuter;

        #endregion

        #region Properties

        /// <summary>
        /// 文本画刷。
        /// </summary>
        public Brush Text
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Returns the stored brush, which stays null until a non-null value has been
                // assigned.
                return text;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Brush derives from DependencyObject, whose Equals is reference equality, so a
                // different instance with the same color still counts as a change. The comparison
                // is against the stored result of GetFrozenBrush, not against the brush last
                // passed in.
                if (value == null || value.Equals(text))
                {
                    // A null value is ignored rather than clearing the field, so once set, the
                    // text brush cannot be reset to null through this property.
                    return;
                }

                // The field receives the helper's result, which may be a different instance from
                // value; the getter and onCreateDxResources both read this stored brush.
                text = DrawingUtil.GetFrozenBrush(value);
                // Raised only after the field is updated, so a handler that reads Text sees the
                // new brush.
                OnPropertyChanged(nameof(Text));
            }
        }

        /// <summary>
        /// 背景画刷。
        /// </summary>
        public Brush Background
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return background;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Same rule as Text: null or the same instance leaves the background unchanged and
                // raises no notification.
                if (value == null || value.Equals(background))
                {
                    return;
                }

                // The background is stored only in WPF form here; DxBackground is not touched
                // until onCreateDxResources runs again.
                background = DrawingUtil.GetFrozenBrush(value);
                OnPropertyChanged(nameof(Background));
            }
        }

        /// <summary>
        /// 外边框上部画刷。
        /// </summary>
        public Brush UpperEdgeOuter
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return upperEdgeOuter;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value == null || value.Equals(upperEdgeOuter))
                {
                    return;
                }

                // Each edge setter follows the Text pattern, and the name given to
                // OnPropertyChanged has to match its own property for listeners that filter by
                // name.
                upperEdgeOuter = DrawingUtil.GetFrozenBrush(value);
                OnPropertyChanged(nameof(UpperEdgeOuter));
            }
        }

        /// <summary>
        /// 内边框上部画刷。
        /// </summary>
        public Brush UpperEdgeInner
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return upperEdgeInner;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value == null || value.Equals(upperEdgeInner))
                {
                    return;
                }

                upperEdgeInner = DrawingUtil.GetFrozenBrush(value);
                OnPropertyChanged(nameof(UpperEdgeInner));
            }
        }

        /// <summary>
        /// 外边框左部画刷。
        /// </summary>
        public Brush LeftEdgeOuter
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return leftEdgeOuter;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value == null || value.Equals(leftEdgeOuter))
                {
                    return;
                }

                // The left outer edge brush is converted to DxLeftEdgeOuter only during resource
                // creation, not here.
                leftEdgeOuter = DrawingUtil.GetFrozenBrush(value);
                OnPropertyChanged(nameof(LeftEdgeOuter));
            }
        }

        /// <summary>
        /// 内边框左部画刷。
        /// </summary>
        public Brush LeftEdgeInner
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return leftEdgeInner;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value == null || value.Equals(leftEdgeInner))
                {
                    return;
                }

                leftEdgeInner = DrawingUtil.GetFrozenBrush(value);
                OnPropertyChanged(nameof(LeftEdgeInner));
            }
        }

        /// <summary>
        /// 外边框右部画刷。
        /// </summary>
        public Brush RightEdgeOuter
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return rightEdgeOuter;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value == null || value.Equals(rightEdgeOuter))
                {
                    return;
                }

                // Right outer edge brush; note that the multi-argument constructor takes it after
                // RightEdgeInner.
                rightEdgeOuter = DrawingUtil.GetFrozenBrush(value);
                OnPropertyChanged(nameof(RightEdgeOuter));
            }
        }

        /// <summary>
        /// 内边框右部画刷。
        /// </summary>
        public Brush RightEdgeInner
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return rightEdgeInner;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value == null || value.Equals(rightEdgeInner))
                {
                    return;
                }

                rightEdgeInner = DrawingUtil.GetFrozenBrush(value);
                OnPropertyChanged(nameof(RightEdgeInner));
            }
        }

        /// <summary>
        /// 外边框下部画刷。
        /// </summary>
        public Brush LowerEdgeOuter
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return lowerEdgeOuter;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value == null || value.Equals(lowerEdgeOuter))
                {
                    return;
                }

                // Lower outer edge brush; the multi-argument constructor takes it last, after
                // LowerEdgeInner.
                lowerEdgeOuter = DrawingUtil.GetFrozenBrush(value);
                OnPropertyChanged(nameof(LowerEdgeOuter));
            }
        }

        /// <summary>
        /// 内边框下部画刷。
        /// </summary>
        public Brush LowerEdgeInner
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return lowerEdgeInner;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value == null || value.Equals(lowerEdgeInner))
                {
                    return;
                }

                lowerEdgeInner = DrawingUtil.GetFrozenBrush(value);
                OnPropertyChanged(nameof(LowerEdgeInner));
            }
        }

        #endregion

        #region DX Resources

        /// <summary>
        /// 文本画刷。
        /// </summary>
        [DxResource]
        internal SharpDX.Direct2D1.Brush DxText { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// 背景画刷。
        /// </summary>
        [DxResource]
        internal SharpDX.Direct2D1.Brush DxBackground { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// 外边框上部画刷。
        /// </summary>
        [DxResource]
        internal SharpDX.Direct2D1.Brush DxUpperEdgeOuter { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// 内边框上部画刷。
        /// </summary>
        [DxResource]
        internal SharpDX.Direct2D1.Brush DxUpperEdgeInner { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// 外边框左部画刷。
        /// </summary>
        [DxResource]
        internal SharpDX.Direct2D1.Brush DxLeftEdgeOuter { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// 内边框左部画刷。
        /// </summary>
        [DxResource]
        internal SharpDX.Direct2D1.Brush DxLeftEdgeInner { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// 外边框右部画刷。
        /// </summary>
        [DxResource]
        internal SharpDX.Direct2D1.Brush DxRightEdgeOuter { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// 内边框右部画刷。
        /// </summary>
        [DxResource]
        internal SharpDX.Direct2D1.Brush DxRightEdgeInner { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// 外边框下部画刷。
        /// </summary>
        [DxResource]
        internal SharpDX.Direct2D1.Brush DxLowerEdgeOuter { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// 内边框下部画刷。
        /// </summary>
        [DxResource]
        internal SharpDX.Direct2D1.Brush DxLowerEdgeInner { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// 初始化 <see cref="ButtonColorScheme"/> 类无需参数的新实例。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ButtonColorScheme()
        {
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Builds the Direct2D brushes for target. Direct2D brushes belong to the render target
        /// that created them, so this has to run again for a new target, and every Dx property is
        /// replaced each time it runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onCreateDxResources(SharpDX.Direct2D1.RenderTarget target)
        {
            // The base step runs first, before any Dx brush of this scheme is assigned.
            base.onCreateDxResources(target);

            // Reads through the public getters, so each Dx brush reflects the WPF brush stored at
            // this moment; a brush assigned afterward is not converted until this method runs
            // again.
            DxText = Text.ToDxBrush(target);
            DxBackground = Background.ToDxBrush(target);
            DxUpperEdgeOuter = UpperEdgeOuter.ToDxBrush(target);
            DxUpperEdgeInner = UpperEdgeInner.ToDxBrush(target);
            DxLeftEdgeOuter = LeftEdgeOuter.ToDxBrush(target);
            DxLeftEdgeInner = LeftEdgeInner.ToDxBrush(target);
            DxRightEdgeOuter = RightEdgeOuter.ToDxBrush(target);
            DxRightEdgeInner = RightEdgeInner.ToDxBrush(target);
            DxLowerEdgeOuter = LowerEdgeOuter.ToDxBrush(target);
            // The Dx properties have private setters, and in this class this method is the only
            // place that assigns them.
            DxLowerEdgeInner = LowerEdgeInner.ToDxBrush(target);
        }

        #endregion
    
        /// <summary>
        /// Assigns through the property setters, so each argument passes through GetFrozenBrush, a
        /// null argument leaves its brush unset, and a notification fires for each brush that
        /// changes. For the right and lower edges the inner brush comes before the outer one, the
        /// reverse of the upper and left edges, so callers must pass them in that order.
        /// </summary>
        public ButtonColorScheme(Brush text, Brush background, Brush upperEdgeOuter, Brush upperEdgeInner, Brush leftEdgeOuter, Brush leftEdgeInner,
            Brush rightEdgeInner, Brush rightEdgeOuter, Brush lowerEdgeInner, Brush lowerEdgeOuter)
        {
            // Assignment order sets the order of change notifications: Text first, then
            // Background, then the edges as listed.
            Text = text; Background = background; UpperEdgeOuter = upperEdgeOuter; UpperEdgeInner = upperEdgeInner; LeftEdgeOuter = leftEdgeOuter;
            // RightEdgeInner and LowerEdgeInner are set before their outer counterparts, matching
            // the parameter list.
            LeftEdgeInner = leftEdgeInner; RightEdgeInner = rightEdgeInner; RightEdgeOuter = rightEdgeOuter; LowerEdgeInner = lowerEdgeInner; LowerEdgeOuter = lowerEdgeOuter;
        }
}
}
