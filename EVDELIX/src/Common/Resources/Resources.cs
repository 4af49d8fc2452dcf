// Engine notifications, licence texts and volume-profile menu labels; global namespace, so callers may write global::Resources.
internal static class Resources
{
    /// <summary>
    /// Licence status captions, nested so that they are read as Resources.Messages.*.
    /// </summary>
    internal static class Messages
    {
        public const string licExpiredCaption = "Your license has expired.";
        /// <summary>
        /// {0} takes the day count and {1} a suffix written right after the word day; the "s" held
        /// in days turns it into "days".
        /// </summary>
        public const string licExpireSoon = "Your license expires in {0} day{1}.";
        public const string days = "s";
        public const string licInvalidCaption = "Your license is not valid.";
    }

    /// <summary>
    /// Looks up a text by its dotted key through a switch over three known keys. Any other key
    /// comes back unchanged, so a missing entry shows its key instead of throwing. Null matches no
    /// case and is returned as null.
    /// </summary>
    public static string GetResource(string key)
    {
        switch (key)
        {
            // Holds the same sentence as Resource.DialogHoursError in EVDELIX.Util.
            case "AlertDialog.Validation.INVALIDTIME": return "Invalid time value.";
            case "Gui.VisualSettings.PropertyControl.TimeSpanPropertyControl.Format": return "{0}:{1}:{2}";
            // {0:00} pads a number to at least two digits: the arguments 5, 7 and 9 give 05:07:09,
            // while Format above gives 5:7:9. A value of 100 stays 100, and string arguments
            // ignore the 00 specifier.
            case "Gui.VisualSettings.PropertyControl.TimeSpanPropertyControl.BigFormat": return "{0:00}:{1:00}:{2:00}";
            default: return key;
        }
    }

    /// <summary>
    /// Engine notifications: texts with {n} slots are format strings; the others are shown as they
    /// stand.
    /// </summary>
    public const string Notification_LicenseVerificationFailed = "License verification failed.";
    public const string Notification_HistoricalDataSourceNoDataAvailable = "No data available.";
    public const string Notification_CalculateOnBarCloseNotSupported = "Calculate must be set to 'On each tick'.";
    public const string Notification_ResetOnNewTradingDayRequired = "Break at EOD must be enabled for the data series.";
    public const string Notification_PeriodTypeNotSupported = "Period type {0} is not supported.";
    /// <summary>
    /// Paired with the text below for the opposite case: this one says the source needs Tick
    /// Replay, the next says it cannot be used with it. Both take the source as {0}.
    /// </summary>
    public const string Notification_HistoricalDataSourceNotSupported = "Historical data source {0} needs Tick Replay.";
    public const string Notification_HistoricalDataSourceNotSupportedWithTickReplay = "Historical data source {0} is not supported with Tick Replay.";
    /// <summary>
    /// {0} is the data source and {1} the period type, in that order.
    /// </summary>
    public const string Notification_HistoricalDataSourceNotSupportedByPeriodType = "Historical data source {0} is not supported by period type {1}.";
    /// <summary>
    /// {0} is the data source; {1} names the period kind and is placed before the word period.
    /// </summary>
    public const string Notification_HistoricalDataSourceNotSupportedByMinutePeriod = "Historical data source {0} needs a {1} period of whole hours.";
    public const string Notification_PeriodTypeNotSupportedBySessionPeriod = "Period type {0} is not supported by session period {1}.";
    /// <summary>
    /// In this text and the next two, {0} names the bar period kind and {1} the session kind.
    /// </summary>
    public const string Notification_PeriodValueGreaterThanSessionPeriod = "The {0} period value must not exceed the {1} session value.";
    public const string Notification_PeriodValueGreaterThanSessionMonths = "The {0} period value must not exceed the months of the {1} session.";
    public const string Notification_PeriodValueMustBeOne = "The {0} period value must be 1 for a {1} session.";
    /// <summary>
    /// The argument order flips from here: {0} now stands before the word session and {1} before
    /// period value, the reverse of the three texts above.
    /// </summary>
    public const string Notification_SessionPeriodNotDivisibleBySeconds = "The {0} session length in seconds must be divisible by the {1} period value.";
    public const string Notification_SessionPeriodNotDivisibleByPeriodValue = "The {0} session value must be divisible by the {1} period value.";
    public const string Notification_SessionMonthsNotDivisibleByPeriodValue = "The months of the {0} session must be divisible by the {1} period value.";
    /// <summary>
    /// Named in a different style from the Notification_ texts; {0} names the required historical
    /// data source.
    /// </summary>
    public const string INCORRECT_HISTORIC_DATA_TYPE_FOR_VOLUME = "Volume needs the historical data source {0}.";

    /// <summary>
    /// Column headers of the linked-licences table.
    /// </summary>
    public const string LicenseResponseLinkedLicensesIDColumn = "ID";
    public const string LicenseResponseLinkedLicensesProductColumn = "Product";
    public const string LicenseResponseLinkedLicensesCodeColumn = "Code";
    public const string LicenseResponseLinkedLicensesCustomizableColumn = "Customizable";

    /// <summary>
    /// Volume-profile labels (Lbl*) are followed by their descriptions (Desc*). Pairs mostly share
    /// the stem after the prefix, but there is only one DescProfileDisplayMode for the two
    /// Lbl*DisplayMode labels, and the naked and evolving Desc names add Profiles to the stem.
    /// </summary>
    public const string LblPlotManualProfiles = "Manual profiles";
    public const string LblPlotPeriodicalProfiles = "Periodical profiles";
    public const string LblPlotCumulativeProfile = "Cumulative profile";
    /// <summary>
    /// Has the same text as LblPlotManualProfiles, just as the periodical and cumulative Display
    /// labels match each other, so comparing text alone cannot tell these labels apart.
    /// </summary>
    public const string LblManualProfilesEdit = "Manual profiles";
    public const string LblManualProfilesNew = "New profile";
    public const string LblManualProfilesRemoveAll = "Remove all";
    public const string LblManualProfilesEditBackground = "Background";
    public const string LblManualProfilesEditBorder = "Border";
    public const string LblManualProfilesEditButtons = "Buttons";
    public const string LblManualProfilesEditButtonsAutoHide = "Auto-hide buttons";
    public const string LblPeriodicalProfilesSettings = "Periodical profiles";
    public const string LblPeriodicalProfileDisplay = "Display";
    public const string LblPeriodicalProfileDisplayMode = "Periodical display mode";
    public const string LblProportionalSizeProfiles = "Proportional size";
    public const string LblStickLastProfileOnLeft = "Stick last profile on left";
    public const string LblCumulativeProfileSettings = "Cumulative profile";
    public const string LblCumulativeProfileDisplay = "Display";
    public const string LblCumulativeProfileDisplayMode = "Cumulative display mode";
    public const string LblCumulativeProfileDisplayVolumeNodes = "Volume nodes";
    public const string LblCumulativeProfileDisplayVolumeNodesMode = "Volume nodes mode";
    /// <summary>
    /// The naked and evolving level labels use the same text for each level kind; only the section
    /// headers LblNakedLevels and LblEvoLevels tell them apart.
    /// </summary>
    public const string LblNakedLevels = "Naked levels";
    public const string LblNakedLinesDisplayMode = "Naked lines display";
    public const string LblNakedLevelsShowUntestedPoc = "Untested POC";
    public const string LblNakedLevelsShowMeanPrice = "Mean price";
    public const string LblNakedLevelsShowMeanPriceInValueArea = "Mean price in value area";
    public const string LblNakedLevelsShowValueAreaExtreme1 = "Value area 1 edges";
    public const string LblNakedLevelsShowValueAreaExtreme2 = "Value area 2 edges";
    public const string LblEvoLevels = "Evolving levels";
    public const string LblEvoLevelsShowUntestedPoc = "Untested POC";
    public const string LblEvoLevelsShowMeanPrice = "Mean price";
    public const string LblEvoLevelsShowMeanPriceInValueArea = "Mean price in value area";
    public const string LblEvoLevelsShowValueAreaExtreme1 = "Value area 1 edges";
    public const string LblEvoLevelsShowValueAreaExtreme2 = "Value area 2 edges";

    public const string DescPlotManualProfiles = "Show manual profiles";
    public const string DescPlotPeriodicalProfiles = "Show periodical profiles";
    public const string DescPlotCumulativeProfile = "Show the cumulative profile";
    public const string DescManualProfilesNew = "Draw a new manual profile";
    public const string DescManualProfilesRemoveAll = "Remove all manual profiles";
    public const string DescManualProfilesEditBackground = "Show the profile background";
    public const string DescManualProfilesEditBorder = "Show the profile border";
    public const string DescManualProfilesEditButtons = "Show the profile buttons";
    public const string DescManualProfilesEditButtonsAutoHide = "Show the buttons only under the mouse";
    public const string DescProportionalSizeProfiles = "Size profiles by their volume";
    public const string DescStickLastProfileOnLeft = "Keep the last profile on the left";
    public const string DescProfileDisplayMode = "How the profile is drawn";
    public const string DescNakedLinesDisplayMode = "How naked lines are drawn";
    public const string DescCumulativeProfileDisplayVolumeNodes = "Volume nodes of the cumulative profile";
    public const string DescProfilesNakedLevelsShowUntestedPoc = "Show naked untested POCs";
    public const string DescProfilesNakedLevelsShowMeanPrice = "Show naked mean prices";
    public const string DescProfilesNakedLevelsShowMeanPriceInValueArea = "Show naked value area means";
    public const string DescProfilesNakedLevelsShowValueAreaExtreme1 = "Show naked value area 1 edges";
    public const string DescProfilesNakedLevelsShowValueAreaExtreme2 = "Show naked value area 2 edges";
    public const string DescProfilesEvoLevelsShowUntestedPoc = "Show the evolving POC";
    public const string DescProfilesEvoLevelsShowMeanPrice = "Show the evolving mean price";
    public const string DescProfilesEvoLevelsShowMeanPriceInValueArea = "Show the evolving value area mean";
    public const string DescProfilesEvoLevelsShowValueAreaExtreme1 = "Show the evolving value area 1 edges";
    public const string DescProfilesEvoLevelsShowValueAreaExtreme2 = "Show the evolving value area 2 edges";
}
