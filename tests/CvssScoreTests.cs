/*
 * Parses CVSS 2, 3.x and 4.0 vector strings and checks the base score, severity and version, and
 * that ToString returns the input text unchanged. Other tests cover half-up rounding in version 4
 * and the changed-scope cap in version 3. The rest check zero-impact and sub-one severities,
 * rejection of repeated, missing or malformed metrics, and TryFormat's behaviour when the buffer
 * is too small.
 */
namespace Privobex.Security.Scoring.Tests;

public class CvssScoreTests
{
    /// <summary>
    /// The version 2 vector carries no prefix yet reports version 2; all-high impacts give 9.8
    /// Critical in 3.1 and 9.3 Critical in 4.0.
    /// </summary>
    [Theory]
    [InlineData("CVSS:3.1/AV:N/AC:L/PR:N/UI:N/S:U/C:H/I:H/A:H", 9.8, "Critical", 3.1)]
    [InlineData("AV:N/AC:L/Au:N/C:P/I:P/A:P", 7.5, "High", 2)]
    [InlineData("CVSS:4.0/AV:N/AC:L/AT:N/PR:N/UI:N/VC:H/VI:H/VA:H/SC:N/SI:N/SA:N", 9.3, "Critical", 4.0)]
    public void VectorScoresAndFormatsBack(string vector, decimal baseScore, string severity, decimal version)
    {
        var score = CvssScore.Parse(vector);

        Assert.Equal(baseScore, score.BaseScore);
        Assert.Equal(severity, score.BaseSeverity);
        Assert.Equal(version, score.Version);
        Assert.Equal(vector, score.ToString());
    }

    [Fact]
    public void Cvss4ScoreRoundsHalfUp()
    {
        // Computes 7.85 exactly; the standard rounds half up.
        var score = CvssScore.Parse("CVSS:4.0/AV:N/AC:L/AT:N/PR:N/UI:N/VC:L/VI:L/VA:L/SC:H/SI:H/SA:L");

        Assert.Equal(7.9m, score.BaseScore);
    }

    [Fact]
    public void TextThatIsNoVectorIsRejected()
    {
        // An incomplete vector makes TryParse return false but makes Parse throw FormatException.
        Assert.False(CvssScore.TryParse("CVSS:3.1/AV:N", out _));
        Assert.Throws<FormatException>(() => CvssScore.Parse("CVSS:3.1/AV:N"));
    }

    [Fact]
    public void Cvss3ChangedScopeIsCappedAtTen()
    {
        // With scope changed and all impacts high, the uncapped sum exceeds 10, so exactly 10.0 is
        // expected.
        Assert.Equal(10.0m, CvssScore.Parse("CVSS:3.1/AV:N/AC:L/PR:N/UI:N/S:C/C:H/I:H/A:H").BaseScore);
    }

    [Fact]
    public void Cvss30PrefixKeepsItsMinorVersion()
    {
        // The "CVSS:3.0" prefix must survive both the Version property and formatting, not be
        // raised to 3.1.
        var score = CvssScore.Parse("CVSS:3.0/AV:L/AC:H/PR:L/UI:R/S:U/C:L/I:N/A:N");

        Assert.Equal(3.0m, score.Version);
        Assert.Equal("CVSS:3.0/AV:L/AC:H/PR:L/UI:R/S:U/C:L/I:N/A:N", score.ToString());
    }

    /// <summary>
    /// No impact scores 0 in every version, but version 2 names that severity "Low" while versions
    /// 3 and 4 name it "None".
    /// </summary>
    [Theory]
    [InlineData("CVSS:3.1/AV:N/AC:L/PR:N/UI:N/S:U/C:N/I:N/A:N", "None")]
    [InlineData("CVSS:3.1/AV:N/AC:L/PR:N/UI:N/S:C/C:N/I:N/A:N", "None")]
    [InlineData("AV:N/AC:L/Au:N/C:N/I:N/A:N", "Low")]
    [InlineData("CVSS:4.0/AV:N/AC:L/AT:N/PR:N/UI:N/VC:N/VI:N/VA:N/SC:N/SI:N/SA:N", "None")]
    public void NoImpactScoresZero(string vector, string severity)
    {
        var score = CvssScore.Parse(vector);

        Assert.Equal(0m, score.BaseScore);
        Assert.Equal(severity, score.BaseSeverity);
    }

    [Fact]
    public void ScoresUnderOneAreLow()
    {
        // A score of 0.5 falls in the Low band for both versions 3 and 4.
        Assert.Equal("Low", CvssVectors.CVSS4.GetQualitativeSeverity(0.5m));
        Assert.Equal("Low", Cvss3.CVSS3.GetQualitativeSeverity(0.5m));
    }

    [Theory]
    [InlineData("CVSS:3.1/AV:N/AV:N/AC:L/PR:N/UI:N/S:U/C:H/I:H/A:H")]
    [InlineData("CVSS:3.1/AV:N/AC:L/PR:N/UI:N/S:U/C:H/I:H")]
    [InlineData("CVSS:3.1/AV:X/AC:L/PR:N/UI:N/S:U/C:H/I:H/A:H")]
    [InlineData("CVSS:3.1/AV:N/AC:L/PR:N/UI:N/S:U/C:H/I:HA:H")]
    [InlineData("AV:N/AC:L/Au:N/C:P/C:P/I:P/A:P")]
    [InlineData("AV:N/AC:L/Au:N/C:P/I:P")]
    [InlineData("CVSS:2.0/AV:N/AC:L/Au:N/C:P/I:P/A:P")]
    [InlineData("CVSS:4.0/AV:N/AC:L/AT:N/PR:N/UI:N/VC:H/VI:H/VA:H/SC:N/SI:N")]
    [InlineData("CVSS:4.0/AV:N/AC:L/AT:N/PR:N/UI:N/VC:H/VI:H/VA:H/SC:N/SI:N/SA:N/E:A/E:A")]
    public void RepeatedMissingOrBadMetricsAreRejected(string vector)
    {
        Assert.False(CvssScore.TryParse(vector, out _));
    }

    [Fact]
    public void Cvss4SupplementalMetricsAreFormattedAgain()
    {
        const string vector = "CVSS:4.0/AV:N/AC:L/AT:N/PR:N/UI:N/VC:H/VI:H/VA:H/SC:N/SI:N/SA:N/E:A/AU:Y";
        var score = CvssScore.Parse(vector);

        // The supplemental E and AU metrics survive formatting and leave the base score at the 9.3
        // of the same vector without them.
        Assert.Equal(vector, score.ToString());
        Assert.Equal(9.3m, score.BaseScore);
    }

    [Theory]
    [InlineData("AV:N/AC:L/Au:N/C:P/I:P/A:P")]
    [InlineData("CVSS:3.1/AV:N/AC:L/PR:N/UI:N/S:U/C:H/I:H/A:H")]
    [InlineData("CVSS:4.0/AV:P/AC:H/AT:P/PR:H/UI:A/VC:L/VI:N/VA:H/SC:L/SI:H/SA:N/R:I")]
    public void TryFormatWritesTheVectorOnlyWhenItFits(string vector)
    {
        var score = CvssScore.Parse(vector);
        // A buffer of 100 characters holds every vector in these rows.
        var buffer = new char[100];

        Assert.True(score.TryFormat(buffer, out var written, default, null));
        Assert.Equal(vector, new string(buffer, 0, written));
        // A buffer one character short must fail with zero written, so no partial vector is left
        // behind.
        Assert.False(score.TryFormat(buffer.AsSpan(0, vector.Length - 1), out written, default, null));
        Assert.Equal(0, written);
    }
}
