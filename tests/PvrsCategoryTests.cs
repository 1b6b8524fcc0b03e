/*
 * Builds PVRS categories from a parsed CVSS score plus an optional risk profile, optional CWE
 * identifiers and an optional category-5 eligibility flag. The tests compare the default result
 * with that for an external, web-browser profile and show how each input raises or lowers the
 * category. Other cases check the category-5 ceiling, acceptable impacts being discounted except
 * where an impact is None, and a web weakness lowering the category only when a browser interface
 * is present.
 */
using Privobex.Security.Scoring.RiskProfiling;

namespace Privobex.Security.Scoring.Tests;

public class PvrsCategoryTests
{
    /// <summary>
    /// A caller's own profile.
    /// </summary>
    private sealed record Profile(NetworkExposure NetworkExposure, AccessInterface AccessInterface, RiskLevel AvailabilitySensitivity, RiskLevel IntegritySensitivity, RiskLevel ConfidentialitySensitivity) : IRiskProfile;

    /// <summary>
    /// Gives all three sensitivities the same level, with external exposure and a web-browser
    /// interface.
    /// </summary>
    private static Profile External(RiskLevel level) => new(NetworkExposure.External, AccessInterface.WebBrowser, level, level, level);

    private static int Category(string vector, IRiskProfile? profile = null, string[]? cwes = null, bool? category5Eligible = null)
        => new PvrsCategory(CvssScore.Parse(vector), profile, cwes, category5Eligible).Category;

    [Fact]
    public void DefaultProfileGivesInternalCategory()
    {
        Assert.Equal(3, Category("CVSS:3.1/AV:N/AC:L/PR:N/UI:N/S:U/C:H/I:H/A:H"));
    }

    /// <summary>
    /// Most rows rise by one under the external Disruptive profile. The row with low privileges
    /// rises by two, from 2 to 4, while the local, adjacent and attack-requirements-present rows
    /// stay unchanged.
    /// </summary>
    [Theory]
    [InlineData("CVSS:3.1/AV:N/AC:H/PR:N/UI:R/S:U/C:H/I:H/A:H", 2, 3)]
    [InlineData("CVSS:3.1/AV:N/AC:L/PR:L/UI:N/S:U/C:H/I:H/A:H", 2, 4)]
    [InlineData("CVSS:3.1/AV:L/AC:L/PR:N/UI:N/S:U/C:H/I:H/A:H", 2, 2)]
    [InlineData("CVSS:3.1/AV:N/AC:L/PR:N/UI:N/S:U/C:N/I:N/A:H", 1, 2)]
    [InlineData("CVSS:3.1/AV:A/AC:L/PR:H/UI:N/S:U/C:L/I:N/A:N", 1, 1)]
    [InlineData("CVSS:3.1/AV:N/AC:L/PR:N/UI:N/S:C/C:H/I:H/A:H", 4, 5)]
    [InlineData("AV:N/AC:L/Au:S/C:C/I:C/A:C", 2, 3)]
    [InlineData("AV:N/AC:L/Au:N/C:P/I:P/A:P", 2, 3)]
    [InlineData("CVSS:4.0/AV:N/AC:L/AT:P/PR:N/UI:N/VC:H/VI:H/VA:H/SC:H/SI:H/SA:H", 4, 4)]
    [InlineData("CVSS:4.0/AV:N/AC:L/AT:N/PR:N/UI:N/VC:H/VI:H/VA:H/SC:H/SI:H/SA:H", 4, 5)]
    public void VectorRulesAdjustBothScales(string vector, int internalCategory, int externalCategory)
    {
        Assert.Equal(internalCategory, Category(vector));
        Assert.Equal(externalCategory, Category(vector, External(RiskLevel.Disruptive)));
    }

    [Fact]
    public void Category5NeedsEligibility()
    {
        const string vector = "CVSS:3.1/AV:N/AC:L/PR:N/UI:N/S:C/C:H/I:H/A:H";

        // Only the changed-scope vector reaches 5, and only while eligibility is not set to false;
        // with scope unchanged the same profile stops at 4.
        Assert.Equal(5, Category(vector, External(RiskLevel.Unacceptable)));
        Assert.Equal(4, Category(vector, External(RiskLevel.Unacceptable), category5Eligible: false));
        Assert.Equal(4, Category("CVSS:3.1/AV:N/AC:L/PR:N/UI:N/S:U/C:H/I:H/A:H", External(RiskLevel.Unacceptable)));
    }

    [Fact]
    public void AcceptableImpactsLowerButNoneImpactsAreSkipped()
    {
        // Availability is Unacceptable but the vector has A:N, so only the acceptable
        // confidentiality and integrity impacts take effect, giving 2.
        var profile = new Profile(NetworkExposure.External, AccessInterface.WebBrowser, RiskLevel.Unacceptable, RiskLevel.Acceptable, RiskLevel.Acceptable);

        Assert.Equal(2, Category("CVSS:3.1/AV:N/AC:L/PR:N/UI:N/S:U/C:H/I:H/A:N", profile));
    }

    [Fact]
    public void WebWeaknessesLowerOnlyWithAnAccessInterface()
    {
        const string vector = "CVSS:3.1/AV:N/AC:L/PR:N/UI:N/S:U/C:H/I:H/A:H";

        // CWE-79 lowers the default result from 3 to 2, but a profile with AccessInterface.None
        // keeps it at 3.
        Assert.Equal(2, Category(vector, cwes: ["CWE-79"]));
        Assert.Equal(3, Category(vector, new Profile(NetworkExposure.Internal, AccessInterface.None, RiskLevel.Disruptive, RiskLevel.Disruptive, RiskLevel.Disruptive), ["CWE-79"]));
    }
}
