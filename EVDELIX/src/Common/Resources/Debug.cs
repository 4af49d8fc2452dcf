// Engine log texts; in namespace EVDELIX so it binds before System.Diagnostics.Debug for all EVDELIX code.
namespace EVDELIX
{
    /// <summary>
    /// Shadows System.Diagnostics.Debug inside the EVDELIX namespace, so Debug.WriteLine and these
    /// texts share one name. Texts with {n} slots are format strings; the others are printed as
    /// they stand.
    /// </summary>
    internal static class Debug
    {
        /// <summary>
        /// Conditional("DEBUG") removes each call, including evaluation of its argument, from code
        /// compiled without the DEBUG symbol, so building a message costs nothing in release
        /// builds.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void WriteLine(string message) => System.Diagnostics.Debug.WriteLine(message);

        public const string Debug_EnterRegister = "Enter Register";
        public const string Debug_ExitRegister = "Exit Register";
        public const string Debug_EnterUnregister = "Enter Unregister";
        public const string Debug_ExitUnregister = "Exit Unregister";
        public const string Debug_EnterStart = "Enter Start";
        public const string Debug_ExitStart = "Exit Start";
        public const string Debug_EnterStop = "Enter Stop";
        public const string Debug_ExitStop = "Exit Stop";
        public const string Debug_VerifyLicense = "Verifying license";
        public const string Debug_VerifyLicenseCompleted = "License verification completed";
        public const string Debug_ExportToCsvFileNotImplemented = "Export to CSV file is not implemented.";
        public const string Debug_InstrumentPriceSettings = "Instrument price: multiplicator {0}, instrument tick size {1}, tick size {2}, decimals {3}, format {4}";
        public const string Debug_HistoricalDataProcessingTime = "Historical data processed in {0}";
        /// <summary>
        /// Starts with a space and has no slot, so it can go into the final {3} of
        /// Debug_SessionEndBarReset, right after the bar volume.
        /// </summary>
        public const string Debug_VolumeMismatchMarker = " (volume mismatch)";
        public const string Debug_SessionEndBarReset = "Session end: bar {0} reset, engine volume {1}, bar volume {2}{3}";
        public const string Debug_BarVolumeMismatch = "Bar {0} ending {1}: engine volume {2}, bar volume {3}, tick time {4}";
        /// <summary>
        /// {0} takes Debug_DailyMarker, whose trailing space keeps it apart from the word session.
        /// {2} and {4} come straight after the start {1} and the end {3}, where the leading space
        /// of Debug_IncludedMarker fits.
        /// </summary>
        public const string Debug_NewSession = "New {0}session {1}{2} - {3}{4}, end time {5}, tick time {6}, trading day {7}";
        public const string Debug_DailyMarker = "daily ";
        public const string Debug_IncludedMarker = " (incl.)";
        public const string Debug_NewBar = "New bar {0}: {1} - {2}, tick time {3}, trading day {4}, in session {5}";
        public const string Debug_SendMail = "Sending mail to {0}: {1} - {2}";
        public const string Debug_Notification = "{0}: {1}";
        public const string Warning_UnsupportedTickType = "Unsupported tick type {0}";
        /// <summary>
        /// Has no slot and ends with a space, so the tick is appended to this text rather than
        /// formatted into it.
        /// </summary>
        public const string Warning_BarIndexNotFound = "Bar index not found for tick ";
        public const string Error_EngineNotLicensed = "The engine is not licensed.";
        public const string Error_NoBarsAvailable = "No bars available.";
        public const string Error_RunConditionsNotMet = "Run conditions are not met.";
        public const string Error_EngineStartFailed = "The engine failed to start.";
        public const string Error_SessionManagerNotCreated = "The session manager could not be created.";
    }
}
