/*
 * Keeps a list of custom levels files and finds one by its UID.
 */
using System.Collections.Generic;
using EVDELIX.Core.License.ResponseObjects;

namespace EVDELIX.Common.CustomLevel
{
    class CustomLevelsService
    {
        private List<CustomLevelsFile> customLevelsFiles;

        /// <summary>
        /// Returns the field's own list, so files a caller adds here are the ones the lookup
        /// searches.
        /// </summary>
        public List<CustomLevelsFile> CustomLevelsFiles
        {
            get { return customLevelsFiles; }
        }

        public CustomLevelsService()
        {
            customLevelsFiles = new List<CustomLevelsFile>();
        }

        /// <summary>
        /// Scans in list order and returns the first file whose UID matches, so later duplicates
        /// are never reached; returns null when none match.
        /// </summary>
        public CustomLevelsFile FindCustomLevelsFileByUID(int uID)
        {
            if (customLevelsFiles == null) return null;

            foreach (var item in customLevelsFiles)
            {
                if (item.UID == uID)
                {
                    return item;
                }
            }

            return null;
        }
    }
}
