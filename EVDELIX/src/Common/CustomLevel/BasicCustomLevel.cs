/*
 * Base class for price levels that can have a caption, line settings, an optional zone around the
 * price and a list of alerts. Every setter reports its change through callChangedEvent, which
 * passes the status to onCallChangedEvent only while processChanges is true and otherwise ORs it
 * into changeStatus until EndChanges flushes it. Levels form a chain through Parent, and the
 * nearest CustomLevelBase in that chain supplies the instrument, file name and start and end
 * times. Caption and alert text are expanded by GetPlaceholders, which merges shared values with
 * those added by subclasses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.CustomLevel;
using EVDELIX.Core;
using EVDELIX.Drawing;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;

namespace EVDELIX.Common.CustomLevel
{
	[XmlInclude(typeof(CustomLevelBase))]
	public abstract class BasicCustomLevel:CopyableObjectBase
	{
		/// <summary>
		/// Starts out false, so every change reported before the first EndChanges is stored in
		/// changeStatus instead of being raised.
		/// </summary>
		private bool processChanges;
		/// <summary>
		/// Status values ORed together while processChanges is false, then raised as one combined
		/// event by EndChanges.
		/// </summary>
		private CustomLevelChangeStatus changeStatus;
		private string levelId;
		private Guid guid;
		private double price;
		private int zoneRangeLower;
		private int zoneRangeUpper;
		private CustomLevelCaption caption;
		private List<CustomLevelAlert> alerts = new List<CustomLevelAlert>();
		[Resource]
		private LineSettings line;

		/// <summary>
		/// Link to the owning level, followed upward by GetLevelFileName, GetLevelInstrument,
		/// GetLevelInstrumentPrice and the time getters.
		/// </summary>
		private BasicCustomLevel parent;

		protected BasicCustomLevel() { }
		protected BasicCustomLevel(BasicCustomLevel other) : base(other) { }

		/// <summary>
		/// The getter goes through the overridable onGetPrice, but the setter compares against the
		/// stored field, so a subclass that derives the price can still receive onSetPrice calls
		/// when the displayed value has not changed.
		/// </summary>
		[XmlIgnore]
		public double Price { [ MethodImpl ( MethodImplOptions.NoInlining ) ] get { return onGetPrice(); } [ MethodImpl ( MethodImplOptions.NoInlining ) ] set { if ( price != value ) { onSetPrice(value); OnPropertyChanged ( "Price" ); } } }

		/// <summary>
		/// Raises IdChanged rather than Changed, so handlers can tell an id change apart from other
		/// edits.
		/// </summary>
		[XmlAttribute("LevelId")]
		public string LevelId { [ MethodImpl ( MethodImplOptions.NoInlining ) ] get { return levelId; } [ MethodImpl ( MethodImplOptions.NoInlining ) ] set { if ( levelId != value ) { levelId = value; OnPropertyChanged ( "LevelId" ); callChangedEvent ( CustomLevelChangeStatus.IdChanged ); } } }
		[Browsable(false)]
		[XmlElement("Guid")]
		public Guid Guid { [ MethodImpl ( MethodImplOptions.NoInlining ) ] get { return guid; } [ MethodImpl ( MethodImplOptions.NoInlining ) ] set { if ( guid != value ) { guid = value; callChangedEvent ( CustomLevelChangeStatus.Changed ); } } }
		
		/// <summary>
		/// Null or equal values are ignored; otherwise ChangeChildValue stores a new
		/// CustomLevelCaption built from the value, so the caller's instance is never kept as the
		/// child.
		/// </summary>
		public CustomLevelCaption Caption { [ MethodImpl ( MethodImplOptions.NoInlining ) ] get { return caption; } [ MethodImpl ( MethodImplOptions.NoInlining ) ] set { if ( value != null && !value.Equals ( caption ) ) { this.ChangeChildValue<CustomLevelCaption> ( ref caption, new CustomLevelCaption ( value ), "Caption" ); OnPropertyChanged ( "Caption" ); callChangedEvent ( CustomLevelChangeStatus.Changed ); } } }
		
		public LineSettings Line { [ MethodImpl ( MethodImplOptions.NoInlining ) ] get { return line; } [ MethodImpl ( MethodImplOptions.NoInlining ) ] set { if ( value != null && !value.Equals ( line ) ) { this.ChangeChildValue<LineSettings> ( ref line, new LineSettings ( value ), "Line" ); line.CreateResources(false); OnPropertyChanged ( "Line" ); callChangedEvent ( CustomLevelChangeStatus.Changed ); } } }
		

		
		/// <summary>
		/// Zone widths are counted in instrument ticks, not price units; see ZonePriceHigh and
		/// ZonePriceLow.
		/// </summary>
		[Range(0, int.MaxValue)]
		public int ZoneRangeLower { [ MethodImpl ( MethodImplOptions.NoInlining ) ] get { return zoneRangeLower; } [ MethodImpl ( MethodImplOptions.NoInlining ) ] set { if ( value != zoneRangeLower ) { zoneRangeLower = value; OnPropertyChanged ( "ZoneRangeLower" ); callChangedEvent ( CustomLevelChangeStatus.Changed ); } } }
		[Range(0, int.MaxValue)]
		public int ZoneRangeUpper { [ MethodImpl ( MethodImplOptions.NoInlining ) ] get { return zoneRangeUpper; } [ MethodImpl ( MethodImplOptions.NoInlining ) ] set { if ( value != zoneRangeUpper ) { zoneRangeUpper = value; OnPropertyChanged ( "ZoneRangeUpper" ); callChangedEvent ( CustomLevelChangeStatus.Changed ); } } }

		/// <summary>
		/// A different list is not stored as given: SetAlerts rebuilds each alert into a new
		/// CustomLevelAlert and registers it as a child of this level.
		/// </summary>
		[XmlArray(ElementName = "Alerts")]
		[XmlArrayItem("Alert")]
		public List<CustomLevelAlert> Alerts { [ MethodImpl ( MethodImplOptions.NoInlining ) ] get { return alerts; } [ MethodImpl ( MethodImplOptions.NoInlining ) ] set { if ( value != null && !alerts.Equals ( value ) ) { SetAlerts<CustomLevelAlert> ( value ); OnPropertyChanged ( "Alerts" ); callChangedEvent ( CustomLevelChangeStatus.Changed ); } } }
		
		internal abstract LevelType Type{get;}
		
		internal abstract double BasePrice{ get; }
		
		internal BasicCustomLevel Parent { [ MethodImpl ( MethodImplOptions.NoInlining ) ] get { return parent; } [ MethodImpl ( MethodImplOptions.NoInlining ) ] set { parent = value; } }
		
		/// <summary>
		/// The finalizer detaches and drops the alerts and line and disposes the line.
		/// </summary>
		[MethodImpl ( MethodImplOptions.NoInlining )]
		~BasicCustomLevel()
		{
			ClearAlerts();
			if(line != null)
			{
				UnregisterChildObject(line);
				line.Dispose();
				line = null;
			}
			alerts = null;
			caption = null;
		}
		internal virtual bool UseAdvancedFeatures { [ MethodImpl ( MethodImplOptions.NoInlining ) ] get { return true; } }
		
		internal bool CanProcessChanges { [ MethodImpl ( MethodImplOptions.NoInlining ) ] get { return processChanges; } }
		
		/// <summary>
		/// A level is a zone only when advanced features are on and at least one side has a
		/// positive width. For example, lower 0 and upper 3 is still a zone.
		/// </summary>
		internal bool IsZone { [ MethodImpl ( MethodImplOptions.NoInlining ) ] get { return UseAdvancedFeatures && (zoneRangeUpper > 0 || zoneRangeLower > 0); } }
		
		/// <summary>
		/// If the level is not a zone, or no instrument is found in the parent chain, this returns
		/// the plain Price. Otherwise it adds ZoneRangeUpper ticks, so upper 5 gives Price plus
		/// five of the instrument's ticks; ZonePriceLow subtracts ZoneRangeLower ticks in the same
		/// way.
		/// </summary>
		internal double ZonePriceHigh { [ MethodImpl ( MethodImplOptions.NoInlining ) ] get { if ( !IsZone ) return Price; var instrument = GetLevelInstrumentPrice(); if ( instrument == null ) return Price; return instrument.AddTicks ( Price, ZoneRangeUpper ).Price; } }
		
		internal double ZonePriceLow { [ MethodImpl ( MethodImplOptions.NoInlining ) ] get { if ( !IsZone ) return Price; var instrument = GetLevelInstrumentPrice(); if ( instrument == null ) return Price; return instrument.AddTicks ( Price, -ZoneRangeLower ).Price; } }
		
		internal double TotalPriceLow { [ MethodImpl ( MethodImplOptions.NoInlining ) ] get { return onGetTotalPriceLow(); } }
		
		internal double TotalPriceHigh { [ MethodImpl ( MethodImplOptions.NoInlining ) ] get { return onGetTotalPriceHigh(); } }
		
		/// <summary>
		/// True when at least one alert is enabled; subclasses can widen HasAlertEnabled to include
		/// alerts held elsewhere.
		/// </summary>
		internal bool HasOwnAlertEnabled { [ MethodImpl ( MethodImplOptions.NoInlining ) ] get { if ( Alerts.Count > 0 ) return Alerts.Any(alert => alert.IsEnabled); return false; } }
		
		internal virtual bool HasAlertEnabled { [ MethodImpl ( MethodImplOptions.NoInlining ) ] get { return HasOwnAlertEnabled; } }
		
		[MethodImpl ( MethodImplOptions.NoInlining )]
		protected override void onSetDefaultValues()
		{
			base.onSetDefaultValues();
			Line = new LineSettings();
		}
		
		/// <summary>
		/// Copies through the public setters, so every copied value that differs raises its own
		/// change status, unless changes are suspended. processChanges and changeStatus are taken
		/// first, so the copy's suspend state decides whether those statuses are raised or queued.
		/// </summary>
		[MethodImpl ( MethodImplOptions.NoInlining )]
		protected override bool onCopyFrom(object other)
		{
			if ( !base.onCopyFrom ( other ) ) return false;
			var copyFrom = other as BasicCustomLevel;
			processChanges = copyFrom.processChanges;
			changeStatus = copyFrom.changeStatus;
			Parent = copyFrom.Parent;
			Price = copyFrom.Price;
			LevelId = copyFrom.LevelId;
			Guid = copyFrom.Guid;
			Caption = copyFrom.Caption;
			Line = copyFrom.Line;
			ZoneRangeLower = copyFrom.ZoneRangeLower;
			ZoneRangeUpper = copyFrom.ZoneRangeUpper;
			return true;
		}
		
		/// <summary>
		/// Matches by prefix, so a child registered under "Caption", "Line" or "Alerts" that
		/// reports a longer nested name still marks this level as Changed.
		/// </summary>
		[MethodImpl ( MethodImplOptions.NoInlining )]
		protected override void onPropertyChangedHandler(string propertyName)
		{
			base.onPropertyChangedHandler(propertyName);
			if(IsProperty ( propertyName, "Caption", TextComparator.StartsWith ) || IsProperty ( propertyName, "Line", TextComparator.StartsWith ) || IsProperty ( propertyName, "Alerts", TextComparator.StartsWith ))
				callChangedEvent ( CustomLevelChangeStatus.Changed );
		}
		
		[MethodImpl ( MethodImplOptions.NoInlining )]
		internal virtual List<Placeholder> onGetPlaceholders(IEngine engine, double price)
		{
			return new List<Placeholder>();
		}
		
		[MethodImpl ( MethodImplOptions.NoInlining )]
		internal virtual void onCallChangedEvent(CustomLevelChangeStatus status)
		{
		}
		
		[MethodImpl ( MethodImplOptions.NoInlining )]
		protected virtual double onGetTotalPriceLow()
		{
			return ZonePriceLow;
		}
		
		[MethodImpl ( MethodImplOptions.NoInlining )]
		protected virtual double onGetTotalPriceHigh()
		{
			return ZonePriceHigh;
		}
		
		[MethodImpl ( MethodImplOptions.NoInlining )]
		protected virtual double onGetPrice()
		{
			return price;
		}
		
		[MethodImpl ( MethodImplOptions.NoInlining )]
		protected virtual void onSetPrice(double newPrice)
		{
			ChangePrice ( newPrice );
		}
		
		[MethodImpl ( MethodImplOptions.NoInlining )]
		protected virtual void onPriceChanged(double oldPrice, double newPrice)
		{
			callChangedEvent ( CustomLevelChangeStatus.PriceChanged );
		}
		
		[MethodImpl ( MethodImplOptions.NoInlining )]
		protected virtual void onUpdate()
		{
		}
		
		/// <summary>
		/// Flushes any pending status first, so changes made before the batch are raised on their
		/// own, and only then suspends raising.
		/// </summary>
		[MethodImpl ( MethodImplOptions.NoInlining )]
		internal void BeginChanges()
		{
			EndChanges();
			processChanges = false;
		}
		
		/// <summary>
		/// Re-enables raising and sends the accumulated flags once. callChangedEvent clears
		/// changeStatus because processChanges is already true.
		/// </summary>
		[MethodImpl ( MethodImplOptions.NoInlining )]
		internal void EndChanges()
		{
			processChanges = true;
			if ( changeStatus != CustomLevelChangeStatus.Nothing )
				callChangedEvent(changeStatus);
		}
		
		/// <summary>
		/// Registration and Parent are set only when the alert does not already belong to this
		/// level, but the alert is added to the list either way.
		/// </summary>
		[MethodImpl ( MethodImplOptions.NoInlining )]
		internal void AddAlert(CustomLevelAlert alert)
		{
			if(alert != null)
			{
				if(alert.Parent != this)
				{
					RegisterChildObject ( alert, "Alerts" );
					alert.Parent = this;
				}
				Alerts.Add ( alert );
				callChangedEvent ( CustomLevelChangeStatus.Changed );
			}
		}
		
		/// <summary>
		/// Alerts owned by another level, or by none, are ignored.
		/// </summary>
		[MethodImpl ( MethodImplOptions.NoInlining )]
		internal void RemoveAlert(CustomLevelAlert alert)
		{
			if(alert != null && alert.Parent == this)
			{
				UnregisterChildObject(alert);
				alert.Parent = null;
				Alerts.Remove ( alert );
				callChangedEvent ( CustomLevelChangeStatus.Changed );
			}
		}
		
		/// <summary>
		/// When no positive price is stored yet, the new price also serves as the old one. For
		/// example, the first set from 0 to 1.25 passes (1.25, 1.25) to onPriceChanged.
		/// </summary>
		[MethodImpl ( MethodImplOptions.NoInlining )]
		private void ChangePrice(double newPrice)
		{
			var oldPrice = price > 0 ? price : newPrice;
			price = newPrice;
			onPriceChanged ( oldPrice, newPrice );
		}
		
		/// <summary>
		/// Each alert is detached and unregistered before the list is emptied, so no alert keeps
		/// pointing back at this level.
		/// </summary>
		[MethodImpl ( MethodImplOptions.NoInlining )]
		protected void ClearAlerts()
		{
			if(alerts == null)
				alerts = new List<CustomLevelAlert>();
			alerts.ForEach(delegate(CustomLevelAlert alert)
			               {
			               	alert.Parent = null;
			               	UnregisterChildObject ( alert );
			               });
			alerts.Clear();
		}
		
		/// <summary>
		/// Each source alert is passed to Activator.CreateInstance, so T needs a public constructor
		/// that accepts a CustomLevelAlert. The new instances go through AddAlert, which raises
		/// Changed once for each alert added.
		/// </summary>
		[MethodImpl ( MethodImplOptions.NoInlining )]
		protected void SetAlerts<T>(ICollection<CustomLevelAlert> newAlerts) where T:CustomLevelAlert
		{
			if(alerts == null)
				alerts = new List<CustomLevelAlert>();
			ClearAlerts();
			if ( alerts != null )
				foreach ( var newAlert in newAlerts )
				{
					var alert = ( T ) Activator.CreateInstance(typeof(T), newAlert);
					AddAlert ( alert );
				}	
		}
		
		/// <summary>
		/// Returns the alerts whose Check succeeds for the given price. A null engine or an empty
		/// list yields an empty array, and filtering runs over a copy of the list.
		/// </summary>
		[MethodImpl ( MethodImplOptions.NoInlining )]
		internal virtual CustomLevelAlert[] CheckAlerts(IEngine engine, double price)
		{
			if(engine == null)
				return new CustomLevelAlert[0];
			if(Alerts == null)
				return new CustomLevelAlert[0];
			if(Alerts.Count == 0)
				return new CustomLevelAlert[0];
			return Alerts.ToList().Where(alert => alert.Check(engine, price)).ToArray();
		}
		
		/// <summary>
		/// Registers the caption, the line and every alert as children, sets each alert's Parent,
		/// builds the line resources, and then lets subclasses finish through onUpdate.
		/// </summary>
		[MethodImpl ( MethodImplOptions.NoInlining )]
		internal void Update()
		{
			RegisterChildObject ( caption, "Caption" );
			RegisterChildObject ( line, "Line" );
			if ( Alerts != null && Alerts.Count > 0 )
				Alerts.ForEach ( delegate(CustomLevelAlert obj) { RegisterChildObject ( obj, "Alerts" ); obj.Parent = this; } );
			Line.CreateResources(false);
			onUpdate();
		}
		
		/// <summary>
		/// The walk starts with this level itself, so a CustomLevelBase returns its own FileName;
		/// an empty string means no such level was found in the chain.
		/// </summary>
		[MethodImpl ( MethodImplOptions.NoInlining )]
		internal string GetLevelFileName()
		{
			for(var obj = this;obj != null; obj = obj.Parent)
				if(obj is CustomLevelBase)
					return ((CustomLevelBase)obj).FileName;
			return "";
		}
		
		/// <summary>
		/// Same lookup order as GetLevelFileName, but null is returned when no CustomLevelBase is
		/// found.
		/// </summary>
		[MethodImpl ( MethodImplOptions.NoInlining )]
		internal string GetLevelInstrument()
		{
			if(this is CustomLevelBase)
				return ((CustomLevelBase)this).Instrument;
			if ( Parent == null ) return null;
			for ( var obj = Parent; obj != null; obj = obj.Parent )
				if ( obj is CustomLevelBase )
					return ( ( CustomLevelBase ) obj ).Instrument;
			return null;
		}
		
		[MethodImpl ( MethodImplOptions.NoInlining )]
		internal InstrumentPrice GetLevelInstrumentPrice()
		{
			if(this is CustomLevelBase)
				return ((CustomLevelBase)this).InstrumentPrice;
			if ( Parent == null ) return null;
			for ( var obj = Parent; obj != null; obj = obj.Parent )
				if ( obj is CustomLevelBase )
					return ( ( CustomLevelBase ) obj ).InstrumentPrice;
			return null;
		}
		
		/// <summary>
		/// DateTime.MinValue is returned when no owning CustomLevelBase exists; GetEndTime follows
		/// the same rule.
		/// </summary>
		[MethodImpl ( MethodImplOptions.NoInlining )]
		internal DateTime GetStartTime()
		{
			if(this is CustomLevelBase)
				return ((CustomLevelBase)this).StartTime;
			if ( Parent == null ) return DateTime.MinValue;
			for ( var obj = Parent; obj != null; obj = obj.Parent )
				if ( obj is CustomLevelBase )
					return ( ( CustomLevelBase ) obj ).StartTime;
			return DateTime.MinValue;
		}
		
		[MethodImpl ( MethodImplOptions.NoInlining )]
		internal  DateTime GetEndTime()
		{
			if(this is CustomLevelBase)
				return ((CustomLevelBase)this).EndTime;
			if(Parent == null) return DateTime.MinValue;
			for(var obj = Parent;obj != null;obj = obj.Parent)
				if(obj is CustomLevelBase)
					return ((CustomLevelBase)obj).EndTime;
			return DateTime.MinValue;
		}
		
		
		/// <summary>
		/// The level price defaults to Price when no price is passed, and that same value feeds
		/// Distance, LevelPrice and the subclass placeholders. Current-price values always come
		/// from the engine.
		/// </summary>
		[MethodImpl ( MethodImplOptions.NoInlining )]
		internal Placeholder[] GetPlaceholders(IEngine engine, double? price = null)
		{
			if ( engine == null )
				return new Placeholder[0];
			var p = !price.HasValue ? Price : price.Value;
			var start = GetStartTime();
			var end = GetEndTime();
			// An unset time is shown as a fixed text instead of a date. The start is tested
			// against MinValue and the end against MaxValue.
			var placeholders = new List<Placeholder>{
				Placeholders.Instrument.Create(GetLevelInstrument()),
				// engine
				Placeholders.Workspace.Create(engine.Workspace),
				// current price
				Placeholders.Price.Create(engine.InstrumentPrice.FormatPrice(engine.CurrentPrice, true)),
				Placeholders.PriceNumber.Create(engine.InstrumentPrice.FormatPriceNumber(engine.CurrentPrice, true)),
				Placeholders.Distance.Create(engine.InstrumentPrice.Distance(engine.CurrentPrice, p)),
				// level price
				Placeholders.LevelPrice.Create(engine.InstrumentPrice.FormatPrice(p, true)),
				Placeholders.LevelPriceNumber.Create(engine.InstrumentPrice.FormatPriceNumber(p, true)),
				// Level
				Placeholders.LevelId.Create(LevelId),
				Placeholders.LevelFile.Create(GetLevelFileName()),
				Placeholders.LevelStart.Create(start == DateTime.MinValue ? "не задано" : string.Format("{0} {1}", start.ToShortDateString(), start.ToShortTimeString())),
				Placeholders.LevelEnd.Create(end == DateTime.MaxValue ? "не задано" : string.Format("{0} {1}", end.ToShortDateString(), end.ToShortTimeString()))
			};
			// Subclass placeholders are appended after the shared ones.
			placeholders.AddValues ( onGetPlaceholders ( engine, p ) );
			return placeholders.ToArray();
		}
		
		/// <summary>
		/// Without an engine, the raw caption text is returned unexpanded.
		/// </summary>
		[MethodImpl ( MethodImplOptions.NoInlining )]
		internal string GetLevelCaption(IEngine engine)
		{
			if(engine == null)
				return Caption.Text;
			return Placeholder.Replace ( Caption.Text, GetPlaceholders ( engine ) );
		}
		
		[MethodImpl ( MethodImplOptions.NoInlining )]
		internal string ParsePlaceholders(IEngine engine, string text, double? price = null)
		{
			if ( engine == null )
				return text;
			return Placeholder.Replace(text, GetPlaceholders(engine, price));
		}
		
		/// <summary>
		/// Clears changeStatus after raising, so flags gathered during a suspended batch are
		/// dropped once any event is sent.
		/// </summary>
		[MethodImpl ( MethodImplOptions.NoInlining )]
		internal void callChangedEvent(CustomLevelChangeStatus status)
		{
			if(processChanges)
			{
				onCallChangedEvent ( status );
				changeStatus = CustomLevelChangeStatus.Nothing;
			}
			else
				changeStatus |= status;
		}
	}
}
