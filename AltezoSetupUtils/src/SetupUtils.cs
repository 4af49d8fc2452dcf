/*
 * Adds a file under bin\Custom to the reference list in a NinjaTrader Config.xml or removes it
 * from that list, and checks whether a process is running. Both edit methods build the config path
 * from a base folder and version, load it, find the list by a version-specific path, and match
 * entries by substring of their text. They return -1 when the file or list is missing and 0
 * otherwise.
 */
using System;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Altezo.SetupUtils
{
	public class SetupUtils
	{
		public static int UpdateConfigXML(int ntVersion, [MarshalAs(UnmanagedType.LPStr)] string path, [MarshalAs(UnmanagedType.LPStr)] string indicator)
		{
			// For example, path C:\Docs and version 8 give C:\Docs\NinjaTrader 8\Config.xml.
			string file = path + "\\NinjaTrader " + ntVersion + "\\Config.xml";
			if (!File.Exists(file))
			{
				return -1;
			}

			XmlDocument xml = new XmlDocument();
			// With no resolver, external DTDs or entities are not fetched while loading.
			xml.XmlResolver = null;
			xml.Load(file);

			XmlNode customIncludes = null;
			// Any version other than 7 or 8 leaves the node null and so returns -1.
			switch (ntVersion)
			{
				case 7: customIncludes = xml.SelectSingleNode("/NinjaTrader/Options/References/ArrayOfString"); break;
				case 8: customIncludes = xml.SelectSingleNode("/NinjaTrader/References/ArrayOfString"); break;
			}

			if (customIncludes == null)
			{
				return -1;
			}

			bool include = false;
			foreach (XmlNode item in customIncludes.ChildNodes)
			{
				// Any entry containing the indicator counts as present, so no duplicate is
				// appended.
				if (item.InnerText.IndexOf(indicator) != -1)
				{
					include = true;
					break;
				}
			}

			if (!include)
			{
				XmlNode newElem = xml.CreateNode(XmlNodeType.Element, "string", customIncludes.NamespaceURI);
				string relativePath = path;
				if (ntVersion == 8)
				{
					// Version 8 entries store this placeholder instead of the real base path.
					relativePath = "*MyDocuments*";
				}
				newElem.InnerText = relativePath + "\\NinjaTrader " + ntVersion + "\\bin\\Custom\\" + indicator ;
				customIncludes.AppendChild(newElem);
				xml.Save(file);
			}

			xml = null;
			return 0;
		}

		public static int RemoveFromConfigXML(int ntVersion, [MarshalAs(UnmanagedType.LPStr)] string path, [MarshalAs(UnmanagedType.LPStr)] string indicator)
		{
			string file = path + "\\NinjaTrader " + ntVersion + "\\Config.xml";
			if (!File.Exists(file))
			{
				return -1;
			}

			XmlDocument xml = new XmlDocument();
			xml.XmlResolver = null;
			xml.Load(file);

			XmlNode customIncludes = null;
			switch (ntVersion)
			{
				case 7: customIncludes = xml.SelectSingleNode("/NinjaTrader/Options/References/ArrayOfString"); break;
				case 8: customIncludes = xml.SelectSingleNode("/NinjaTrader/References/ArrayOfString"); break;
			}

			if (customIncludes == null)
			{
				return -1;
			}

			// The index advances only when nothing was removed, because a removal shifts later
			// children down into slot i.
			for (int i = 0; i < customIncludes.ChildNodes.Count; )
			{
				XmlNode item = customIncludes.ChildNodes[i];
				if (item.InnerText.IndexOf(indicator) != -1)
				{
					customIncludes.RemoveChild(item);
				}
				else
				{
					++i;
				}
			}
			// The file is rewritten even when no entry matched.
			xml.Save(file);
			xml = null;
			return 0;
		}

		public static bool IsProcessRunning([MarshalAs(UnmanagedType.LPStr)] string processName)
		{
			Process[] processEntries = Process.GetProcessesByName(processName);
			return (processEntries.Length > 0);
		}
	}
}
