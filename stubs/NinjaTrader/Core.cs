// Stand-in for the host program's (NinjaTrader 8) API: called members only, plain behaviour.
using System;
using System.Collections.Generic;
using System.IO;
using NinjaTrader.NinjaScript;

namespace NinjaTrader.Core
{
	public static class Globals
	{
		/// <summary>The user data folder: $NT_USERDATADIR, else "NinjaTrader 8" under the system temp folder; ends with a separator.</summary>
		public static string UserDataDir
		{
			get
			{
				var dir = Environment.GetEnvironmentVariable("NT_USERDATADIR");
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "NinjaTrader 8");
				Directory.CreateDirectory(dir);
				return dir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? dir : dir + Path.DirectorySeparatorChar;
			}
		}
		public static string InstallDir => AppDomain.CurrentDomain.BaseDirectory;
		public static string ActiveWorkspace { get; set; }
		public static event EventHandler ActiveWorkspaceChanged;
		public static GeneralOptions GeneralOptions { get; } = new GeneralOptions();
		public static System.Windows.Threading.Dispatcher RandomDispatcher { get; set; }
		public static SharpDX.Direct2D1.Factory D2DFactory { get; set; }
		public static SharpDX.DirectWrite.Factory DirectWriteFactory { get; set; }
		/// <summary>No resource table here: the key is the text.</summary>
		public static string GetResourceString(string key) => key;

		/// <summary>Mails are not sent: recorded in SentMail and printed as one line.</summary>
		public static readonly List<string> SentMail = new List<string>();
		public static void SendMail(string to, string cc, string subject, string text, string[] attachments)
		{
			var line = string.Format("SendMail to {0} cc {1}: {2}", to, cc, subject);
			lock (SentMail) SentMail.Add(line + "\n" + text);
			Console.WriteLine(line);
		}
	}

	public class GeneralOptions
	{
		public List<NinjaScript.ShareServices.ShareService> ShareServices { get; } = new List<NinjaScript.ShareServices.ShareService>();
	}
}

namespace NinjaTrader.Code
{
	/// <summary>The Output window: standard output here.</summary>
	public static class Output
	{
		public static void Process(string message, PrintTo printTo) => Console.WriteLine(message);
		public static void Reset(PrintTo printTo) { }
	}
}

namespace NinjaTrader.NinjaScript.ShareServices
{
	public class ShareService
	{
		public bool IsConfigured { get; set; }
		public bool IsDefault { get; set; }
	}
}
