/*
 * Holds a list of time ranges that is kept sorted by start, with each range cut back so it ends no
 * later than the next one starts. This runs after every add and every load. The list is saved to
 * and loaded from XML files with XmlSerializer, and I/O or format errors are logged rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

using EVDELIX.Common;

using EVDELIX.Util.Extensions;

namespace EVDELIX.Indicator.MarketProfilePlus.Classes
{
   /// <summary>
   /// Saved files use this root element name, so changing it stops existing files from loading.
   /// </summary>
   [XmlRoot("ArrayOfCustomSessionSplit", IsNullable = false)]
   public class CustomSessionSplitList : List<CustomSessionSplit>
   {
      /// <summary>
      /// The runtime type name is used, so a subclass logs under its own name.
      /// </summary>
      private string LogSource
      {
         get { return this.GetType().Name; }
      }

      /// <summary>
      /// XmlSerializer needs a public parameterless constructor.
      /// </summary>
      public CustomSessionSplitList()
         : base()
      { ; }

      /// <summary>
      /// Adding re-sorts and trims the whole list, so a new split can shorten an existing one: with
      /// 9:00-12:00 present, adding 10:00-11:00 cuts the first to 9:00-10:00.
      /// </summary>
      public void AddSplit(DateTime start, DateTime end)
      {
         this.Add(new CustomSessionSplit(start, end));
         this.Correct();
      }

      public void LoadFromFile(string fileName)
      {         
         if (string.IsNullOrEmpty(fileName)) { return; }
         // The list is cleared before the existence check, so a missing file leaves it empty.
         this.Clear();

         FileInfo fileInfo = null;

         fileInfo = new FileInfo(fileName);

         if (fileInfo.Exists)
         {               
            try
            {
               CustomSessionSplitList splits = null;

               using (TextReader textReader = new StreamReader(fileName))
               {
                  var deserializer = new XmlSerializer(typeof(CustomSessionSplitList));
                  splits = (CustomSessionSplitList)deserializer.Deserialize(textReader);
                  textReader.Close();
                  deserializer = null;
               }
               
               if(splits != null && splits.Count > 0)
               {                     
                  this.AddValues(splits);                     
               }                  
            }
            catch (Exception exc)
            {
               // A failed read is only logged, and the caller cannot tell it apart from an empty
               // file.
               Logger.Instance.Error(this.LogSource, exc);
            }

            // This runs even after a failure, so hand-edited files with unsorted or overlapping
            // ranges are put back in order.
            this.Correct();

            return;
         }
      }

      public void SaveToFile(string fileName)      
      {
         if (string.IsNullOrEmpty(fileName)) { return; }
         
         FileInfo fileInfo = null;

         fileInfo = new FileInfo(fileName);

         // A missing target directory is created so the writer can open the file.
         if (!fileInfo.Directory.Exists)
         {
            fileInfo.Directory.Create();
         }

         try
         {
            using (TextWriter textWriter = new StreamWriter(fileName))
            {
               var textSerializer = new XmlSerializer(typeof(CustomSessionSplitList));
               textSerializer.Serialize(textWriter, this);
               textWriter.Close();
               textSerializer = null;
            }
         }
         catch (Exception exc)
         {
            Logger.Instance.Error(this.LogSource, exc);                  
         }
      }

      private void Correct()
      {
         // With fewer than two splits there is nothing to sort or trim.
         if (this.Count >= 2)
         {
            // Only Start is compared, and List.Sort is not stable, so splits with equal starts can
            // end up in any order. The earlier one is then trimmed to zero length.
            this.Sort(
               delegate(CustomSessionSplit split1, CustomSessionSplit split2)
               {
                  return split1.Start.CompareTo(split2.Start);
               }
            );

            // An overlapping range is trimmed to end where the next one starts, and both stay.
            // Example: 9:00-12:00, 10:00-11:00, 11:30-13:00 becomes 9:00-10:00, 10:00-11:00,
            // 11:30-13:00.
            for (int i = 0; i < this.Count - 1; i++)
            {
               var current = this[i];
               var next = this[i + 1];

               if (current.End > next.Start)
               {
                  current.End = next.Start;
               }
            }
         }
      }

      public override string ToString()
      {
         StringBuilder result = new StringBuilder();
         
         for( int i = 0; i < this.Count; i++ )
         {
            result.AppendFormat("{0} - {1} - {2}", i, this[i].StartXml, this[i].EndXml);
         }

         return result.ToString();
      }
   }
}
