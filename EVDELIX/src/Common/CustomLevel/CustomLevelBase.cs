/*
 * Represents a level with a price, an instrument, a source file and a start/end time window,
 * serialized to XML as "Level" with two derived types included. Setting the instrument looks up an
 * InstrumentPrice by name. Changes to the file, instrument or times raise change notifications,
 * and onCallChangedEvent registers the file with CustomLevelManager before calling Changed
 * subscribers. Times round-trip through XML as "yyyyMMdd HH:mm:ss" strings, where MinValue marks
 * an unset start, MaxValue an open end, and both serialize as empty strings.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using NinjaTrader.Data;
using NinjaTrader.Cbi;
using EVDELIX.Common.CustomLevel;

namespace EVDELIX.Common.CustomLevel {
    internal delegate void CustomLevelChangedEventHandler(CustomLevelBase sender, CustomLevelChangeStatus status);

	[XmlType("Level")]
	[XmlInclude(typeof(ChartLevel))]
	[XmlInclude(typeof(SyroVexLevel))]
	public abstract class CustomLevelBase : BasicCustomLevel {
		private string instrument;
		private string fileName;
		private DateTime startTime;
		private DateTime endTime;

		internal event CustomLevelChangedEventHandler Changed;

		~CustomLevelBase() {
			InstrumentPrice = null;
		}

		protected override bool onCopyFrom(object other) {
			if (!base.onCopyFrom(other))
				return false;

			var otherLevel = other as CustomLevelBase;
			// The instrument price is rebuilt only when the name differs. The other fields are
			// assigned directly, so the setters' clamping and change events are bypassed.
			if (instrument != otherLevel.instrument) {
				instrument = otherLevel.instrument;
				UpdateInstrumentPrice();
			}
			fileName    = otherLevel.fileName;
			startTime   = otherLevel.startTime;
			endTime = otherLevel.endTime;
			SetAlerts<CustomLevelAlert>(otherLevel.Alerts);

			return true;
		}

		protected virtual bool onFilter(string instrument = "", string levelId = "", string workspace = "") {
			return true;
		}

		internal bool Filter(string instrument = "", string levelId = "", string workspace = "") {
			// A level passes only with a positive price, an instrument equal to the argument (a
			// null instrument matches only "") and, when levelId is given, an equal LevelId;
			// onFilter then decides. For example, Filter() on a level with a null instrument and
			// Price 10 reaches onFilter.
			if (Price <= 0 || !string.Equals(Instrument ?? "", instrument) || !string.IsNullOrEmpty(levelId) && !LevelId.Equals(levelId))
				return false;

			return onFilter(instrument, levelId, workspace);
		}

		internal override double BasePrice { get { return Price; } }

		internal InstrumentPrice InstrumentPrice { get; set; }

		internal override void onCallChangedEvent(CustomLevelChangeStatus status) {
			if (status == CustomLevelChangeStatus.Nothing)
				return;

			// The Nothing status returns before registering or notifying. Copying Changed into a
			// local keeps the null check and the call on the same handler list.
			CustomLevelManager.Instance.RegisterChangedFile(fileName);

			var changed = Changed;
			if (changed != null)
				changed(this, status);
		}

		[XmlIgnore]
		public string FileName {
			get { return fileName; }
			set {
				if (!string.IsNullOrEmpty(value) && fileName != value) {
					// The old file is registered as changed before switching, so it is not left
					// out of the set of changed files.
					if (!string.IsNullOrEmpty(fileName))
						CustomLevelManager.Instance.RegisterChangedFile(fileName);

					fileName = value;
					callChangedEvent(CustomLevelChangeStatus.NeedsReload);
				}
			}
		}

		[XmlAttribute("Price")]
		public double PriceXml { get { return Price; } set { Price = value; } }

		[XmlAttribute("Instrument")]
		public string Instrument {
			get { return instrument; }
			set {
				// Empty names are ignored, so the instrument cannot be cleared through this
				// setter.
				if (string.IsNullOrEmpty(value) || value == instrument)
					return;

				instrument = value;
				UpdateInstrumentPrice();

				callChangedEvent(CustomLevelChangeStatus.NeedsReload);
			}
		}

		private void UpdateInstrumentPrice() {
			InstrumentPrice = null;

			// When the name is not found, InstrumentPrice stays null, but TickSize is still
			// announced.
			var instr = string.IsNullOrEmpty(instrument) ? null : NinjaTrader.Cbi.Instrument.GetInstrument(instrument, false);
			if (instr != null)
				InstrumentPrice = new InstrumentPrice(instr, 1);
			OnPropertyChanged("TickSize");
		}

		[XmlIgnore]
		public DateTime StartTime {
			get { return startTime; }
			set { 
				if (value != startTime) {
					startTime = value;

					// MaxValue marks an open end and MinValue an end not yet set, so the clamp
					// only applies against a real end time.
					if (endTime != DateTime.MaxValue && endTime != DateTime.MinValue && startTime > endTime)
						startTime = endTime;

					OnPropertyChanged("StartTime");
					callChangedEvent(CustomLevelChangeStatus.Changed);
				}
			}
		}

		[XmlElement("StartTime")]
		public string StartTimeXml {
			get { return startTime == DateTime.MinValue ? "" : startTime.ToString("yyyyMMdd HH:mm:ss"); }
			set {
				// Resetting to MinValue first means empty or unparsable text leaves the start
				// unset. The field is written directly, without clamping or change events.
				startTime = DateTime.MinValue;

				DateTime ts;
				if (!string.IsNullOrEmpty(value) && DateTime.TryParseExact(value, "yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out ts))
					startTime = ts;
			}
		}

		[XmlIgnore]
		public DateTime EndTime {
			get { return endTime; }
			set { 
				if (value != endTime) {
					endTime = value; 

					// The end is raised to the start when a start is set. For example, with a
					// start of 10:00, setting the end to 09:00 stores 10:00.
					if (startTime != DateTime.MinValue && endTime < startTime)
						endTime = startTime;

					OnPropertyChanged("EndTime");
					callChangedEvent(CustomLevelChangeStatus.Changed);
				}
			}
		}

		[XmlElement("EndTime")]
		public string EndTimeXml {
			get { return endTime == DateTime.MaxValue ? "" : endTime.ToString("yyyyMMdd HH:mm:ss"); }
			set {
				// Resetting to MaxValue first means empty or unparsable text leaves the end open.
				endTime = DateTime.MaxValue;

				DateTime ts;
				if (!string.IsNullOrEmpty(value) && DateTime.TryParseExact(value, "yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out ts))
					endTime = ts;
			}
		}
	}
}
