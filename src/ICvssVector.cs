using Privobex.Security.Scoring.Metrics;

namespace Privobex.Security.Scoring;

/// <summary>
/// Implemented by the CVSS2, CVSS3, etc. structs.
/// </summary>
public interface ICvssVector<TVector> : ICvssVector
    where TVector : struct, ICvssVector<TVector>
{
}

/// <summary>
/// Implemented by the CVSS2, CVSS3, etc. structs.
/// </summary>
public interface ICvssVector : ISpanFormattable, ICvssCommonMetrics
{
    /// <summary>
    /// Returns a serializable string representation of the vector.
    /// </summary>
    string ToString();
    /// <summary>
    /// Computes the numeric base score from the vector's metrics.
    /// </summary>
    decimal CalculateBaseScore();
    /// <summary>
    /// Formatting takes no format string; the ISpanFormattable overload below discards format and
    /// provider.
    /// </summary>
    bool TryFormat(Span<char> destination, out int charsWritten);
    string IFormattable.ToString(string? format, IFormatProvider? formatProvider) => this.ToString();
    bool ISpanFormattable.TryFormat(Span<char> destination, out int charsWritten, ReadOnlySpan<char> format, IFormatProvider? provider) => this.TryFormat(destination, out charsWritten);
    /// <summary>
    /// Static per vector type, so the severity label is chosen by version without an instance.
    /// </summary>
    static abstract string GetQualitativeSeverity(decimal score);
}
