/*
 * Builds a machine fingerprint from WMI data and hashes strings to hex. GetIdentifierEncoded joins
 * the processor IDs and the C: volume fields with a dot. It MD5-hashes the result to uppercase hex
 * and splits that into dash-separated groups of six. Each WMI query returns "N/A" if it throws.
 */
using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace EVDELIX.Core.License
{
    internal static class SecurityUtils
    {
        public static string MD5(object text)
        {
            var bytes = new UTF8Encoding().GetBytes((string)text);
            var hash = ((HashAlgorithm)CryptoConfig.CreateFromName((string)"md5")).ComputeHash(bytes);
            // BitConverter yields pairs such as "AB-CD"; removing the dashes and lowering gives 32
            // lowercase hex characters.
            return BitConverter.ToString(hash).Replace((string)"-", string.Empty).ToLower();
        }

        public static string HashSHA256(object text)
        {
            string result = "";

            // Encodes as UTF-16, so the digest differs from one taken over the UTF-8 bytes of the
            // same text.
            byte[] bytes = Encoding.Unicode.GetBytes((string)text);
            SHA256Managed hashstring = new SHA256Managed();
            byte[] hash = hashstring.ComputeHash(bytes);
            foreach (byte x in hash)
            {
                result += String.Format((string)"{0:x2}", x);
            }

            return result;
        }

        public static string GetCPUIdentifier()
        {
            string str = "";
            try
            {
                var mbsList = new ManagementObjectSearcher((string)"SELECT ProcessorID FROM Win32_Processor");
                foreach (ManagementObject mo in mbsList.Get())
                {
                    // Processor IDs from several CPUs are concatenated with no separator between
                    // them.
                    str = str + (string)mo[(string)"ProcessorId"];
                }
                return str;
            }
            catch (Exception)
            {
                return (string)"N/A";
            }
        }

        public static string GetIDIdentifier()
        {
            string str = "";
            try
            {
                var mbsList = new ManagementObjectSearcher((string)"SELECT VolumeSerialNumber FROM Win32_LogicalDisk WHERE DeviceID = 'C:' OR DeviceID = 'c:'");
                foreach (ManagementObject mo in mbsList.Get())
                {
                    // Each field gets a leading dot, and Substring(1) later drops the first one;
                    // with no matching disk the empty string makes Substring throw, so "N/A" is
                    // returned.
                    str = str + "." + (string)mo[(string)"DeviceID"];
                    str = str + "." + (string)mo[(string)"SystemName"];
                    str = str + "." + (string)mo[(string)"VolumeSerialNumber"];
                }
                return str.Substring(1);
            }
            catch (Exception)
            {
                return (string)"N/A";
            }
        }

        public static string GetIdentifier()
        {
            return GetCPUIdentifier() + "." + GetIDIdentifier();
        }

        public static string GetIdentifierEncoded()
        {
            return DivideCodedString(GetEncodeGUID(GetCPUIdentifier() + "." + GetIDIdentifier()));
        }

        public static string GetEncodeGUID(object aString)
        {
            string result;

            byte[] originalBytes;
            System.Security.Cryptography.MD5 md5;

            // ASCII encoding turns any non-ASCII character into '?' before hashing.
            originalBytes = Encoding.ASCII.GetBytes((string)aString);
            md5 = System.Security.Cryptography.MD5.Create();
            byte[] encodedBytes = md5.ComputeHash(originalBytes);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < encodedBytes.Length; i++)
            {
                // "X2" gives uppercase hex, unlike the lowercase output of MD5 and HashSHA256.
                sb.Append(encodedBytes[i].ToString((string)"X2"));
            }
            result = sb.ToString();

            return result;
        }

        public static string DivideCodedString(object codedString)
        {
            string coded = (string)codedString;
            string str = "";
            int index = 0;

            while (true)
            {
                // For a 32-character hash, index runs 0, 6, …, 30, giving five groups of six and a
                // final group of two.
                string newString = coded.Substring(index, Math.Min(6, coded.Length - index));

                str = str + newString + (string)"-";

                index = index + 6;

                if (newString.Length < 6 || index > coded.Length)
                    break;
            }

            // When the length is a multiple of six, the last pass appends an empty group, leaving
            // "--" at the end; this loop strips every trailing dash.
            while (str[str.Length - 1] == '-')
            {
                str = str.Substring(0, str.Length - 1);
            }

            return str;
        }
    }
}
