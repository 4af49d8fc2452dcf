/*
 * Converts objects to and from XML text with XmlSerializer, using the generic type T for both
 * directions, so a string must be read back as the same type it was written from.
 */
#region Using Declarations

using System.IO;
using System.Xml.Serialization;

#endregion

namespace EVDELIX.Util
{
	internal class SerializeUtil
	{
		public static string SerializeClass<T>(T value) where T : class
		{
			string result = "";

			using(TextWriter stringWriter = new StringWriter())
			{
				XmlSerializer serializer = new XmlSerializer(typeof(T));
				serializer.Serialize(stringWriter, value);
				result = stringWriter.ToString();
				stringWriter.Close();
				serializer = null;
			}

			return result;
        }
		/// <summary>
		/// The value must be a string holding XML; any other type throws on the cast.
		/// </summary>
		public static T DeserializeClass<T>(object value) where T : class
		{
			T result = null;

			using(TextReader stringReader = new StringReader((string)value))
			{
				XmlSerializer serializer = new XmlSerializer(typeof(T));
				result = (T)serializer.Deserialize(stringReader);
				stringReader.Close();
				serializer = null;
			}

			return result;
        }
	}
}
