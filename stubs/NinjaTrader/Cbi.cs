// Stand-in for the host program's (NinjaTrader 8) API: called members only, plain behaviour.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace NinjaTrader.Cbi
{
	/// <summary>
	/// With no members, only the default value 0 exists. NinjaTrader's ConnectionStatus names
	/// states such as Connected and Disconnected, so any status that scripts read from this stub's
	/// events carries no meaning.
	/// </summary>
	public enum ConnectionStatus { }

	public class MasterInstrument
	{
		public MasterInstrument(double tickSize) { TickSize = tickSize; }
		public double TickSize { get; set; }
		// Decimals of the tick size (0.25 -> 2, 0.0001 -> 4).
		int Decimals { get { var s = TickSize.ToString("0.##########", CultureInfo.InvariantCulture); int i = s.IndexOf('.'); return i < 0 ? 0 : s.Length - i - 1; } }
		public string FormatPrice(double price, bool useTickSize = true)
		{
			if (TickSize <= 0) return price.ToString(CultureInfo.InvariantCulture);
			if (useTickSize) price = Math.Round(price / TickSize, MidpointRounding.AwayFromZero) * TickSize;
			return price.ToString("F" + Decimals, CultureInfo.InvariantCulture);
		}
	}

	public class Instrument
	{
		// The registry GetInstrument answers from; the constructor fills it.
		static readonly Dictionary<string, Instrument> Registry = new Dictionary<string, Instrument>(StringComparer.OrdinalIgnoreCase);
		public Instrument(string fullName, MasterInstrument masterInstrument) { FullName = fullName; MasterInstrument = masterInstrument; lock (Registry) Registry[fullName] = this; }
		public string FullName { get; }
		public MasterInstrument MasterInstrument { get; }
		// createIfNotExist registers a new one whose tick size is not known (0).
		public static Instrument GetInstrument(string name, bool createIfNotExist = false)
		{
			if (string.IsNullOrEmpty(name)) return null;
			lock (Registry) if (Registry.TryGetValue(name, out var i)) return i;
			return createIfNotExist ? new Instrument(name, new MasterInstrument(0)) : null;
		}
	}

	public class ConnectionOptions { public string Name { get; set; } }

	public class Connection
	{
		public static event EventHandler<ConnectionStatusEventArgs> ConnectionStatusUpdate;
		public static List<Connection> Connections { get; } = new List<Connection>();
		public static Connection PlaybackConnection { get; set; }
		public DateTime Now { get; set; }
		public ConnectionOptions Options { get; set; } = new ConnectionOptions();
	}

	public class ConnectionStatusEventArgs : EventArgs
	{
		public Connection Connection { get; set; }
		public ConnectionStatus Status { get; set; }
		public ConnectionStatus PreviousStatus { get; set; }
		public ConnectionStatus PriceStatus { get; set; }
		public ConnectionStatus PreviousPriceStatus { get; set; }
	}
}
