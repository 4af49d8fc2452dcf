/*
 * Holds the naked lines found by the statistics and answers lookups by line type. The lines are
 * keyed by type, so each type has at most one line.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVDELIX.Common.Profile.Statistics.NakedLines
{
    internal class NakedLinesStatisticsResult : BasicObjectBase, IProfileStatisticsResult
    {
        private Dictionary<NakedLineType, NakedLine> nakedLines = new Dictionary<NakedLineType, NakedLine>();

        public ICollection<NakedLine> NakedLines
        {
            // ToArray copies the values, so callers get a snapshot and cannot change the
            // dictionary through it.
            get { return nakedLines.Values.ToArray(); }
        }

        public NakedLinesStatisticsResult(Dictionary<NakedLineType, NakedLine> nakedLines)
        {
            if (nakedLines == null)
                throw new ArgumentNullException("nakedLines");

            // The caller's dictionary is kept as is, not copied, so later changes to it show up
            // here.
            this.nakedLines = nakedLines;
        }

        internal override void Free()
        {
            nakedLines = null;
            base.Free();
        }

        public void Clear()
        {
        }

        public bool HasType(NakedLineType type)
        {
            return nakedLines.ContainsKey(type);
        }

        public NakedLine GetOfType(NakedLineType type)
        {
            // A missing type gives null instead of the indexer's exception.
            if (!HasType(type))
                return null;

            return nakedLines[type];
        }
    }
}
