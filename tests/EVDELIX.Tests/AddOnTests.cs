using System.Reflection;
using EVDELIX.Common;
using EVDELIX.Core.License;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.AddOns;
using Xunit;

// The add-on and its licence client. The licence API points at 127.0.0.1, where nothing listens.
public class AddOnTests
{
    static AddOnTests()
    {
        Environment.SetEnvironmentVariable("EVDELIX_API_URL", "http://127.0.0.1:9/api");
    }

    [Theory]
    [InlineData(LicenseType.Month1, 30, LicenseState.OK)]
    [InlineData(LicenseType.Month1, 5, LicenseState.ExpireSoon)]
    [InlineData(LicenseType.Year1, -1, LicenseState.Expired)]
    [InlineData(LicenseType.LifeTime, 999, LicenseState.OK)]
    [InlineData(LicenseType.LifeTime, 30, LicenseState.Unknown)]
    [InlineData(LicenseType.Unknown, 30, LicenseState.Unknown)]
    public void LicenseState_FollowsTypeAndDaysLeft(LicenseType type, int days, LicenseState expected)
    {
        Assert.Equal(expected, new License { Product = Product.DivDelta, LicenseType = type, DaysToExpire = days }.LicenseState);
    }

    [Theory]
    [InlineData("DivDelta-|Month1|30", Product.DivDelta, LicenseType.Month1, 30, false)]
    [InlineData("TraderCop-|NoSuchType|40", Product.TraderCop, LicenseType.Unknown, 40, false)]
    [InlineData("NoSuchProduct-|Month1|30", Product.None, LicenseType.Unknown, 0, true)]
    public void License_IsReadFromItsText(string text, Product product, LicenseType type, int days, bool error)
    {
        var license = License.FromString(text);
        Assert.Equal((product, type, days, error), (license.Product, license.LicenseType, license.DaysToExpire, license.Error));
        if (!error)
            Assert.Equal(text.Replace("NoSuchType", "Unknown"), license.ToString());
        Assert.Null(License.FromString("DivDelta-|Month1"));
    }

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
    public void Security_EncodedTextIsReadBackFromItsMagicalWord(int m1, int m2, int m3, int m4)
    {
        const string text = "Bf3iKn07gM";
        string sent = new Security(m1, m2, m3, m4).Encode(text, true);
        var reader = new Security(sent, out string rest);
        Assert.Equal((m1, m2, m3, m4), (reader.MagicNumber1, reader.MagicNumber2, reader.MagicNumber3, reader.MagicNumber4));
        Assert.NotEqual(text, rest);
        Assert.Equal(text, reader.Decode(rest));
    }

    [Fact]
    public void Request_SendsOnlyTheFieldsItHas()
    {
        var parameters = new APIParameters(null) { Command = "GetVariables", Data = "a|b" };
        Assert.Equal("&command=GetVariables&data=a|b", parameters.HTTPParameters);
        parameters.Ticket = "t1";
        Assert.Equal("&ticket=t1&command=GetVariables&data=a|b", parameters.HTTPParameters);
        var engine = new APIEngine();
        Assert.Equal("http://127.0.0.1:9/api", engine.ServerAddress);
        Assert.Throws<Exception>(() => engine.NewRequest(APICommands.AuthorizedCommands.GetUserLicenses, new[] { "x" }));
        Assert.Null(engine.CurrentRequest);
    }
}
