/*
 * Tests the add-on's licence side and the utilities around it, with a licence address where no
 * server answers. It covers the licence manager singleton, licence parsing, state and caching, the
 * encoder that carries its own key, settings persistence, feature files, the new-version check and
 * request building. The static constructor sets the environment before any test of this class
 * runs, so the licence client and the settings read those values. Several tests reach private
 * members by reflection. Those that touch shared singletons (licence manager, settings, features,
 * variables, build number) put them back in finally blocks so later tests start from the same
 * state.
 */
using System.Reflection;
using EVDELIX.Common;
using EVDELIX.Core.License;
using EVDELIX.Util;
using NinjaTrader.NinjaScript;
using Xunit;

// The add-on and its licence client. The licence API points at 127.0.0.1, where nothing listens.
public class AddOnTests
{
    /// <summary>
    /// Runs once, before the first test of this class. The licence address is overwritten every
    /// time. The user-data folder is set only when the environment has none, so a folder given by
    /// the caller wins; otherwise a subfolder of the system temp path is used.
    /// </summary>
    static AddOnTests()
    {
        Environment.SetEnvironmentVariable("EVDELIX_API_URL", "http://127.0.0.1:9/api");
        if (Environment.GetEnvironmentVariable("NT_USERDATADIR") == null)
            Environment.SetEnvironmentVariable("NT_USERDATADIR", Path.Combine(Path.GetTempPath(), "evdelix-addon-tests"));
    }

    // The add-on's type overrides the host's window methods (WPF parameters) and cannot be loaded here;
    // its licence client is started as the add-on's Configure starts it. No server answers: no licence.
    [Fact]
    public void LicenceClient_StartsWithoutServerAndRefusesEveryProduct()
    {
        var manager = EvdelixLicenseManager.Instance;
        // Before Start the manager answers false even when called with true.
        Assert.False(manager.SimplyVerifyLicense(true));
        try
        {
            // The request cannot be encoded with the key this copy carries; its error dialog needs WPF.
            Assert.Throws<MissingMethodException>(() => manager.Start());
            // Start throws, but only after it has set up its first request: the current request's
            // command is already GetLicenses.
            Assert.Equal("GetLicenses", manager.API.CurrentRequest.Command);
            // Nothing came back, so the manager holds no licence and has written no licence file.
            Assert.Equal(0, manager.Licenses.Count);
            Assert.False(File.Exists(Constants.License_File));
            // After the failed start, the call with true answers true. The call with false, and
            // both calls that name products, answer false. A change to how an empty licence list
            // is judged shows up in these four lines.
            Assert.True(manager.SimplyVerifyLicense(true));
            Assert.False(manager.SimplyVerifyLicense(false));
            Assert.False(manager.SimplyVerifyLicense(true, Product.TraderCop, Product.DivDelta));
            Assert.False(manager.SimplyVerifyLicense(false, Product.TraderCop, Product.DivDelta));
            // The first VerifyLicense for a product goes down the dialog path and throws. A second
            // call for the same product returns false without throwing, so the test depends on
            // this order.
            Assert.Throws<MissingMethodException>(() => manager.VerifyLicense(Product.SyroVex));
            Assert.False(manager.VerifyLicense(Product.SyroVex));
        }
        finally
        {
            // Stop runs even when an assertion fails, so the singleton does not stay started for
            // later tests. Afterwards the call with true is false again.
            manager.Stop();
        }
        Assert.False(manager.SimplyVerifyLicense(true));
    }

    /// <summary>
    /// State comes from type and days left. A monthly licence with 30 days is OK, with 5 days
    /// ExpireSoon, and a negative count is Expired. For a lifetime licence the day count matters
    /// too: 999 gives OK, 30 gives Unknown.
    /// </summary>
    [Theory]
    [InlineData("Month1", 30, "OK")]
    [InlineData("Month1", 5, "ExpireSoon")]
    [InlineData("Year1", -1, "Expired")]
    [InlineData("LifeTime", 999, "OK")]
    [InlineData("LifeTime", 30, "Unknown")]
    [InlineData("Unknown", 30, "Unknown")]
    public void LicenseState_FollowsTypeAndDaysLeft(string type, int days, string expected)
    {
        Assert.Equal(expected, new License { Product = Product.DivDelta, LicenseType = Enum.Parse<LicenseType>(type), DaysToExpire = days }.LicenseState.ToString());
    }

    /// <summary>
    /// Licence text is the product followed by '-', then a type and a day count separated by '|'.
    /// An unknown type parses as Unknown without error. An unknown product gives a licence flagged
    /// Error with product None, type Unknown and 0 days. Text with only two parts gives null
    /// instead of a licence.
    /// </summary>
    [Theory]
    [InlineData("DivDelta-|Month1|30", "DivDelta", "Month1", 30, false)]
    [InlineData("TraderCop-|NoSuchType|40", "TraderCop", "Unknown", 40, false)]
    [InlineData("NoSuchProduct-|Month1|30", "None", "Unknown", 0, true)]
    public void License_IsReadFromItsText(string text, string product, string type, int days, bool error)
    {
        var license = License.FromString(text);
        Assert.Equal((product, type, days, error), (license.Product.ToString(), license.LicenseType.ToString(), license.DaysToExpire, license.Error));
        // ToString is checked only for licences without error, where it rebuilds the input with an
        // unreadable type written as Unknown.
        if (!error)
            Assert.Equal(text.Replace("NoSuchType", "Unknown"), license.ToString());
        Assert.Null(License.FromString("DivDelta-|Month1"));
    }

    /// <summary>
    /// Get answers NotFound for a product with no entry, including after Clear. A second Add for
    /// the same product is ignored, so the first state stays; AddOrUpdate replaces it.
    /// </summary>
    [Fact]
    public void LicenseCache_KeepsOneStatePerProduct()
    {
        var cache = new LicenseCache();
        Assert.Equal(LicenseState.NotFound, cache.Get(Product.DivDelta));
        cache.Add(Product.DivDelta, LicenseState.Invalid);
        cache.Add(Product.DivDelta, LicenseState.OK);
        Assert.Equal(LicenseState.Invalid, cache.Get(Product.DivDelta));
        cache.AddOrUpdate(Product.DivDelta, LicenseState.Expired);
        Assert.Equal(LicenseState.Expired, cache.Get(Product.DivDelta));
        cache.Clear();
        Assert.Equal(LicenseState.NotFound, cache.Get(Product.DivDelta));
    }

    /// <summary>
    /// A product sent twice is removed altogether, neither entry kept, while the other product
    /// stays. With -2 days that one reads Expired.
    /// </summary>
    [Fact]
    public void Licenses_DropAProductSentTwice()
    {
        var licenses = new Licenses();
        licenses.AddLicense(Product.DivDelta, LicenseType.Month1, -2);
        licenses.AddLicense(Product.SyroVex, LicenseType.Month1, -2);
        licenses.AddLicense(Product.DivDelta, LicenseType.Year1, -3);
        licenses.CheckDuplicateLicences();
        Assert.Null(licenses[Product.DivDelta]);
        Assert.Equal(1, licenses.Count);
        Assert.Equal(LicenseState.Expired, licenses[Product.SyroVex].LicenseState);
    }

    // The magical word carries the four numbers that set the key; a reader rebuilds the same key from it.
    [Theory]
    [InlineData(3, 5, 2, 40)]
    [InlineData(20, 24, 15, 70)]
    [InlineData(0, 0, 0, 7)]
    [InlineData(12, 12, 10, 61)]
    public void Security_KeyIsRebuiltFromTheMagicalWord(int m1, int m2, int m3, int m4)
    {
        const string text = "Bf3iKn07gM";
        // Encode with true puts the magical word in front of the encoded text. The reading
        // constructor splits it off and hands back the remainder in rest, which must equal a plain
        // Encode with the rebuilt key.
        string sent = new Security(m1, m2, m3, m4).Encode(text, true);
        var reader = new Security(sent, out string rest);
        Assert.Equal((m1, m2, m3, m4), (reader.MagicNumber1, reader.MagicNumber2, reader.MagicNumber3, reader.MagicNumber4));
        Assert.Equal(reader.Encode(text), rest);
        // A fixed pair pins one concrete encoding both ways, so a change that still round-trips
        // but alters the output fails here.
        Assert.Equal("DFIL", new Security(0, 0, 0, 26).Encode("1B2G"));
        Assert.Equal("1B2G", new Security(0, 0, 0, 26).Decode("DFIL"));
    }

    // Encoded indexes such as 30 or 40 hold a '0' that decoding must keep.
    [Theory]
    [InlineData(6, 2, 9, 57, "Thf4Fn7YJBoTdmUU49Gg0G0JW2QUo6")]
    [InlineData(24, 21, 15, 16, "0Y9nFhT0a5pG787odQkhWVl3ka50X7")]
    public void Security_DecodeGivesBackTheEncodedText(int m1, int m2, int m3, int m4, string text)
    {
        var security = new Security(m1, m2, m3, m4);
        // Decode(Encode(x)) must give back x exactly, character for character.
        Assert.Equal(text, security.Decode(security.Encode(text)));
    }

    // The first load writes the defaults and tells no one; a load of the saved file brings its values back
    // into the same instance and raises Loaded.
    [Fact]
    public void Settings_AreSavedToTheirFileAndLoadedBack()
    {
        // Settings is a singleton and its file path is built from the settings folder and the file
        // name. Deleting the file first makes the next load take the no-file path.
        var settings = Settings.Instance;
        var file = VariousUtil.GetPath(Constants.Path_Settings, Constants.Settings_FileName);
        File.Delete(file);
        // The handler only counts Loaded raises. It is removed in finally so later tests of the
        // singleton do not keep incrementing this local.
        int loaded = 0;
        SettingsLoaded count = () => loaded++;
        settings.Loaded += count;
        try
        {
            settings.LoadFromXml();
            Assert.True(File.Exists(file));
            Assert.Equal(0, loaded);
            (settings.CustomLevelsAutoReloadInterval, settings.CustomLevels.Caption, settings.CustomLevels.ZoneRangeUpper, settings.CustomLevels.Alert.Message) = (15, "Level", 4, "crossed");
            (settings.Alert.EmailAddress, settings.CustomLevels.Alert.EmailAddress, settings.CustomLevels.Alert.EmailSubject) = ("me@example.com", "levels@example.com", "Level crossed");
            settings.SaveToXml();
            (settings.CustomLevelsAutoReloadInterval, settings.CustomLevels.Caption, settings.CustomLevels.ZoneRangeUpper, settings.CustomLevels.Alert.Message) = (0, "", 0, "");
            (settings.Alert.EmailAddress, settings.CustomLevels.Alert.EmailAddress, settings.CustomLevels.Alert.EmailSubject) = ("", "", "");
            settings.LoadFromXml();
            Assert.Equal((15, "Level", 4, "crossed", 1), (settings.CustomLevelsAutoReloadInterval, settings.CustomLevels.Caption, settings.CustomLevels.ZoneRangeUpper, settings.CustomLevels.Alert.Message, loaded));
            Assert.Equal(("me@example.com", "levels@example.com", "Level crossed"), (settings.Alert.EmailAddress, settings.CustomLevels.Alert.EmailAddress, settings.CustomLevels.Alert.EmailSubject));
        }
        finally
        {
            // Handler, values and file are all undone so the next test of the shared settings
            // starts with nothing saved.
            settings.Loaded -= count;
            (settings.CustomLevelsAutoReloadInterval, settings.CustomLevels.Caption, settings.CustomLevels.ZoneRangeUpper, settings.CustomLevels.Alert.Message) = (0, null, 0, null);
            (settings.Alert.EmailAddress, settings.CustomLevels.Alert.EmailAddress, settings.CustomLevels.Alert.EmailSubject) = (null, null, null);
            File.Delete(file);
        }
    }

    // A feature is on while its file lies in the features folder; the lines of the file switch on the details
    // the feature allows (trimmed, any case), a feature that allows none has them all.
    [Fact]
    public void Features_FollowTheirFilesAndTheDetailsNamedInThem()
    {
        var features = Features.Instance;
        // FeaturesDir and UpdateStatus are private and are reached by reflection. UpdateStatus is
        // the rescan that turns the folder's current files into feature states, so it must run
        // after every file change.
        var dir = (string)typeof(Features).GetField("FeaturesDir", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        void Update() => typeof(Features).GetMethod("UpdateStatus", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(features, null);
        Directory.CreateDirectory(dir);
        try
        {
            // The Log lines show trimming and case ("  REALTIME"), and show that an unknown line
            // ("nonsense") is skipped without turning the others off. The empty third file gives
            // that feature every detail.
            File.WriteAllLines(Path.Combine(dir, "Log"), new[] { "  REALTIME", "session", "nonsense" });
            File.WriteAllLines(Path.Combine(dir, "Chart"), new[] { "info", "realtime" });
            File.WriteAllText(Path.Combine(dir, "SyroVex"), "");
            Update();
            // Turning on Log's realtime detail also sets the logger's Realtime flag, and removing
            // the file clears it, so the scan drives the logger singleton.
            Assert.Equal((true, true, false, true), (features.Log.HasDetail(Features.FeatureDetail.Realtime), features.Log.HasDetail(Features.FeatureDetail.Session), features.Log.HasDetail(Features.FeatureDetail.Mail), Logger.Instance.Realtime));
            Assert.Equal((true, false), (features.Chart.HasDetail(Features.FeatureDetail.Info), features.Chart.HasDetail(Features.FeatureDetail.Realtime)));
            // A feature with no file answers false even for None.
            Assert.Equal((true, false), (features.SyroVex.HasDetail(Features.FeatureDetail.Mail), features.DivDelta.HasDetail(Features.FeatureDetail.None)));
            File.Delete(Path.Combine(dir, "Log"));
            Update();
            Assert.Equal((false, false), (features.Log.HasDetail(Features.FeatureDetail.None), Logger.Instance.Realtime));
        }
        finally
        {
            // The folder is removed and the scan rerun, so the features singleton and the logger
            // go back to the no-files state for later tests.
            Directory.Delete(dir, true);
            Update();
        }
    }

    // The licence server's "vrs" variable against this build's number (yyMMddHHmm of its link time).
    [Theory]
    [InlineData(null, false)]
    [InlineData(2101011201, true)]
    [InlineData(2101011200, false)]
    [InlineData(2012311200, false)]
    public void NewVersion_IsReportedWhenTheServersVersionIsNewerThanTheBuild(int? served, bool expected)
    {
        var build = typeof(EVDELIX.Common.Version).GetField("buildNumber", BindingFlags.NonPublic | BindingFlags.Static);
        // The private static build number is set to 2101011200. The served value must be strictly
        // greater: 2101011201, one minute later, reports true. An equal or older value reports
        // false, as does a missing variable.
        build.SetValue(null, 2101011200L);
        if (served != null)
            EvdelixVariables.Instance.Variables["vrs"] = served.Value;
        try
        {
            Assert.Equal(expected, VariousUtil.IsNewVersionAvailable());
        }
        finally
        {
            // The variable is removed and the build number zeroed, so the shared variables and
            // version do not leak into other tests.
            EvdelixVariables.Instance.Variables.TryRemove("vrs", out _);
            build.SetValue(null, 0L);
        }
    }

    [Fact]
    public void Request_SendsOnlyTheFieldsItHas()
    {
        // HTTPParameters emits only fields that are set, each as &name=value with '|' left as it
        // is. Once a ticket is set it comes before command and data.
        var parameters = new APIParameters(null) { Command = "GetVariables", Data = "a|b" };
        Assert.Equal("&command=GetVariables&data=a|b", parameters.HTTPParameters);
        parameters.Ticket = "t1";
        Assert.Equal("&ticket=t1&command=GetVariables&data=a|b", parameters.HTTPParameters);
        var engine = new APIEngine();
        // A new engine's address matches the value set in the static constructor.
        Assert.Equal("http://127.0.0.1:9/api", engine.ServerAddress);
        // Requesting an authorized command on a fresh engine throws exactly Exception (Throws
        // rejects subclasses). CurrentRequest stays null, so the failed NewRequest leaves no
        // half-built request.
        Assert.Throws<Exception>(() => engine.NewRequest(APICommands.AuthorizedCommands.GetUserLicenses, new[] { "x" }));
        Assert.Null(engine.CurrentRequest);
    }
}
