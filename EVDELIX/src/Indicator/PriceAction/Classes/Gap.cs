/*
 * Gap holds one price gap: its direction, chart edges and price range, the bars it spans,
 * lifecycle flags, and links to parent, sibling and last-child gaps. Callers set most values
 * through public setters. CompletelyClosed answers for a whole family of linked gaps rather than
 * one gap, and Free drops the links before the base release.
 */
namespace EVDELIX.Indicator.PriceAction.Classes;

using System;
using EVDELIX.Common;


////////////////////////////////////////////////////////////////////////////////////////////////////
class Gap : BasicObjectBase
{
	public Direction    Type           { get; private set; }

	// properties relative to chart
	public double       LowEdge        { get; set; }
	public double       HighEdge       { get; set; }
	public double       Low            { get; set; }
	public double       High           { get; set; }
	public int          StartBar       { get; private set; }
	public int          EndBar         { get; set; }
	public int          SessionEndBar  { get; set; }

	// properties
	public bool									  Created				 { get; set; }
	public bool						    Done           { get; set; }
	public bool						    Partial        { get; set; }

	public Gap                Parent         { get; set; }
	public Gap                Previous       { get; set; }
	public Gap                Next           { get; set; }
	public Gap                LastChild      { get; set; }

	/// <summary>
	/// Takes the top gap (Parent, or this gap when it has none), then that gap's LastChild (or the
	/// top gap itself when it has no child), and returns that gap's Done. For example, a child
	/// whose parent's LastChild is sibling C reports C.Done.
	/// </summary>
	public bool                     CompletelyClosed         { get { return ((Parent  ?? this).LastChild ?? this).Done; } }

	/// <summary>
	/// Strictly greater, so equal edges count as not positive.
	/// </summary>
	public bool IsPositive => HighEdge > LowEdge;
	public bool IsFinished => Created;
	public bool IsMerged { get; set; }
	public Gap ClosingGap { get; set; }
	public int BaseParentStartedAt { get; set; } = -1;

	public Gap(Direction type, int startBar)
	{
		Type = type;
		StartBar = startBar;
		// -1 marks that no end bar has been set yet.
		EndBar = -1;
		SessionEndBar = -1;
	}

	/// <summary>
	/// Called on each new bar: a gap that outlived the bar it formed in is finished.
	/// </summary>
	public void UpdateHeight() => Created = true;

	////////////////////////////////////////////////////////////////////////////////////////////////
	internal override void Free()
	{
		if (null != LastChild)
		{
			LastChild = null;
		}
		// Clearing the links means the freed gap no longer refers to its family.
		Previous       = null;
		Parent         = null;
		Next           = null;
		base.Free();
	}
}
