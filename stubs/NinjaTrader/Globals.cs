// Stand-in for the host program (NinjaTrader 8) API: called members only, plain behaviour.
namespace NinjaTrader.Core { public static partial class Globals { } }
