/*
 * Holds a CVSS version 2 base vector as six enum fields, with parsing from text, formatting back
 * to text and base-score calculation. TryParse walks the span one token at a time and fills
 * nullable locals. It builds the struct only once all six are set, and Parse wraps it with an
 * exception. TryFormat fills a fixed template, and ToString uses interpolation; both rely on the
 * private Format overloads, which invert the TryParseMetric overloads. CalculateBaseScore pulls
 * decimal weights from the nested Constants classes. The explicit ICvssCommonMetrics members
 * translate the version 2 fields into the shared metric set.
 */
using System.Runtime.CompilerServices;
using Privobex.Security.Scoring.Metrics;

namespace Privobex.Security.Scoring.CvssVectors;

public readonly record struct CVSS2 : ICvssVector<CVSS2>, ICvssCommonMetrics
{
    /// <summary>
    /// Each '\0' marks a value slot that TryFormat overwrites at indexes 3, 8, 13, 17, 21 and 25,
    /// and the template is 26 characters long. Changing the surrounding text shifts those offsets,
    /// so TryFormat must change with it.
    /// </summary>
    private const string TemplateVector = "AV:\0/AC:\0/Au:\0/C:\0/I:\0/A:\0";

    public decimal Version => 2;

    public AccessVectorMetric AccessVector { get; init; }
    public AccessComplexityMetric AccessComplexity { get; init; }
    public AuthenticationMetric Authentication { get; init; }

    public Metric Confidentiality { get; init; }
    public Metric Integrity { get; init; }
    public Metric Availability { get; init; }

    /// <summary>
    /// Network and AdjacentNetwork map directly, and every other value, including Local, falls
    /// through to Local.
    /// </summary>
    AttackVectorMetric ICvssCommonMetrics.AttackVector => this.AccessVector switch
    {
        AccessVectorMetric.AdjacentNetwork => AttackVectorMetric.Adjacent,
        AccessVectorMetric.Network => AttackVectorMetric.Network,
        _ => AttackVectorMetric.Local
    };
    /// <summary>
    /// Only the None authentication value gives no required privileges; Single and Multiple both
    /// map to High.
    /// </summary>
    Metric ICvssCommonMetrics.PrivilegesRequired => this.Authentication == AuthenticationMetric.None ? Metric.None : Metric.High;
    /// <summary>
    /// Only Low complexity stays Low, so Medium and High both map to High.
    /// </summary>
    AttackComplexityMetric ICvssCommonMetrics.AttackComplexity => this.AccessComplexity == AccessComplexityMetric.Low ? AttackComplexityMetric.Low : AttackComplexityMetric.High;
    /// <summary>
    /// These two answers are fixed because the version 2 fields have nothing to derive them from.
    /// </summary>
    UserInteractionMetric ICvssCommonMetrics.UserInteraction => UserInteractionMetric.None;
    ScopeMetric ICvssCommonMetrics.Scope => ScopeMetric.Unchanged;

    public static CVSS2 Parse(ReadOnlySpan<char> s)
    {
        if (TryParse(s, out var value))
            return value;

        throw new FormatException("Invalid CVSS2 vector string.");
    }

    public static bool TryParse(ReadOnlySpan<char> s, out CVSS2 value)
    {
        value = default;
        if (s.StartsWith("CVSS:"))
            // this must be a CVSS3 or CVSS4 vector, which is structurally similar, so triggering this as a success could mistakenly mark it as a CVSS2 one
            return false;

        var remaining = s;

        AccessVectorMetric? accessVector = null;
        AccessComplexityMetric? accessComplexity = null;
        AuthenticationMetric? authentication = null;
        Metric? confidentiality = null;
        Metric? integrity = null;
        Metric? availability = null;

        // Each pass consumes one token, either a one-letter key ("C:P", three characters) or a
        // two-letter key ("AV:N", four characters), plus the slash after it.
        while (remaining.Length >= 3)
        {
            // One-letter keys are tested first, because a two-letter key such as "AC" has its
            // colon at index 2 and so falls to the next branch.
            if (remaining[1] == ':')
            {
                switch (remaining[0])
                {
                    // The when clause calls TryParseMetric for its side effect of storing into the
                    // ref local, so the case matches only when parsing fails. On success, or for a
                    // key not listed, the switch falls through and the token is still consumed.
                    case 'C' when !TryParseMetric(remaining[2], ref confidentiality): return false;
                    case 'I' when !TryParseMetric(remaining[2], ref integrity): return false;
                    case 'A' when !TryParseMetric(remaining[2], ref availability): return false;
                };
                remaining = remaining[3..];
            }
            else if (remaining[2] == ':' && remaining.Length >= 4)
            {
                switch (remaining[..2])
                {
                    case "AV" when !TryParseMetric(remaining[3], ref accessVector): return false;
                    case "AC" when !TryParseMetric(remaining[3], ref accessComplexity): return false;
                    case "Au" when !TryParseMetric(remaining[3], ref authentication): return false;
                };
                remaining = remaining[4..];
            }
            else
            {
                return false;
            }

            // A token must be followed by either the end of the input or a '/'. Anything else,
            // such as "AV:NX", fails here.
            if (!remaining.IsEmpty)
            {
                if (remaining[0] != '/')
                    return false;
                remaining = remaining[1..];
            }
        }

        // Each key fills its own local, so token order does not matter, and
        // "AC:L/AV:N/Au:N/C:N/I:N/A:N" parses the same as the usual order. A missing key leaves
        // its local null and the parse fails.
        if (accessVector is not null && accessComplexity is not null && authentication is not null
            && confidentiality is not null && integrity is not null && availability is not null)
        {
            value = new CVSS2
            {
                AccessVector = accessVector.GetValueOrDefault(),
                AccessComplexity = accessComplexity.GetValueOrDefault(),
                Authentication = authentication.GetValueOrDefault(),
                Confidentiality = confidentiality.GetValueOrDefault(),
                Integrity = integrity.GetValueOrDefault(),
                Availability = availability.GetValueOrDefault()
            };

            return true;
        }

        return false;
    }

    /// <summary>
    /// The cast truncates toward zero before the comparison, so 3.9 becomes 3 and gives "Low", 6.9
    /// gives "Medium", and 7.0 through 10.9 give "High".
    /// </summary>
    public static string GetQualitativeSeverity(decimal score)
    {
        return ((int)score) switch
        {
            < 0 => "Unknown",
            < 4 => "Low",
            < 7 => "Medium",
            <= 10 => "High",
            _ => "Unknown"
        };
    }

    /// <summary>
    /// Worked example for AV:N/AC:L/Au:N/C:P/I:P/A:P. Impact is 10.41 × (1 − 0.725³) =
    /// 6.44297671875, and exploitability is 20 × 1.0 × 0.71 × 0.704 = 9.9968. The formula gives
    /// (3.86578603125 + 3.99872 − 1.5) × 1.176 ≈ 7.4847, which rounds to 7.5.
    /// </summary>
    public decimal CalculateBaseScore()
    {
        var cvalue = Constants.ConfidentialityIntegrityAvailability.Get(this.Confidentiality);
        var ivalue = Constants.ConfidentialityIntegrityAvailability.Get(this.Integrity);
        var avalue = Constants.ConfidentialityIntegrityAvailability.Get(this.Availability);

        var impact = 10.41m * (1m - (1m - cvalue) * (1m - ivalue) * (1m - avalue));

        var exploitability = 20m * Constants.AccessVector.Get(this.AccessVector) * Constants.AccessComplexity.Get(this.AccessComplexity) * Constants.Authentication.Get(this.Authentication);

        var fImpact = impact == 0m ? 0m : 1.176m;

        // Math.Round on a decimal uses midpoint-to-even by default, so a raw 7.45 becomes 7.4, not
        // 7.5.
        return Math.Round(((0.6m * impact) + (0.4m * exploitability) - 1.5m) * fImpact, 1);
    }

    public bool TryFormat(Span<char> destination, out int charsWritten)
    {
        // TryCopyTo copies nothing when the destination is shorter than the template, so a failed
        // call leaves the destination untouched.
        if (!TemplateVector.TryCopyTo(destination))
        {
            charsWritten = 0;
            return false;
        }

        destination[3] = Format(this.AccessVector);
        destination[8] = Format(this.AccessComplexity);
        destination[13] = Format(this.Authentication);
        destination[17] = Format(this.Confidentiality);
        destination[21] = Format(this.Integrity);
        destination[25] = Format(this.Availability);
        charsWritten = CVSS2.TemplateVector.Length;
        return true;
    }

    /// <summary>
    /// This produces the same text as TryFormat. Format throws ArgumentOutOfRangeException if any
    /// field holds an undefined enum value.
    /// </summary>
    public override string ToString() => $"AV:{Format(this.AccessVector)}/AC:{Format(this.AccessComplexity)}/Au:{Format(this.Authentication)}/C:{Format(this.Confidentiality)}/I:{Format(this.Integrity)}/A:{Format(this.Availability)}";

    /// <summary>
    /// Each TryParseMetric overload returns false if its metric is already set, which rejects a
    /// repeated key such as "AV:N/AV:L". An unknown letter leaves the metric null, which also
    /// returns false.
    /// </summary>
    private static bool TryParseMetric(char value, ref AccessVectorMetric? metric)
    {
        if (metric is not null)
            return false;

        metric = value switch
        {
            'L' => AccessVectorMetric.Local,
            'A' => AccessVectorMetric.AdjacentNetwork,
            'N' => AccessVectorMetric.Network,
            _ => null
        };

        return metric is not null;
    }

    private static bool TryParseMetric(char value, ref AccessComplexityMetric? metric)
    {
        if (metric is not null)
            return false;

        metric = value switch
        {
            'H' => AccessComplexityMetric.High,
            'M' => AccessComplexityMetric.Medium,
            'L' => AccessComplexityMetric.Low,
            _ => null
        };

        return metric is not null;
    }

    private static bool TryParseMetric(char value, ref AuthenticationMetric? metric)
    {
        if (metric is not null)
            return false;

        metric = value switch
        {
            'M' => AuthenticationMetric.Multiple,
            'S' => AuthenticationMetric.Single,
            'N' => AuthenticationMetric.None,
            _ => null
        };

        return metric is not null;
    }

    /// <summary>
    /// The letters N, P and C map onto the shared Metric enum as None, Low and High. Constants
    /// treats Low as Partial and High as Complete.
    /// </summary>
    private static bool TryParseMetric(char value, ref Metric? metric)
    {
        if (metric is not null)
            return false;

        metric = value switch
        {
            'N' => Metric.None,
            'P' => Metric.Low,
            'C' => Metric.High,
            _ => null
        };

        return metric is not null;
    }


    /// <summary>
    /// The Format overloads are exact inverses of the TryParseMetric overloads, so ToString output
    /// parses back to an equal value.
    /// </summary>
    private static char Format(Metric metric) => metric switch
    {
        Metric.None => 'N',
        Metric.Low => 'P',
        Metric.High => 'C',
        _ => throw new ArgumentOutOfRangeException(nameof(metric))
    };

    private static char Format(AccessVectorMetric metric) => metric switch
    {
        AccessVectorMetric.Local => 'L',
        AccessVectorMetric.AdjacentNetwork => 'A',
        AccessVectorMetric.Network => 'N',
        _ => throw new ArgumentOutOfRangeException(nameof(metric))
    };

    private static char Format(AccessComplexityMetric metric) => metric switch
    {
        AccessComplexityMetric.High => 'H',
        AccessComplexityMetric.Medium => 'M',
        AccessComplexityMetric.Low => 'L',
        _ => throw new ArgumentOutOfRangeException(nameof(metric))
    };

    private static char Format(AuthenticationMetric metric) => metric switch
    {
        AuthenticationMetric.Multiple => 'M',
        AuthenticationMetric.Single => 'S',
        AuthenticationMetric.None => 'N',
        _ => throw new ArgumentOutOfRangeException(nameof(metric))
    };

    /// <summary>
    /// Decimal weights used by CalculateBaseScore. Each Get throws for an enum value outside the
    /// three it lists.
    /// </summary>
    private static class Constants
    {
        public static class AccessVector
        {
            public static decimal Get(AccessVectorMetric metric) => metric switch
            {
                AccessVectorMetric.Network => Network,
                AccessVectorMetric.AdjacentNetwork => AdjacentNetwork,
                AccessVectorMetric.Local => Local,
                _ => throw new ArgumentOutOfRangeException(nameof(metric))
            };

            public static readonly decimal Network = 1.0m;
            public static readonly decimal AdjacentNetwork = 0.646m;
            public static readonly decimal Local = 0.395m;
        }

        public static class AccessComplexity
        {
            public static decimal Get(AccessComplexityMetric metric) => metric switch
            {
                AccessComplexityMetric.Low => Low,
                AccessComplexityMetric.Medium => Medium,
                AccessComplexityMetric.High => High,
                _ => throw new ArgumentOutOfRangeException(nameof(metric))
            };

            public static readonly decimal Low = 0.71m;
            public static readonly decimal Medium = 0.61m;
            public static readonly decimal High = 0.35m;
        }

        public static class Authentication
        {
            public static decimal Get(AuthenticationMetric metric) => metric switch
            {
                AuthenticationMetric.Multiple => Multiple,
                AuthenticationMetric.Single => Single,
                AuthenticationMetric.None => None,
                _ => throw new ArgumentOutOfRangeException(nameof(metric))
            };

            public static readonly decimal Multiple = 0.45m;
            public static readonly decimal Single = 0.56m;
            public static readonly decimal None = 0.704m;
        }

        /// <summary>
        /// A None weight of 0 makes that component a factor of 1 in the impact product, so it adds
        /// nothing to the impact.
        /// </summary>
        public static class ConfidentialityIntegrityAvailability
        {
            public static decimal Get(Metric metric) => metric switch
            {
                Metric.None => None,
                Metric.Low => Partial,
                Metric.High => Complete,
                _ => throw new ArgumentOutOfRangeException(nameof(metric))
            };

            public static readonly decimal None = 0m;
            public static readonly decimal Partial = 0.275m;
            public static readonly decimal Complete = 0.66m;
        }
    }
}
