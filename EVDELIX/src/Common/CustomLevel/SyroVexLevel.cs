/*
 * Defines a custom level that stores a long value and a bid/ask side, serialized as XML type
 * "SyroVex". Its setters raise a property notification and a Changed event only on a real change.
 * Copying first lets the base class accept the source. Placeholder output extends the base list
 * with date, side and value.
 */
#region using
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using EVDELIX.Common.Data;
using EVDELIX.Core.License;
using EVDELIX.Util.Extensions;
using EVDELIX.Core;

using static EVDELIX.Common.CustomLevel.CustomLevelBase;
using NinjaTrader.Core;
#endregion

namespace EVDELIX.Common.CustomLevel
{
	[XmlType("SyroVex")]
	public class SyroVexLevel : CustomLevelBase
	{
		long value;
		BidAsk bidAskType;

		internal override LevelType Type { get { return LevelType.SyroVex; } }
		internal override Boolean UseAdvancedFeatures
		{
			get
			{
				// The license check runs on every read; the result is not cached.
				var license = EvdelixLicenseManager.Instance;
				return license.SimplyVerifyLicense(Product.SyroVex);
			}
		}

		public BidAsk BidAskType
		{
			get { return bidAskType; }
			set
			{
				// Assigning an equal side raises no events.
				if (value != bidAskType)
				{
					bidAskType = value;
					OnPropertyChanged("BidAskType");
					callChangedEvent(CustomLevelChangeStatus.Changed);
				}
			}
		}

		public long Value
		{
			get { return value; }
			set
			{
				if (value != this.value)
				{
					this.value = value;
					OnPropertyChanged("Value");
					callChangedEvent(CustomLevelChangeStatus.Changed);
				}
			}
		}

		protected override bool onCopyFrom(object other)
		{
			SyroVexLevel otherSyroVex;

			// If the base copy rejects the source, nothing here is copied.
			if (base.onCopyFrom(other))
				otherSyroVex = other as SyroVexLevel;
			else
				return false;

			// Copying through the properties means each field that differs raises its own
			// notifications, Value first.
			Value = otherSyroVex.Value;
			BidAskType = otherSyroVex.BidAskType;
			return true;
		}

		internal override List<Placeholder> onGetPlaceholders(IEngine engine, double price)
		{
			var toReturn = base.onGetPlaceholders(engine, price);

			// Only the date part of StartTime is used, formatted with the current culture's short
			// date pattern.
			toReturn.AddValues(Placeholders.SyroVexDate.Create(this.StartTime.Date.ToShortDateString()),
				Placeholders.SyroVexType.Create(BidAskType),
				Placeholders.SyroVexValue.Create(Value));

			return toReturn;
		}
	}
}
