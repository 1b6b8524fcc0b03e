/*
 * Holds the eight base metrics of a CVSS 3.x vector plus its minor version, and converts between
 * that record and the text form "CVSS:3.x/AV:_/AC:_/PR:_/UI:_/S:_/C:_/I:_/A:_". TryParse walks the
 * text key by key into nullable locals and builds a value only once every metric was seen exactly
 * once; Parse wraps it with an exception. CalculateBaseScore looks each metric up in the nested
 * Constants weight tables, combines impact and exploitability, and rounds up to one decimal.
 * TryFormat fills the placeholder slots of a fixed template, and ToString builds the same text by
 * interpolation.
 */
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using Privobex.Security.Scoring.Metrics;

namespace Privobex.Security.Scoring.Cvss3;

/// <summary>
/// Represents a CVSS3 vector that can be formatted or parsed.
/// </summary>
public readonly record struct CVSS3 : ICvssVector<CVSS3>
{
    /// <summary>
    /// Weight tables read only by CalculateBaseScore; each Get maps an enum value to its weight and
    /// throws ArgumentOutOfRangeException for any value not listed.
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
                    _ => throw new ArgumentOutOfRangeException(nameof(metric)),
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
                    _ => throw new ArgumentOutOfRangeException(nameof(metric)),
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
            /// Privileges Required is the one weight that depends on Scope: None gives 0.85 under
            /// either scope, while Low is 0.62 unchanged versus 0.68 changed and High is 0.27
            /// versus 0.5.
            /// </summary>
            public static decimal Get(Metric metric, ScopeMetric scope)
            {
                return (metric, scope) switch
                {
                    (Metric.None, _) => None,
                    (Metric.Low, ScopeMetric.Unchanged) => LowUnchanged,
                    (Metric.Low, ScopeMetric.Changed) => LowChanged,
                    (Metric.High, ScopeMetric.Unchanged) => HighUnchanged,
                    (Metric.High, ScopeMetric.Changed) => HighChanged,
                    _ => throw new ArgumentOutOfRangeException(nameof(metric)),
                };
            }
        }

        public static class UserInteraction
        {
            public static readonly decimal None = 0.85m;
            public static readonly decimal Required = 0.62m;

            public static decimal Get(UserInteractionMetric metric)
            {
                return metric switch
                {
                    UserInteractionMetric.None => None,
                    UserInteractionMetric.Required => Required,
                    _ => throw new ArgumentOutOfRangeException(nameof(metric)),
                };
            }
        }

        public static class ConfidentialityIntegrityAvailability
        {
            /// <summary>
            /// A None weight of zero means a metric set to None adds nothing to the combined impact
            /// in CalculateBaseScore.
            /// </summary>
            public static readonly decimal None = 0m;
            public static readonly decimal Low = 0.22m;
            public static readonly decimal High = 0.56m;

            public static decimal Get(Metric metric)
            {
                return metric switch
                {
                    Metric.None => None,
                    Metric.Low => Low,
                    Metric.High => High,
                    _ => throw new ArgumentOutOfRangeException(nameof(metric)),
                };
            }
        }
    }

    /// <summary>
    /// Fixed 44-character layout whose '\0' characters are slots overwritten by TryFormat at
    /// indexes 12, 17, 22, 27, 31, 35, 39 and 43, while index 7 holds the minor version digit.
    /// Changing any key text shifts these indexes, so TryFormat must change with it.
    /// </summary>
    private const string TemplateVector = "CVSS:3.0/AV:" +
        "\0" +
        "/AC:" +
        "\0" +
        "/PR:" +
        "\0" +
        "/UI:" +
        "\0" +
        "/S:" +
        "\0" +
        "/C:" +
        "\0" +
        "/I:" +
        "\0" +
        "/A:" +
        "\0";

    /// <summary>
    /// This base implementation is technically Version 3.0, though, it is commonly used as 3.1 as well.
    /// </summary>
    public decimal Version => MinorVersion == 1 ? 3.1M : 3.0M;
    /// <summary>
    /// Each metric is stored as an enum; values set directly through init are only checked when
    /// scoring or formatting, where the Constants tables and Format overloads throw for unlisted
    /// values.
    /// </summary>
    public AttackVectorMetric AttackVector { get; init; }
    public AttackComplexityMetric AttackComplexity { get; init; }
    public Metric PrivilegesRequired { get; init; }
    public UserInteractionMetric UserInteraction { get; init; }
    public ScopeMetric Scope { get; init; }
    public Metric Confidentiality { get; init; }
    public Metric Integrity { get; init; }
    public Metric Availability { get; init; }
    /// <summary>
    /// Set by TryParse to 1 for a "CVSS:3.1/" prefix and 0 for "CVSS:3.0/"; both Version and the
    /// formatted prefix read it.
    /// </summary>
    public byte MinorVersion { get; init; }

    /// <summary>
    /// Turns the number into its digit character by offsetting from '0', so 1 becomes '1'.
    /// </summary>
    private char MinorVersionChar => (char)(MinorVersion + '0');

    /// <summary>
    /// Calculates the Base Score for this CVSS3 vector.
    /// </summary>
    /// <returns>The Base Score.</returns>
    public decimal CalculateBaseScore()
    {
        decimal impactConfidentiality = Constants.ConfidentialityIntegrityAvailability.Get(this.Confidentiality);
        decimal impactIntegrity = Constants.ConfidentialityIntegrityAvailability.Get(this.Integrity);
        decimal impactAvailability = Constants.ConfidentialityIntegrityAvailability.Get(this.Availability);
        decimal impactConfidIntegAvailability = 1M - ((1M - impactConfidentiality) * (1M - impactIntegrity) * (1M - impactAvailability));

        // Unchanged scope scales linearly, Changed scope uses 7.52*(x-0.029) - 3.25*(x-0.02)^15,
        // which is negative when x is 0. For x = 0.914816 unchanged, 6.42*x = 5.87311872.
        decimal adjustedImpact = this.Scope == ScopeMetric.Unchanged ? 6.42M * impactConfidIntegAvailability : 7.52M * (impactConfidIntegAvailability - 0.029M) - 3.25M * Pow15(impactConfidIntegAvailability - 0.02M);

        // No impact gives a score of zero whatever the exploitability metrics are, and this also
        // catches the negative Changed-scope result.
        if (adjustedImpact <= 0M)
            return 0M;

        // Worked example for AV:N/AC:L/PR:N/UI:N: 8.22*0.85*0.77*0.85*0.85 = 3.887042775. PR is
        // looked up together with Scope because its weight differs by scope.
        decimal exploitability = 8.22M * Constants.AttackVector.Get(this.AttackVector) * Constants.AttackComplexity.Get(this.AttackComplexity) * Constants.PrivilegesRequired.Get(this.PrivilegesRequired, this.Scope) * Constants.UserInteraction.Get(this.UserInteraction);

        decimal baseScore = adjustedImpact + exploitability;
        // Changed scope raises the sum by 8% before the cap, so capping at 10 has to come after
        // this step.
        if (this.Scope == ScopeMetric.Changed)
            baseScore *= 1.08M;

        baseScore = Math.Min(baseScore, 10M);
        // Rounds up to one decimal, not to nearest: the example sum 5.87311872 + 3.887042775 =
        // 9.760161495 becomes ceil(97.60...) / 10 = 9.8.
        return Math.Ceiling(baseScore * 10M) / 10M;
    }

    /// <summary>
    /// Raises value to the 15th power by 14 repeated decimal multiplications; the odd exponent
    /// keeps the sign of a negative base.
    /// </summary>
    private static decimal Pow15(decimal value)
    {
        decimal r = value;
        for (int i = 0; i < 14; i++)
            r *= value;
        return r;
    }

    /// <summary>
    /// Parses a CVSS3 vector from the specified character span.
    /// </summary>
    /// <param name="s">The string to search.</param>
    /// <returns>The parsed CVSS3 vector.</returns>
    /// <exception cref="FormatException">The string is not a valid CVSS3 vector.</exception>
    public static CVSS3 Parse(ReadOnlySpan<char> s)
    {
        // Converts a false from TryParse into FormatException, so both entry points accept exactly
        // the same strings.
        if (TryParse(s, out var value))
            return value;
        throw new FormatException("Invalid CVSS3 vector string.");
    }

    /// <summary>
    /// Tries to parse a CVSS3 vector from the specified character span.
    /// </summary>
    /// <param name="s">The string to search.</param>
    /// <param name="value">The parsed CVSS3 vector, or <c>default</c> if the string is invalid.</param>
    /// <returns>True if the value could be parsed, false otherwise.</returns>
    public static bool TryParse(ReadOnlySpan<char> s, out CVSS3 value)
    {
        // Assigned first so every false return leaves value as default.
        value = default;

        byte minorVersion;
        if (s.StartsWith("CVSS:3.1/"))
            minorVersion = 1;
        else if (s.StartsWith("CVSS:3.0/"))
            minorVersion = 0;
        else
            return false;

        // Both accepted prefixes are nine characters long, so one length strips either.
        s = s["CVSS:3.1/".Length..];

        // Each metric starts null; the TryParseMetric overloads reject a second occurrence of a
        // key because its slot is already filled, and the check after the loop rejects any key
        // never seen.
        AttackVectorMetric? av = null;
        AttackComplexityMetric? ac = null;
        Metric? pr = null;
        UserInteractionMetric? ui = null;
        ScopeMetric? s_p = null;
        Metric? c = null;
        Metric? i = null;
        Metric? a = null;

        // Each pass consumes one "K:v" or "KK:v" pair and then a '/' separator; every key takes
        // exactly one value character, so "AV:NN" fails at the separator check.
        while (s.Length >= 3)
        {
            // A colon at index 1 marks a single-letter key (S, C, I, A) whose value sits at index
            // 2; other single letters of that shape fall through the switch and are skipped.
            if (s[1] == ':')
            {
                switch (s[0])
                {
                    case 'S':
                        if (!TryParseMetric(s[2], ref s_p))
                            return false;
                        break;

                    case 'C':
                        if (!TryParseMetric(s[2], ref c))
                            return false;
                        break;

                    case 'I':
                        if (!TryParseMetric(s[2], ref i))
                            return false;
                        break;

                    case 'A':
                        if (!TryParseMetric(s[2], ref a))
                            return false;
                        break;
                }

                s = s[3..];
            }
            else if (s[2] == ':' && s.Length >= 4)
            {
                // Matching the span against string constants compares the two characters without
                // allocating a string; unmatched two-letter keys are skipped like unmatched single
                // letters.
                switch (s[..2])
                {
                    case "AV":
                        if (!TryParseMetric(s[3], ref av))
                            return false;
                        break;

                    case "AC":
                        if (!TryParseMetric(s[3], ref ac))
                            return false;
                        break;

                    case "PR":
                        if (!TryParseMetric(s[3], ref pr))
                            return false;
                        break;

                    case "UI":
                        if (!TryParseMetric(s[3], ref ui))
                            return false;
                        break;
                }

                s = s[4..];
            }
            else
            {
                return false;
            }

            // An empty remainder right after a pair ends the loop normally; anything else left
            // over must start with a separator.
            if (s.IsEmpty)
                break;

            if (s[0] != '/')
                return false;

            s = s[1..];
        }

        // All eight metrics are required, so a vector missing any of them fails even when the text
        // itself is well formed.
        if (!av.HasValue || !ac.HasValue || !pr.HasValue || !ui.HasValue || !s_p.HasValue || !c.HasValue || !i.HasValue || !a.HasValue)
            return false;

        value = new CVSS3
        {
            AttackVector = av.Value,
            AttackComplexity = ac.Value,
            PrivilegesRequired = pr.Value,
            UserInteraction = ui.Value,
            Scope = s_p.Value,
            Confidentiality = c.Value,
            Integrity = i.Value,
            Availability = a.Value,
            MinorVersion = minorVersion
        };
        return true;
    }

    /// <summary>
    /// Each TryParseMetric overload fails when the slot is already set, which makes duplicate keys
    /// fail the whole parse, and returns false for any character outside its letter set.
    /// NotNullWhen tells the compiler the ref is non-null after a true result.
    /// </summary>
    private static bool TryParseMetric(char value, [NotNullWhen(true)] ref ScopeMetric? metric)
    {
        if (metric != null)
            return false;

        metric = value switch
        {
            'C' => ScopeMetric.Changed,
            'U' => ScopeMetric.Unchanged,
            _ => null,
        };

        return metric != null;
    }

    private static bool TryParseMetric(char value, [NotNullWhen(true)] ref Metric? metric)
    {
        if (metric != null)
            return false;

        metric = value switch
        {
            'L' => Metric.Low,
            'H' => Metric.High,
            'N' => Metric.None,
            _ => null,
        };

        return metric != null;
    }

    private static bool TryParseMetric(char value, [NotNullWhen(true)] ref AttackVectorMetric? metric)
    {
        if (metric != null)
            return false;

        metric = value switch
        {
            'P' => AttackVectorMetric.Physical,
            'L' => AttackVectorMetric.Local,
            'A' => AttackVectorMetric.Adjacent,
            'N' => AttackVectorMetric.Network,
            _ => null
        };

        return metric != null;
    }

    private static bool TryParseMetric(char s, [NotNullWhen(true)] ref AttackComplexityMetric? metric)
    {
        if (metric != null)
            return false;

        metric = s switch
        {
            'L' => AttackComplexityMetric.Low,
            'H' => AttackComplexityMetric.High,
            _ => null
        };

        return metric != null;
    }

    private static bool TryParseMetric(char s, [NotNullWhen(true)] ref UserInteractionMetric? metric)
    {
        if (metric != null)
            return false;

        metric = s switch
        {
            'N' => UserInteractionMetric.None,
            'R' => UserInteractionMetric.Required,
            _ => null
        };

        return metric != null;
    }

    /// <summary>
    /// The score is matched as it is, so 3.9 and 0.5 map to Low. Anything below 0 or above 10
    /// falls to "Unknown".
    /// </summary>
    public static string GetQualitativeSeverity(decimal score) => score switch
    {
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
        // TryCopyTo copies nothing and returns false when destination is shorter than the
        // 44-character template, so no characters are written in that case.
        if (!TemplateVector.TryCopyTo(destination))
        {
            charsWritten = 0;
            return false;
        }

        // Overwrites the '0' of "3.0" with the stored minor version digit, then fills each '\0'
        // slot with the metric's letter.
        destination[7] = MinorVersionChar;
        destination[12] = Format(this.AttackVector);
        destination[17] = Format(this.AttackComplexity);
        destination[22] = Format(this.PrivilegesRequired);
        destination[27] = Format(this.UserInteraction);
        destination[31] = Format(this.Scope);
        destination[35] = Format(this.Confidentiality);
        destination[39] = Format(this.Integrity);
        destination[43] = Format(this.Availability);

        // The output length always equals the template's 44 characters, since every value is a
        // single character.
        charsWritten = TemplateVector.Length;
        return true;
    }

    /// <inheritdoc/>
    public override string ToString() => $"CVSS:3.{MinorVersionChar}/AV:{Format(this.AttackVector)}/AC:{Format(this.AttackComplexity)}/PR:{Format(this.PrivilegesRequired)}/UI:{Format(this.UserInteraction)}/S:{Format(this.Scope)}/C:{Format(this.Confidentiality)}/I:{Format(this.Integrity)}/A:{Format(this.Availability)}";

    /// <summary>
    /// The Format overloads invert the TryParseMetric overloads using the same letters, so
    /// formatted text parses back to the same metrics; an unlisted enum value throws
    /// ArgumentOutOfRangeException from both TryFormat and ToString.
    /// </summary>
    private static char Format(Metric metric)
    {
        return metric switch
        {
            Metric.None => 'N',
            Metric.Low => 'L',
            Metric.High => 'H',
            _ => throw new ArgumentOutOfRangeException(nameof(metric))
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
            _ => throw new ArgumentOutOfRangeException(nameof(metric))
        };
    }

    private static char Format(AttackComplexityMetric metric)
    {
        return metric switch
        {
            AttackComplexityMetric.Low => 'L',
            AttackComplexityMetric.High => 'H',
            _ => throw new ArgumentOutOfRangeException(nameof(metric))
        };
    }

    private static char Format(UserInteractionMetric metric)
    {
        return metric switch
        {
            UserInteractionMetric.None => 'N',
            UserInteractionMetric.Required => 'R',
            _ => throw new ArgumentOutOfRangeException(nameof(metric))
        };
    }

    /// <summary>
    /// Scope is written as 'U' or 'C', the same letters TryParseMetric accepts after the S key.
    /// </summary>
    private static char Format(ScopeMetric metric)
    {
        return metric switch
        {
            ScopeMetric.Unchanged => 'U',
            ScopeMetric.Changed => 'C',
            _ => throw new ArgumentOutOfRangeException(nameof(metric)),
        };
    }
}
