/*
 * Keeps one button color scheme for each value of a five-value status enum, for lookup through an
 * indexer. onCreateResources fills the table, and Free releases it and sets it back to null.
 * Before the first onCreateResources call and after Free, the table is null, so the indexer getter
 * returns null and the setter does nothing.
 */
namespace EVDELIX.Core.Render
{
   using EVDELIX.Common;
   using EVDELIX.Common.ComponentModel;
   using EVDELIX.Drawing;
   using EVDELIX.Util;
   using EVDELIX.Util.Extensions;
   using System.Collections.Generic;
   using System.Runtime.CompilerServices;
   using System.Windows.Media;
   using static EVDELIX.Util.DrawingUtil;

   internal partial class VolumeProfileButtonStyles : DrawingObjectBase
   {
      /// <summary>
      /// Keys for the scheme table; onCreateResources adds exactly one scheme for each of these
      /// five values.
      /// </summary>
      internal enum StatusStyle
      {
         Toggle1_On,
         Toggle1_Off,
         Toggle2_On,
         Toggle2_Off,
         Enum
      }
   }

   partial class VolumeProfileButtonStyles
   {
      /// <summary>
      /// Null until onCreateResources runs, and null again after Free.
      /// </summary>
      [Resource]
      Dictionary<StatusStyle, ButtonColorScheme>    styles;

      /// <summary>
      /// The null-conditional access lets callers use the indexer at any point in the lifecycle
      /// without a null check on the table.
      /// </summary>
      public ButtonColorScheme this[StatusStyle index]
      {
         [MethodImpl( MethodImplOptions.NoInlining )]
         get => styles?.GetOrDefault( index );
         [MethodImpl( MethodImplOptions.NoInlining )]
         set => styles?.AddOrUpdate( index, value );
      }
   }

   partial class VolumeProfileButtonStyles
   {
      [MethodImpl( MethodImplOptions.NoInlining )]
      public VolumeProfileButtonStyles() {
      }

      [MethodImpl( MethodImplOptions.NoInlining )]
      internal override void Free()
      {
         Disposer.FreeDictionary( styles, null, null );
         // Clearing the reference after freeing means later indexer calls see null rather than
         // reaching entries that have already been freed.
         styles = null;
         base.Free();
      }

      [MethodImpl( MethodImplOptions.NoInlining )]
      protected override void onCreateResources()
      {
         base.onCreateResources();

         // An existing dictionary is reused and cleared first, because Dictionary.Add throws on a
         // duplicate key, so a second resource build without the Clear would fail.
         if ( styles == null )
         {
            styles  = new Dictionary<StatusStyle, ButtonColorScheme>();
         }
         else
         {
            styles.Clear(); }

         // Opaque scheme: every brush here passes 255 as its first argument, and the first brush
         // is the solid black system brush.
         styles.Add( StatusStyle.Toggle1_On, new ButtonColorScheme(
            Brushes.Black,
            GetFrozenBrushFromArgb( 255, 253, 180,  32 ), GetFrozenBrushFromArgb( 255, 254, 230, 182 ), GetFrozenBrushFromArgb( 255, 254, 203, 101 ), GetFrozenBrushFromArgb( 255, 254, 205, 107 ), GetFrozenBrushFromArgb( 255, 253, 193,  71 ),
            GetFrozenBrushFromArgb( 255, 129,  92,  16 ), GetFrozenBrushFromArgb( 255, 210, 150,  27 ), GetFrozenBrushFromArgb( 255, 104,  74,  13 ), GetFrozenBrushFromArgb( 255, 186, 132,  23 )
         ) );

         // Same last three arguments as Toggle2_On, but the first arguments drop to 100, 120, 50
         // and 30, and the first brush passes 170 with zeros.
         styles.Add( StatusStyle.Toggle1_Off, new ButtonColorScheme(
            GetFrozenBrushFromArgb( 170,   0,   0,   0 ),
            GetFrozenBrushFromArgb( 100, 253, 235, 198 ), GetFrozenBrushFromArgb( 120, 254, 248, 236 ), GetFrozenBrushFromArgb(  50, 254, 241, 216 ), GetFrozenBrushFromArgb(  50, 254, 242, 217 ), GetFrozenBrushFromArgb(  50, 253, 239, 208 ),
            GetFrozenBrushFromArgb(  30, 158, 147, 123 ), GetFrozenBrushFromArgb(  30, 220, 205, 172 ), GetFrozenBrushFromArgb(  30, 139, 129, 109 ), GetFrozenBrushFromArgb(  30, 201, 187, 158 )
         ) );

         styles.Add( StatusStyle.Toggle2_On, new ButtonColorScheme(
            Brushes.Black,
            GetFrozenBrushFromArgb( 255, 253, 235, 198 ), GetFrozenBrushFromArgb( 255, 254, 248, 236 ), GetFrozenBrushFromArgb( 255, 254, 241, 216 ), GetFrozenBrushFromArgb( 255, 254, 242, 217 ), GetFrozenBrushFromArgb( 255, 253, 239, 208 ),
            GetFrozenBrushFromArgb( 255, 158, 147, 123 ), GetFrozenBrushFromArgb( 255, 220, 205, 172 ), GetFrozenBrushFromArgb( 255, 139, 129, 109 ), GetFrozenBrushFromArgb( 255, 201, 187, 158 )
         ) );

         // Brush-for-brush identical to Toggle1_Off, so both toggles look the same in their off
         // state.
         styles.Add( StatusStyle.Toggle2_Off, new ButtonColorScheme(
            GetFrozenBrushFromArgb( 170,   0,   0,   0 ),
            GetFrozenBrushFromArgb( 100, 253, 235, 198 ), GetFrozenBrushFromArgb( 120, 254, 248, 236 ), GetFrozenBrushFromArgb(  50, 254, 241, 216 ), GetFrozenBrushFromArgb(  50, 254, 242, 217 ), GetFrozenBrushFromArgb(  50, 253, 239, 208 ),
            GetFrozenBrushFromArgb(  30, 158, 147, 123 ), GetFrozenBrushFromArgb(  30, 220, 205, 172 ), GetFrozenBrushFromArgb(  30, 139, 129, 109 ), GetFrozenBrushFromArgb(  30, 201, 187, 158 )
         ) );

         // Same values as Toggle2_On.
         styles.Add( StatusStyle.Enum, new ButtonColorScheme(
            Brushes.Black,
            GetFrozenBrushFromArgb( 255, 253, 235, 198 ), GetFrozenBrushFromArgb( 255, 254, 248, 236 ), GetFrozenBrushFromArgb( 255, 254, 241, 216 ), GetFrozenBrushFromArgb( 255, 254, 242, 217 ), GetFrozenBrushFromArgb( 255, 253, 239, 208 ),
            GetFrozenBrushFromArgb( 255, 158, 147, 123 ), GetFrozenBrushFromArgb( 255, 220, 205, 172 ), GetFrozenBrushFromArgb( 255, 139, 129, 109 ), GetFrozenBrushFromArgb( 255, 201, 187, 158 )
         ) );
      }
   }
}
