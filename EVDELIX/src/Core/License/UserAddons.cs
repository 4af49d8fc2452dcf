/*
 * Stores the username in an encoded add-ons file and uses SHA-256 checks so that loading can
 * detect a changed file. DefaultUserTicket is kept only in memory. SaveToFile writes the magical
 * word and the marker, one encoded line per item, and then an encoded hash of everything written.
 * LoadFromFile rebuilds that string from the file, compares the hashes and sets Error if they
 * differ or if an exception occurs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVDELIX.Common;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;

namespace EVDELIX.Core.License
{
	internal class UserAddons
	{
		private const string SectionMarker = "##";

		public string Username { get; set; }
		public string DefaultUserTicket { get; set; }
		public bool Error { get; private set; }
		public bool IsLoggedUserDefault
		{
			get
			{
				var api = EvdelixLicenseManager.Instance.API;
				if (api == null)
					return false;
				// This is false when there is no license API; otherwise it compares the API ticket
				// with the stored ticket.
				return DefaultUserTicket == api.Ticket;
			}
		}


		public bool HasAddons
		{
			get { return !string.IsNullOrEmpty(DefaultUserTicket); }
		}

		public void Clear()
		{
			Username = "";
			DefaultUserTicket = "";
		}

		public UserAddons()
		{
			Username = "";
			DefaultUserTicket = "";
		}


		/// <summary>
		/// Returns 0 and fills the outputs when the row decodes to "hash|encodedItem" and the hash
		/// matches SHA-256 of "%" plus the item. Returns 1 if the row does not split into exactly
		/// two parts, which includes an item containing '|'. Returns 2 if the hash does not match.
		/// </summary>
		int GetRowContext(Security security, string context, out string dataHash, out string dataItem)
		{
			dataHash = "";
			dataItem = "";
			var row = security.Decode(context);
			var contextRows = row.Split('|');
			if (contextRows.Length != 2)
				return 1;

			var hash = contextRows[0];
			var item = security.Decode(contextRows[1]);
			if (hash != SecurityUtils.HashSHA256("%" + item))
				return 2;

			var itemRows = item.Split('|');
			if (itemRows.Length == 0)
				return 3;

			dataHash = hash;
			dataItem = item;
			return 0;
		}

		public void LoadFromFile()
		{
			Username = "";
			DefaultUserTicket = "";
			StreamReader sr = null;
			var filePath = Constants.License_UserAddonsFile;
			try
			{
				if (!File.Exists(filePath))
				{
					// A missing file is not an error; both values stay empty.
					Error = false;
					return;
				}

				sr = new StreamReader(filePath);
				var row = sr.ReadLine();
				var msg = "";
				var security = new Security(row, out msg);
				// If msg is shorter than two characters, Substring throws, and the catch sets
				// Error.
				if (msg.Substring(0, 2) != SectionMarker)
				{
					sr.Close();
					Error = true;
					return;
				}

				var magicalWord = security.GetMagicalWord() + SectionMarker;
				var items = "";
				var itemUser = "";
				row = msg.Substring(2);
				var result = GetRowContext(security, row, out items, out itemUser);
				// On failure, Username stays empty and magicalWord lacks the item part, so the
				// check at the second line fails.
				if( result == 0)
				{
					Username = itemUser;
					magicalWord += SecurityUtils.HashSHA256(itemUser + "%") + security.Encode(itemUser);
				}

				row = sr.ReadLine();
				// The second line must match the hash that SaveToFile writes as its final line.
				if (security.Decode(row) != SecurityUtils.HashSHA256(magicalWord))
				{
					sr.Close();
					Error = true;
				}
			}
			catch (Exception)
			{
				Error = true;
			}
			finally
			{
				if (sr != null)
				{
					sr.Close();
					sr.Dispose();
					sr = null;
				}
			}
		}

		public void SaveToFile()
		{
			StreamWriter sw = null;
			try
			{
				// New random keys on every save mean the same data is encoded differently each
				// time.
				var rand = new Random();
				var key1 = rand.Next(25);
				var key2 = rand.Next(25);
				var key3 = rand.Next(20);
				var key4 = rand.Next(74);
				
				var security = new Security(key1, key2, key3, key4);
				var magicalWord = security.GetMagicalWord() + SectionMarker;

				var items = new List<string>();
				items.Add(Username);

				var itemsString = magicalWord;
				var filePath = VariousUtil.GetPath(Constants.License_UserAddonsFile, "");
				// The old file is deleted before the empty check, so clearing both values leaves
				// no file behind.
				if (File.Exists(filePath))
					File.Delete(filePath);

				if (Username.IsEmpty() && DefaultUserTicket.IsEmpty())
					return;

				sw = new StreamWriter(filePath);
				// Write adds no newline, so the first item's line follows the magical word on the
				// same line, which is the line LoadFromFile reads first.
				sw.Write(magicalWord);
				foreach (var item in items)
				{
					// The summary hash uses item + "%", while the row hash uses "%" + item.
					// LoadFromFile repeats both forms.
					itemsString += SecurityUtils.HashSHA256(item + "%") + security.Encode(item);
					sw.WriteLine(security.Encode(SecurityUtils.HashSHA256("%" + item) + "|" + security.Encode(item)));
				}
				sw.WriteLine(security.Encode(SecurityUtils.HashSHA256(itemsString)));
				sw.Flush();
			}
			catch (Exception ex)
			{
				EVDELIX.Gui.Dialogs.ShowErrorDialog("Error saving user add-ons file: " + ex.Message, "", true, false);
				Logger.Instance.LogAndError("Error creating Agents file", "", ex, "");
			}
			finally
			{
				if (sw != null)
				{
					sw.Close();
					sw.Dispose();
					sw = null;
				}
			}
		}
	}
}
