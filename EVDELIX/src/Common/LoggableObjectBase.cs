using System;
using System.Runtime.CompilerServices;

using NinjaTrader.NinjaScript;

namespace EVDELIX.Common
{
    /// <summary>
    /// Enhancement to basic object base: logging features.
    /// </summary>
    /// <seealso cref="EVDELIX.Common.BasicObjectBase" />
    public class LoggableObjectBase : BasicObjectBase
    {
        #region Protected Members
        // source for log records: useful for log categorization.
        // **IMPORTANT** if you override this, consider it as a category for specific logging purpose (in deriving class)...
        protected virtual string LogSource 
            => this.GetType().Name; // override if useful: concat GetType().Name and other strings to get a unique source by the specific instance of the class
        #endregion

        #region Internal
        /// <summary>
        /// Features.FeatureDetail.None means always log; any other detail is written only when the
        /// Log feature has that detail enabled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void _WriteLog(string message, Features.FeatureDetail featureDetail = Features.FeatureDetail.None)
        {
            // The filter lives here for plain log output, while the debug variants pass the detail
            // on to the logger to decide.
            if (featureDetail == Features.FeatureDetail.None || Features.Instance.Log.HasDetail(featureDetail))
            Logger.Instance.Log(this.LogSource, message); // help to controll logging with common code, derived class can change the LogSource
        }

        /// <summary>
        /// LogSource is virtual, so every write below is grouped under the derived class's chosen
        /// category, not this base.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void _WriteDebug(string message, Features.FeatureDetail featureDetail = Features.FeatureDetail.None)
        {
            // The detail value is forwarded without checking; whether it prints depends on the
            // logger.
            Logger.Instance.Debug(this.LogSource, message, featureDetail); // help to controll debugging with common code, derived class can change the LogSource
        }

        /// <summary>
        /// Output goes to OutputTab1 unless a tab is given; the final false is passed through
        /// unchanged on every call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void _WriteDebugAndPrint(string message, Features.FeatureDetail featureDetail = Features.FeatureDetail.None, PrintTo tabToPrint = PrintTo.OutputTab1)
        {
            Logger.Instance.DebugAndPrint(this.LogSource, message, featureDetail, tabToPrint, false); // help to controll debugging with common code, derived class can change the LogSource
        }

        /// <summary>
        /// Warnings and errors take no detail flag, so no feature setting filters them out here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void _WriteWarning(string message)
        {
            Logger.Instance.Warning(this.LogSource, message); // help to controll warning with common code, derived class can change the LogSource
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void _WriteError(string message)
        {
            Logger.Instance.Error(this.LogSource, message); // help to controll error with common code, derived class can change the LogSource
        }

        /// <summary>
        /// debugData defaults to an empty string rather than null, so the logger always receives a
        /// string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void _WriteError(Exception exception, string debugData = "")
        {
            Logger.Instance.Error(this.LogSource, exception, debugData); // help to controll error with common code, derived class can change the LogSource
        }

        /// <summary>
        /// Sends a message and an exception together under one source in a single logger call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void _WriteLogAndError(string message, Exception exception, string debugData = "")
        {
            Logger.Instance.LogAndError(this.LogSource, message, exception, debugData);
        }
        #endregion

        #region Constructors
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LoggableObjectBase()
        {
        }
        #endregion
    }
}
