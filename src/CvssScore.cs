/*
 * Wraps a parsed CVSS vector together with a base score behind one abstract type, so callers can
 * read the common metrics without knowing the CVSS version. The abstract CvssScore holds the base
 * score and exposes the metrics as abstract properties. The sealed generic CvssScore<TVector>
 * fills them in by forwarding to its vector struct. Parsing tries CVSS3, then CVSS2, then CVSS4,
 * and wraps the first vector that parses.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Privobex.Security.Scoring.CvssVectors;
using Privobex.Security.Scoring.Metrics;

namespace Privobex.Security.Scoring;

/// <summary>
/// Represents a CVSS vector and its score.
/// </summary>
public abstract class CvssScore : ISpanFormattable, ISpanParsable<CvssScore>, ICvssCommonMetrics
{
    public abstract string BaseSeverity { get; }
    public abstract decimal Version { get; }
    public abstract AttackVectorMetric AttackVector { get; }
    public abstract Metric PrivilegesRequired { get; }
    public abstract AttackComplexityMetric AttackComplexity { get; }
    public abstract UserInteractionMetric UserInteraction { get; }
    public abstract ScopeMetric Scope { get; }
    public abstract Metric Availability { get; }
    public abstract Metric Integrity { get; }
    public abstract Metric Confidentiality { get; }

    public abstract override string ToString();
    public abstract bool TryFormat(Span<char> destination, out int charsWritten, ReadOnlySpan<char> format, IFormatProvider? provider);

    /// <summary>
    /// The constructor is private protected, so only derived classes in the same assembly can
    /// subclass, and BaseScore is fixed for the life of the instance.
    /// </summary>
    private protected CvssScore(decimal score) => this.BaseScore = score;

    public decimal BaseScore { get; }

    /// <summary>
    /// The format string and provider are ignored, so any format gives the same text as the
    /// abstract ToString.
    /// </summary>
    string IFormattable.ToString(string? format, IFormatProvider? formatProvider) => this.ToString();

    /// <summary>
    /// The provider is accepted only to fit the parsing interfaces and plays no part in the result.
    /// </summary>
    public static CvssScore Parse(ReadOnlySpan<char> s, IFormatProvider? provider = null)
    {
        if (TryParse(s, out var cvss))
            return cvss;

        throw new FormatException("Value is not a valid CVSS3.1, CVSS3.0, or CVSS2 vector.");
    }

    public static bool TryParse(ReadOnlySpan<char> s, [MaybeNullWhen(false)] out CvssScore result)
    {
        // Order matters: input accepted by more than one parser is wrapped as the first type that
        // accepts it, so CVSS3 wins over CVSS2 and CVSS4.
        if (CVSS3.TryParse(s, out var cvss3))
        {
            result = new CvssScore<CVSS3>(cvss3);
            return true;
        }

        if (CVSS2.TryParse(s, out var cvss2))
        {
            result = new CvssScore<CVSS2>(cvss2);
            return true;
        }

        if (CVSS4.TryParse(s, out var cvss4))
        {
            result = new CvssScore<CVSS4>(cvss4);
            return true;
        }

        result = null;
        return false;
    }
    /// <summary>
    /// A null string becomes an empty span through AsSpan, so null is passed to the span parsers
    /// rather than throwing here.
    /// </summary>
    public static bool TryParse([NotNullWhen(true)] string? s, [MaybeNullWhen(false)] out CvssScore result)
    {
        return TryParse(s.AsSpan(), out result);
    }
    static bool ISpanParsable<CvssScore>.TryParse(ReadOnlySpan<char> s, IFormatProvider? provider, [MaybeNullWhen(false)] out CvssScore result)
    {
        return TryParse(s, out result);
    }
    public static CvssScore Parse(string s, IFormatProvider? provider)
    {
        // Unlike the string TryParse, this overload rejects null with ArgumentNullException before
        // any vector parser runs.
        ArgumentNullException.ThrowIfNull(s);
        return Parse(s.AsSpan(), provider);
    }
    static bool IParsable<CvssScore>.TryParse([NotNullWhen(true)] string? s, IFormatProvider? provider, [MaybeNullWhen(false)] out CvssScore result)
    {
        return TryParse(s.AsSpan(), out result);
    }
}

public sealed partial class CvssScore<TVector> : CvssScore where TVector : struct, ICvssVector<TVector>
{
    /// <summary>
    /// Every metric property below reads from this vector, so the wrapper adds no state of its own
    /// beyond the base score.
    /// </summary>
    public TVector Vector { get; }

    public override decimal Version => Vector.Version;
    public override AttackVectorMetric AttackVector => Vector.AttackVector;
    public override Metric PrivilegesRequired => Vector.PrivilegesRequired;
    public override AttackComplexityMetric AttackComplexity => Vector.AttackComplexity;
    public override UserInteractionMetric UserInteraction => Vector.UserInteraction;
    public override ScopeMetric Scope => Vector.Scope;
    public override Metric Availability => Vector.Availability;
    public override Metric Integrity => Vector.Integrity;
    public override Metric Confidentiality => Vector.Confidentiality;

    /// <summary>
    /// Text and span formatting both come from the vector, so the wrapper itself adds nothing to
    /// the output.
    /// </summary>
    public override string ToString() => this.Vector.ToString();
    public override bool TryFormat(Span<char> destination, out int charsWritten, ReadOnlySpan<char> format, IFormatProvider? provider) 
        => this.Vector.TryFormat(destination, out charsWritten, format, provider);
}
