/*
 * Models a CVSS 3.0 or 3.1 base vector as an immutable value holding eight base metrics and a
 * minor version, and converts it to and from the compact "CVSS:3.x/AV:_/…" text. TryParse walks
 * the text one component at a time and fills nullable locals through the TryParseMetric overloads.
 * It builds a value only once every metric has been seen exactly once, and Parse turns a failure
 * into an exception. TryFormat and ToString go the other way through the Format overloads.
 * CalculateBaseScore maps each metric to a weight from the nested Constants classes and combines
 * them into a score from 0 to 10, which GetQualitativeSeverity turns into a rating label.
 */
using Privobex.Security.Scoring.Metrics;

namespace Privobex.Security.Scoring.CvssVectors;

/// <summary>Represents a CVSS v3.0/v3.1 vector.</summary>
public readonly record struct CVSS3 : ICvssVector<CVSS3>, ISpanFormattable, ICvssCommonMetrics
{
    /// <summary>
    /// Fixed 44-character layout. TryFormat copies it, then overwrites the minor-version digit at
    /// index 7 and each \0 placeholder at hard-coded offsets, so any change to this text must be
    /// matched by those indexes.
    /// </summary>
    private const string TemplateVector = "CVSS:3.0/AV:\0/AC:\0/PR:\0/UI:\0/S:\0/C:\0/I:\0/A:\0";

    /// <summary>Gets the CVSS version for this vector.</summary>
    public decimal Version => this.MinorVersion == 1 ? 3.1M : 3.0M;

    /// <inheritdoc/>
    public required AttackVectorMetric AttackVector { get; init; }

    /// <inheritdoc/>
    public required AttackComplexityMetric AttackComplexity { get; init; }

    /// <inheritdoc/>
    public required Metric PrivilegesRequired { get; init; }

    /// <inheritdoc/>
    public required UserInteractionMetric UserInteraction { get; init; }

    /// <inheritdoc/>
    public required ScopeMetric Scope { get; init; }

    /// <inheritdoc/>
    public required Metric Confidentiality { get; init; }

    /// <inheritdoc/>
    public required Metric Integrity { get; init; }

    /// <inheritdoc/>
    public required Metric Availability { get; init; }

    /// <summary>Gets the CVSS minor version for this vector.</summary>
    public required byte MinorVersion { get; init; }

    /// <summary>
    /// Adds the digit to '0' to get its character, so 1 becomes '1'; both TryFormat and ToString
    /// use it.
    /// </summary>
    private char MinorVersionChar => (char)(this.MinorVersion + '0');

    /// <inheritdoc/>
    public decimal CalculateBaseScore()
    {
        // https://www.first.org/cvss/v3.1/specification-document#CVSS-v3-1-Equations

        static decimal Pow15(decimal value)
        {
            // Starts at value and multiplies by it 14 more times, giving value to the 15th power
            // while staying in decimal.
            var result = value;
            for (int i = 0; i < 15 - 1; i++)
            {
                result *= value;
            }

            return result;
        }

        // Each weight is 0, 0.22 or 0.56, so iss below stays between 0 and 1 - 0.44³ = 0.914816,
        // the all-High case.
        var confidentialityImpact = Constants.ConfidentialityIntegrityAvailability.Get(this.Confidentiality);
        var integrityImpact = Constants.ConfidentialityIntegrityAvailability.Get(this.Integrity);
        var availabilityImpact = Constants.ConfidentialityIntegrityAvailability.Get(this.Availability);

        var iss = 1 - (1 - confidentialityImpact) * (1 - integrityImpact) * (1 - availabilityImpact);
        // For Unchanged scope, all High gives 6.42 × 0.914816 = 5.87311872. For Changed scope the
        // penalty term grows with iss through the 15th power.
        var impact = this.Scope == ScopeMetric.Unchanged
            ? 6.42M * iss
            : 7.52M * (iss - 0.029M) - 3.25M * Pow15(iss - 0.02M);

        // When all three impacts are None, Unchanged gives 0 and Changed gives a negative value
        // (7.52 × -0.029 plus a tiny term). Either way the score is 0 whatever the exploitability.
        if (impact <= 0)
            return 0;

        // The privileges weight also depends on Scope. For AV:N/AC:L/PR:N/UI:N this is 8.22 × 0.85
        // × 0.77 × 0.85 × 0.85 = 3.887042775.
        var exploitability = 8.22M
            * Constants.AttackVector.Get(this.AttackVector)
            * Constants.AttackComplexity.Get(this.AttackComplexity)
            * Constants.PrivilegesRequired.Get(this.PrivilegesRequired, this.Scope)
            * Constants.UserInteraction.Get(this.UserInteraction);

        // For the all-High, Unchanged example: 5.87311872 + 3.887042775 = 9.760161495.
        var baseScore = impact + exploitability;
        if (this.Scope == ScopeMetric.Changed)
            baseScore *= 1.08M;

        // The cap applies after the Changed multiplier. The same metrics with S:C reach about 10.7
        // and are clipped to 10.
        baseScore = Math.Min(baseScore, 10);

        static decimal Roundup(decimal value) => Math.Ceiling(value * 10) / 10;

        // Rounds up to one decimal place, so 9.760161495 becomes 9.8 and 10 stays 10.0.
        return Roundup(baseScore);
    }

    /// <summary>Parses a span of characters into a value.</summary>
    /// <param name="s">The span of characters to parse.</param>
    /// <returns>The result of parsing <paramref name="s"/>.</returns>
    /// <exception cref="FormatException"><paramref name="s"/> is not in a valid format.</exception>
    public static CVSS3 Parse(ReadOnlySpan<char> s)
    {
        // Any rejection in TryParse, such as a bad prefix, an unknown value, a duplicate or a
        // missing metric, surfaces here as one FormatException.
        if (!TryParse(s, out var value))
            throw new FormatException("Invalid CVSS3 vector string.");

        return value;
    }

    /// <summary>Tries to parse a span of characters into a value.</summary>
    /// <param name="s">The span of characters to parse.</param>
    /// <param name="value">When this method returns, contains the parsed value.</param>
    /// <returns><c>true</c> if parsing was successful; otherwise, <c>false</c>.</returns>
    public static bool TryParse(ReadOnlySpan<char> s, out CVSS3 value)
    {
        // The out parameter must be assigned on every false path, so it starts as the default
        // value.
        value = default;

        // 255 marks a string that starts with neither prefix. Only 0 and 1 pass the check below.
        var minorVersion = s.StartsWith("CVSS:3.1/".AsSpan())
            ? (byte)1
            : s.StartsWith("CVSS:3.0/".AsSpan())
            ? (byte)0
            : (byte)255;

        if (minorVersion > 1)
            return false;

        // Both prefixes are nine characters long, so slicing by the 3.1 prefix length works for
        // 3.0 as well.
        s = s["CVSS:3.1/".Length..];

        // Null means the metric has not been seen yet. The TryParseMetric overloads also use it to
        // reject a key that appears twice.
        AttackVectorMetric? av = default;
        AttackComplexityMetric? ac = default;
        Metric? pr = default;
        UserInteractionMetric? ui = default;
        ScopeMetric? s_ = default;
        Metric? c = default;
        Metric? i = default;
        Metric? a = default;

        // Each pass consumes one "K:V" or "KK:V" component plus its following slash. The value is
        // always a single character.
        while (s.Length >= 3)
        {
            if (s[1] == ':')
            {
                switch (s[0])
                {
                    case 'S' when !TryParseMetric(s[2], ref s_):
                        return false;
                    case 'C' when !TryParseMetric(s[2], ref c):
                        return false;
                    case 'I' when !TryParseMetric(s[2], ref i):
                        return false;
                    case 'A' when !TryParseMetric(s[2], ref a):
                        return false;
                }

                // Drops key, colon and value. A value longer than one character is then caught by
                // the slash check below.
                s = s[3..];
            }
            else if (s[2] == ':' && s.Length >= 4)
            {
                // The length test on the line above guarantees s[3] exists. Two-letter keys other
                // than AV, AC, PR and UI are skipped like unknown single-letter ones, while keys
                // of three or more letters fall to the else branch and fail.
                switch (s[..2])
                {
                    case var n when n.SequenceEqual("AV".AsSpan()) && !TryParseMetric(s[3], ref av):
                        return false;
                    case var n when n.SequenceEqual("AC".AsSpan()) && !TryParseMetric(s[3], ref ac):
                        return false;
                    case var n when n.SequenceEqual("PR".AsSpan()) && !TryParseMetric(s[3], ref pr):
                        return false;
                    case var n when n.SequenceEqual("UI".AsSpan()) && !TryParseMetric(s[3], ref ui):
                        return false;
                }

                s = s[4..];
            }
            else
            {
                return false;
            }

            // slice off next "/"
            if (!s.IsEmpty)
            {
                // Components must be separated by exactly one slash. "AV:NN" fails here because
                // the extra N is left where a slash should be.
                if (s[0] != '/')
                    return false;

                s = s[1..];
            }
        }

        // Every base metric is mandatory; a vector missing any one of the eight is rejected.
        if (av is null || ac is null || pr is null || ui is null || s_ is null || c is null || i is null || a is null)
            return false;

        // All eight values are known to be non-null here, so GetValueOrDefault returns the parsed
        // value.
        value = new()
        {
            AttackVector = av.GetValueOrDefault(),
            AttackComplexity = ac.GetValueOrDefault(),
            PrivilegesRequired = pr.GetValueOrDefault(),
            UserInteraction = ui.GetValueOrDefault(),
            Scope = s_.GetValueOrDefault(),
            Confidentiality = c.GetValueOrDefault(),
            Integrity = i.GetValueOrDefault(),
            Availability = a.GetValueOrDefault(),
            MinorVersion = minorVersion
        };

        return true;
    }

    /// <summary>
    /// Each overload follows the same rule: false if the metric was already set, which catches
    /// duplicates, and false if the character is not a known code, which leaves the metric null.
    /// </summary>
    static bool TryParseMetric(char value, ref ScopeMetric? metric)
    {
        if (metric is not null)
            return false;

        metric = value switch
        {
            'C' => ScopeMetric.Changed,
            'U' => ScopeMetric.Unchanged,
            _ => null
        };

        return metric is not null;
    }
    static bool TryParseMetric(char value, ref Metric? metric)
    {
        if (metric is not null)
            return false;

        metric = value switch
        {
            'H' => Metric.High,
            'L' => Metric.Low,
            'N' => Metric.None,
            _ => null
        };

        return metric is not null;
    }
    /// <summary>
    /// The codes mirror Format(AttackVectorMetric), so parsing and formatting round-trip.
    /// </summary>
    static bool TryParseMetric(char value, ref AttackVectorMetric? metric)
    {
        if (metric is not null)
            return false;

        metric = value switch
        {
            'P' => AttackVectorMetric.Physical,
            'L' => AttackVectorMetric.Local,
            'A' => AttackVectorMetric.Adjacent,
            'N' => AttackVectorMetric.Network,
            _ => null
        };

        return metric is not null;
    }
    /// <summary>
    /// Only L and H are valid for attack complexity. Any other character leaves the metric null and
    /// fails the parse.
    /// </summary>
    static bool TryParseMetric(char value, ref AttackComplexityMetric? metric)
    {
        if (metric is not null)
            return false;

        metric = value switch
        {
            'L' => AttackComplexityMetric.Low,
            'H' => AttackComplexityMetric.High,
            _ => null
        };

        return metric is not null;
    }
    /// <summary>
    /// R and N are the only accepted user-interaction codes.
    /// </summary>
    static bool TryParseMetric(char value, ref UserInteractionMetric? metric)
    {
        if (metric is not null)
            return false;

        metric = value switch
        {
            'R' => UserInteractionMetric.Required,
            'N' => UserInteractionMetric.None,
            _ => null
        };

        return metric is not null;
    }

    /// <summary>Converts the numeric score into a qualitative representation.</summary>
    /// <param name="score">Numeric score.</param>
    /// <returns>Qualitative score.</returns>
    public static string GetQualitativeSeverity(decimal score) => score switch
    {
        // 0.0	None
        // 0.1–3.9	Low
        // 4.0–6.9	Medium
        // 7.0–8.9	High
        // 9.0–10.0	Critical
        0 => "None",
        > 0 and < 4 => "Low",
        >= 4 and < 7 => "Medium",
        >= 7 and < 9 => "High",
        >= 9 and <= 10 => "Critical",
        _ => "Unknown"
    };

    /// <inheritdoc/>
    public bool TryFormat(Span<char> destination, out int charsWritten)
    {
        // TryCopyTo returns false without copying when destination is shorter than the
        // 44-character template.
        if (!TemplateVector.TryCopyTo(destination))
        {
            charsWritten = 0;
            return false;
        }

        // These offsets point at the placeholders in TemplateVector, e.g. 12 follows "AV:" and 43
        // follows the final "A:".
        destination[7] = this.MinorVersionChar;
        destination[12] = Format(this.AttackVector);
        destination[17] = Format(this.AttackComplexity);
        destination[22] = Format(this.PrivilegesRequired);
        destination[27] = Format(this.UserInteraction);
        destination[31] = Format(this.Scope);
        destination[35] = Format(this.Confidentiality);
        destination[39] = Format(this.Integrity);
        destination[43] = Format(this.Availability);

        // A successful call always writes exactly the template's 44 characters.
        charsWritten = TemplateVector.Length;
        return true;
    }

    /// <inheritdoc/>
    public override string ToString()
        => $"CVSS:3.{this.MinorVersionChar}/AV:{Format(this.AttackVector)}/AC:{Format(this.AttackComplexity)}/PR:{Format(this.PrivilegesRequired)}/UI:{Format(this.UserInteraction)}/S:{Format(this.Scope)}/C:{Format(this.Confidentiality)}/I:{Format(this.Integrity)}/A:{Format(this.Availability)}";

    /// <summary>
    /// The Format overloads are the inverse of the TryParseMetric overloads. They throw for any
    /// enum value outside the listed members, so both TryFormat and ToString throw for such a
    /// vector.
    /// </summary>
    private static char Format(Metric metric)
    {
        return metric switch
        {
            Metric.None => 'N',
            Metric.Low => 'L',
            Metric.High => 'H',
            _ => throw new ArgumentOutOfRangeException(nameof(metric)),
        };
    }
    private static char Format(AttackVectorMetric metric)
    {
        return metric switch
        {
            AttackVectorMetric.Physical => 'P',
            AttackVectorMetric.Local => 'L',
            AttackVectorMetric.Adjacent => 'A',
            AttackVectorMetric.Network => 'N',
            _ => throw new ArgumentOutOfRangeException(nameof(metric)),
        };
    }
    private static char Format(AttackComplexityMetric metric)
    {
        return metric switch
        {
            AttackComplexityMetric.Low => 'L',
            AttackComplexityMetric.High => 'H',
            _ => throw new ArgumentOutOfRangeException(nameof(metric)),
        };
    }
    private static char Format(UserInteractionMetric metric)
    {
        return metric switch
        {
            UserInteractionMetric.None => 'N',
            UserInteractionMetric.Required => 'R',
            _ => throw new ArgumentOutOfRangeException(nameof(metric)),
        };
    }
    private static char Format(ScopeMetric metric)
    {
        return metric switch
        {
            ScopeMetric.Unchanged => 'U',
            ScopeMetric.Changed => 'C',
            _ => throw new ArgumentOutOfRangeException(nameof(metric)),
        };
    }

    /// <summary>
    /// Metric weights used by CalculateBaseScore. Each Get method throws
    /// ArgumentOutOfRangeException for an unlisted enum value.
    /// </summary>
    private static class Constants
    {
        public static class AttackVector
        {
            public static readonly decimal Network = 0.85M;
            public static readonly decimal Adjacent = 0.62M;
            public static readonly decimal Local = 0.55M;
            public static readonly decimal Physical = 0.2M;

            public static decimal Get(AttackVectorMetric metric)
            {
                return metric switch
                {
                    AttackVectorMetric.Network => Network,
                    AttackVectorMetric.Adjacent => Adjacent,
                    AttackVectorMetric.Local => Local,
                    AttackVectorMetric.Physical => Physical,
                    _ => throw new ArgumentOutOfRangeException(nameof(metric))
                };
            }
        }

        public static class AttackComplexity
        {
            public static readonly decimal Low = 0.77M;
            public static readonly decimal High = 0.44M;

            public static decimal Get(AttackComplexityMetric metric)
            {
                return metric switch
                {
                    AttackComplexityMetric.Low => Low,
                    AttackComplexityMetric.High => High,
                    _ => throw new ArgumentOutOfRangeException(nameof(metric))
                };
            }
        }

        public static class PrivilegesRequired
        {
            public static readonly decimal None = 0.85M;
            public static readonly decimal LowUnchanged = 0.62M;
            public static readonly decimal LowChanged = 0.68M;
            public static readonly decimal HighUnchanged = 0.27M;
            public static readonly decimal HighChanged = 0.5M;

            /// <summary>
            /// Low and High privileges use a different weight depending on Scope, e.g. Low is 0.62
            /// when Unchanged and 0.68 when Changed. If Scope is neither value, no arm matches and
            /// the call throws.
            /// </summary>
            public static decimal Get(Metric metric, ScopeMetric scope)
            {
                return metric switch
                {
                    Metric.None => None,
                    Metric.Low when scope == ScopeMetric.Unchanged => LowUnchanged,
                    Metric.Low when scope == ScopeMetric.Changed => LowChanged,
                    Metric.High when scope == ScopeMetric.Unchanged => HighUnchanged,
                    Metric.High when scope == ScopeMetric.Changed => HighChanged,
                    _ => throw new ArgumentOutOfRangeException(nameof(metric))
                };
            }
        }

        public static class UserInteraction
        {
            public static readonly decimal None = 0.85M;
            public static readonly decimal Required = 0.62M;

            public static decimal Get(UserInteractionMetric metric)
            {
                return metric switch
                {
                    UserInteractionMetric.None => None,
                    UserInteractionMetric.Required => Required,
                    _ => throw new ArgumentOutOfRangeException(nameof(metric))
                };
            }
        }

        public static class ConfidentialityIntegrityAvailability
        {
            /// <summary>
            /// None contributes nothing to iss, so a vector with C:N/I:N/A:N always scores 0.
            /// </summary>
            public static readonly decimal None = 0.0M;
            public static readonly decimal Low = 0.22M;
            public static readonly decimal High = 0.56M;

            public static decimal Get(Metric metric)
            {
                return metric switch
                {
                    Metric.None => None,
                    Metric.Low => Low,
                    Metric.High => High,
                    _ => throw new ArgumentOutOfRangeException(nameof(metric))
                };
            }
        }
    }
}
