/*
 * Stores three nullable numbers (mean, poc, vaMean) and two LowHighRange objects behind plain
 * get/set properties, and releases all of them in Free.
 */
#region EvoValue
namespace EVDELIX.Common.Profile
{
    internal class EvoValue : BasicObjectBase
    {
        private double? mean;
        private double? poc;
        private double? vaMean;
        private LowHighRange va1;
        private LowHighRange va2;

        public double? Mean
        {
            get { return this.mean; }
            set { this.mean = value; }
        }

        public double? Poc
        {
            get { return this.poc; }
            set { this.poc = value; }
        }

        public double? VaMean
        {
            get { return this.vaMean; }
            set { this.vaMean = value; }
        }

        public LowHighRange Va1
        {
            get { return this.va1; }
            set { this.va1 = value; }
        }

        public LowHighRange Va2
        {
            get { return this.va2; }
            set { this.va2 = value; }
        }

        /// <summary>
        /// Passes both ranges to Disposer before dropping the references and clears the numbers,
        /// then calls the base Free last so the base cleanup runs after this object's own fields.
        /// </summary>
        internal override void Free()
        {
            Disposer.FreeObject(this.va1, null);
            Disposer.FreeObject(this.va2, null);
            this.mean = null;
            this.poc = null;
            this.vaMean = null;
            // Because these run after the FreeObject calls, later reads of Va1 or Va2 return null
            // instead of a freed range.
            this.va1 = null;
            this.va2 = null;
            base.Free();
        }
    }
}
#endregion
