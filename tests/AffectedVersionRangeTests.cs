/*
 * Checks that version ranges, whether parsed from interval, operator, wildcard or empty text or
 * built by the factory methods, format back in three forms. The plain form uses interval notation,
 * "D" gives a described form with ≥, ≤ and "&", and "C" joins bounds with commas and alternatives
 * with bars. It also checks how member ranges are listed and that malformed operator text is
 * rejected.
 */
namespace Privobex.Security.Scoring.Tests;

public class AffectedVersionRangeTests
{
    /// <summary>
    /// Rows two and five show operator text normalised into interval notation. The last three rows
    /// show that "*", "(all)" and empty text all parse to the same every-version range.
    /// </summary>
    [Theory]
    [InlineData("[1.0,2.0)", "[1.0,2.0)", "≥ 1.0 & < 2.0", ">=1.0,<2.0")]
    [InlineData(">=1.0 <2.0", "[1.0,2.0)", "≥ 1.0 & < 2.0", ">=1.0,<2.0")]
    [InlineData("[1.0,2.0),3.0", "[1.0,2.0),3.0", "≥ 1.0 & < 2.0, 3.0", ">=1.0,<2.0|3.0")]
    [InlineData("(1.0,]", "(1.0,]", "> 1.0", ">1.0")]
    [InlineData("<=2.0", "[,2.0]", "≤ 2.0", "<=2.0")]
    [InlineData("*", "*", "(all)", "*")]
    [InlineData("(all)", "*", "(all)", "*")]
    [InlineData("", "*", "(all)", "*")]
    public void ParsedRangesFormatInEachForm(string text, string plain, string described, string commaSeparated)
    {
        var range = AffectedVersionRange.Parse(text);

        Assert.Equal(plain, range.ToString());
        Assert.Equal(described, range.ToString("D"));
        Assert.Equal(commaSeparated, range.ToString("C"));
        // Interpolation with no format gives the plain form and with ":D" gives the described
        // form, so both must agree with the ToString overloads.
        Assert.Equal($"{plain} {described}", $"{range} {range:D}");
    }

    [Fact]
    public void FactoriesBuildTheSameRanges()
    {
        Assert.Equal("1.0", AffectedVersionRange.Single("1.0").ToString());
        // A true flag makes the bound exclusive: Minimum("1.0", true) yields the open bracket in
        // "(1.0,]", and Range("1.0", false, "2.0", true) yields "[1.0,2.0)".
        Assert.Equal("(1.0,]", AffectedVersionRange.Minimum("1.0", true).ToString());
        Assert.Equal("[,2.0)", AffectedVersionRange.Maximum("2.0", true).ToString());
        Assert.Equal("[1.0,2.0)", AffectedVersionRange.Range("1.0", false, "2.0", true).ToString());
        // Empty bounds on both sides collapse to "*" rather than "[,]".
        Assert.Equal("*", AffectedVersionRange.Range("", true, "", true).ToString());
        Assert.Equal("1.0,[2.0,3.0)", AffectedVersionRange.Multiple(AffectedVersionRange.Single("1.0"), AffectedVersionRange.Range("2.0", false, "3.0", true)).ToString());
        // A single member formats as itself, and an empty Multiple equals All.
        Assert.Equal("1.0", AffectedVersionRange.Multiple(AffectedVersionRange.Single("1.0")).ToString());
        Assert.Equal(AffectedVersionRange.All, AffectedVersionRange.Multiple());
    }

    [Fact]
    public void VersionStringsListEachRange()
    {
        var range = AffectedVersionRange.Parse("[1.0,2.0), 3.0");

        // The parts come back in input order, and the space after the comma is dropped;
        // ToSingleVersionString returns only the first part.
        Assert.Equal(["[1.0,2.0)", "3.0"], range.GetAllVersionStrings());
        Assert.Equal("[1.0,2.0)", range.ToSingleVersionString());
        Assert.Equal(["*"], AffectedVersionRange.All.GetAllVersionStrings());
        Assert.Equal("*", AffectedVersionRange.All.ToSingleVersionString());
    }

    [Fact]
    public void ThreeOperatorsAreRejected()
    {
        Assert.Throws<ArgumentException>(() => AffectedVersionRange.Parse(">1 <2 <3"));
        Assert.False(TryParse<AffectedVersionRange>(">1 <2 <3", out _));
        // Mixing an operator with a bare version is rejected just like a third operator.
        Assert.False(TryParse<AffectedVersionRange>(">1 2", out _));
    }

    /// <summary>
    /// Calls the static IParsable TryParse through the generic constraint with a null provider, so
    /// the test covers the interface path as well as Parse.
    /// </summary>
    private static bool TryParse<T>(string s, out T result) where T : IParsable<T> => T.TryParse(s, null, out result!);
}
