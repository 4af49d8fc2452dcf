/*
 * Checks user-entered strings for file names, email addresses, key gestures and times. Each check
 * returns false instead of throwing for the malformed input it anticipates. The multi-address
 * check splits a delimited string and requires every piece to pass the single-address check.
 */
using System;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Net.Mail;
using System.Runtime.CompilerServices;

namespace EVDELIX.Util
{
    internal static class ValidateUtil
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsFileNameChar(char keyChar)
        {
            // Rejects backslash, slash, colon, asterisk, question mark, double quote and angle
            // brackets; every other character passes.
            return !Regex.IsMatch(keyChar.ToString(), @"[\\/:\*\?""<>]");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsFileName(object text)
        {
            return !Regex.IsMatch((string)text, @"[\\/:\*\?""<>]");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsEmailAddress(object emailAddress)
        {
            if (string.IsNullOrEmpty((string)emailAddress)) return false;
            try
            {
                var mailAddress = new MailAddress((string)emailAddress);
                // MailAddress also accepts forms that carry a display name, such as a name
                // followed by an address in angle brackets. Requiring the parsed address to equal
                // the input means only a bare address is accepted.
                return mailAddress != null && mailAddress.Address == (string)emailAddress;
            }
            catch (FormatException)
            {
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsHotKey(object hotKey)
        {
            if (string.IsNullOrEmpty((string)hotKey)) return false;
            try
            {
                var kgc = new KeyGestureConverter();
                // Only NotSupportedException from the converter is treated as invalid; any other
                // exception reaches the caller.
                var k = kgc.ConvertFromString((string)hotKey);
                return k != null;
            }
            catch (NotSupportedException)
            {
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsTime(object time)
        {
            TimeSpan ts;
            // Parsing follows the current culture, and a null or unparsable string returns false.
            return TimeSpan.TryParse((string)time, out ts);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool AreEmailAddresses(object emailAddresses)
        {
            // Expects a non-null string. An input that holds no addresses, such as " ; ", returns
            // true because no entry is ever checked.
            return AreEmailAddresses(((string)emailAddresses).Split(new[] { ";", ",", " " }, StringSplitOptions.RemoveEmptyEntries));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool AreEmailAddresses(params string[] emailAddresses)
        {
            var addresses = emailAddresses;
            for (var i = 0; i < addresses.Length; i++)
            {
                var emailAddress = addresses[i];
                // Entries are trimmed first, so padded items passed straight to this params
                // overload still validate.
                var str = emailAddress.Trim();
                if (!IsEmailAddress(str)) return false;
            }
            return true;
        }
    }
}
