/*
 * Models a CVSS 4.0 vector as an immutable record struct. TryParse reads a "CVSS:4.0/" string into
 * eleven required base metrics and optional threat and supplemental metrics, and TryFormat and
 * ToString write the vector back in a fixed order. CalculateBaseScore sorts the base metrics into
 * six group levels with GetEquivalentClassVector and looks up the score of that class and of its
 * neighbour classes one level higher in GlobalLookup. It then lowers the class score by how far
 * the vector sits below the first matching candidate built from the Composed tables. Those tables
 * are parsed from string literals through the nested Eq*Vector types when the type is initialized.
 */
using System.Buffers;
using Privobex.Security.Scoring.Metrics;
namespace Privobex.Security.Scoring.CvssVectors;

public readonly partial record struct CVSS4 : ICvssVector<CVSS4>
{
    /// <summary>
    /// Fixed base part of every formatted vector, 63 characters long. Each \0 character is a
    /// placeholder that TryFormat overwrites. The value slots sit at index 12 and then every 5
    /// characters up to 62, one "/XX:v" segment each.
    /// </summary>
    private const string TemplateVector = "CVSS:4.0/AV:\0/AC:\0/AT:\0/PR:\0/UI:\0/VC:\0/VI:\0/VA:\0/SC:\0/SI:\0/SA:\0";

    /// <summary>
    /// Constant for this vector type; it is not read from the parsed string.
    /// </summary>
    public decimal Version => 4.0m;

    /// <summary>
    /// The eleven required base metrics must all be set in any object initializer. TryParse fails
    /// unless the vector string names each of them.
    /// </summary>
    public required AttackVectorMetric AttackVector { get; init; }
    public required AttackComplexityMetric AttackComplexity { get; init; }
    public required AttackRequirementsMetric AttackRequirements { get; init; }
    public required Metric PrivilegesRequired { get; init; }
    public required UserInteractionMetric UserInteraction { get; init; }
    public required Metric VulnerableSystemConfidentiality { get; init; }
    public required Metric VulnerableSystemIntegrity { get; init; }
    public required Metric VulnerableSystemAvailability { get; init; }
    public required Metric SubsequentSystemConfidentiality { get; init; }
    public required Metric SubsequentSystemIntegrity { get; init; }
    public required Metric SubsequentSystemAvailability { get; init; }

    /// <summary>
    /// Null means the metric is absent from the vector, and TryFormat then leaves its segment out.
    /// Scoring does not read this value from the vector; the class level Eq5 is fixed at 0.
    /// </summary>
    public ExploitMaturityMetric? ExploitMaturity { get; init; }

    /// <summary>
    /// Scoring treats a null requirement as High. TryParse never sets these three, so they only
    /// come from an initializer or from Create.
    /// </summary>
    public RequirementsMetric? ConfidentialityRequirements { get; init; }
    public RequirementsMetric? IntegrityRequirements { get; init; }
    public RequirementsMetric? AvailabilityRequirements { get; init; }

    public SafetyMetric? Safety { get; init; }

    public AutomatableMetric? Automatable { get; init; }
    public ProviderUrgencyMetric? ProviderUrgency { get; init; }
    public RecoveryMetric? Recovery { get; init; }
    public ValueDensityMetric? ValueDensity { get; init; }
    public VulnerabilityResponseEffortMetric? VulnerabilityResponseEffort { get; init; }

    /// <summary>
    /// Reports Changed only when all three subsequent-system impacts differ from None; e.g.
    /// SC:H/SI:L/SA:N gives Unchanged.
    /// </summary>
    ScopeMetric ICvssCommonMetrics.Scope
        => (SubsequentSystemAvailability is not Metric.None 
         && SubsequentSystemConfidentiality is not Metric.None
         && SubsequentSystemIntegrity is not Metric.None)
            ? ScopeMetric.Changed
            : ScopeMetric.Unchanged;

    /// <summary>
    /// Each of these three returns whichever of the subsequent and vulnerable values compares lower
    /// under the enum ordering, and the vulnerable one on a tie.
    /// </summary>
    Metric ICvssCommonMetrics.Availability => SubsequentSystemAvailability >= VulnerableSystemAvailability ? VulnerableSystemAvailability : SubsequentSystemAvailability;
    Metric ICvssCommonMetrics.Integrity => SubsequentSystemIntegrity >= VulnerableSystemIntegrity ? VulnerableSystemIntegrity : SubsequentSystemIntegrity;
    Metric ICvssCommonMetrics.Confidentiality => SubsequentSystemConfidentiality >= VulnerableSystemConfidentiality ? VulnerableSystemConfidentiality : SubsequentSystemConfidentiality;

    /// <summary>
    /// Takes the lookup score of this vector's class and measures how far the vector lies below a
    /// matching candidate in each group. It turns each group's distance into a share of the score
    /// drop to the neighbour class for that group, and subtracts the average share. The result is
    /// clamped to 0..10 and rounded to one decimal.
    /// </summary>
    public decimal CalculateBaseScore()
    {
        // if impact is 0 return 0
        if ((this.VulnerableSystemConfidentiality | this.VulnerableSystemIntegrity | this.VulnerableSystemAvailability
                | this.SubsequentSystemConfidentiality | this.SubsequentSystemIntegrity | this.SubsequentSystemAvailability) == Metric.None)
        {
            return 0m;
        }

        // Group levels for this vector; e.g.
        // AV:N/AC:L/AT:N/PR:N/UI:N/VC:H/VI:H/VA:H/SC:H/SI:H/SA:H gives Eq1..Eq6 = 0,0,0,1,0,0.
        var equivalentClassVector = this.GetEquivalentClassVector();

        // A missing lookup entry becomes 0 here, while missing neighbour entries further down stay
        // null and are left out of the average.
        var scoreMax = GlobalLookup.GetValue(equivalentClassVector).GetValueOrDefault();

        // Neighbour classes are one level higher in a single group; each neighbour's score bounds
        // how much can be subtracted for that group.
        var left = equivalentClassVector with { Eq1 = equivalentClassVector.Eq1 + 1 };
        var right = equivalentClassVector with { Eq2 = equivalentClassVector.Eq2 + 1 };
        // These start as Eq1 = 10 vectors. Each branch below replaces whichever of the three the
        // bottom-left score later reads, so the starting values are never looked up.
        var bottomLeft = new EquivalentClassVector { Eq1 = 10 };
        var bottomRight = new EquivalentClassVector { Eq1 = 10 };
        var middle = new EquivalentClassVector { Eq1 = 10 };
        // Eq3 and Eq6 share one neighbour. From 1/1 and 0/1 the code steps Eq3, and from 1/0 it
        // steps Eq6. From 0/0 it tries both steps separately and keeps the higher score.
        // Otherwise, which can only be Eq3 = 2 with Eq6 = 1, it steps both at once.
        if (equivalentClassVector.Eq3 == 1 && equivalentClassVector.Eq6 == 1)
        {
            bottomLeft = equivalentClassVector with { Eq3 = equivalentClassVector.Eq3 + 1 };
        }
        else if (equivalentClassVector.Eq3 == 0 && equivalentClassVector.Eq6 == 1)
        {
            bottomLeft = equivalentClassVector with { Eq3 = equivalentClassVector.Eq3 + 1 };
        }
        else if (equivalentClassVector.Eq3 == 1 && equivalentClassVector.Eq6 == 0)
        {
            bottomLeft = equivalentClassVector with { Eq6 = equivalentClassVector.Eq6 + 1 };
        }
        else if (equivalentClassVector.Eq3 == 0 && equivalentClassVector.Eq6 == 0)
        {
            bottomRight = equivalentClassVector with { Eq6 = equivalentClassVector.Eq6 + 1 };
            middle = equivalentClassVector with { Eq3 = equivalentClassVector.Eq3 + 1 };
        }
        else
        {
            bottomLeft = equivalentClassVector with { Eq3 = equivalentClassVector.Eq3 + 1, Eq6 = equivalentClassVector.Eq6 + 1 };
        }
        // The Eq4 and Eq5 neighbours are single steps, independent of the Eq3/Eq6 choice.
        var bottom = equivalentClassVector with { Eq4 = equivalentClassVector.Eq4 + 1 };
        var bottomMiddle = equivalentClassVector with { Eq5 = equivalentClassVector.Eq5 + 1 };

        // Any of these lookups may come back null; Sub then turns that neighbour's drop into null
        // as well.
        var scoreOfLeft = GlobalLookup.GetValue(left);
        var scoreOfRight = GlobalLookup.GetValue(right);
        // Max drops a null side, so a 0/0 class still gets a bottom-left score if either of its
        // two candidate neighbours has one.
        var scoreOfBottomLeft = equivalentClassVector is { Eq3: 0, Eq6: 0} ? Max(GlobalLookup.GetValue(bottomRight), GlobalLookup.GetValue(middle)) : GlobalLookup.GetValue(bottomLeft);
        var scoreOfBottom = GlobalLookup.GetValue(bottom);
        var scoreOfBottomMiddle = GlobalLookup.GetValue(bottomMiddle);

        #region

        // Builds the cross product of the candidate lists, indexing each table by the class
        // vector's entries 0 to 5. Eq3 and Eq6 together pick one Eq3Eq6Composed list. E.g. class
        // 0,0,0,1,0,0 yields exactly one candidate: AV:N/PR:N/UI:N, AC:L/AT:N,
        // VC:H/VI:H/VA:H/CR:H/IR:H/AR:H, SC:H/SI:H/SA:H, E:A.
        var equivalents = (from eq1 in Eq1Composed[equivalentClassVector[0]]
                           from eq2 in Eq2Composed[equivalentClassVector[1]]
                           from eq3eq6 in Eq3Eq6Composed[equivalentClassVector[2]][equivalentClassVector[5]]
                           from eq4 in Eq4Composed[equivalentClassVector[3]]
                           from eq5 in Eq5Composed[equivalentClassVector[4]]
                           select Create(eq1, eq2, eq3eq6, eq4, eq5)).ToList();

        // Each distance is this vector's level minus the candidate's, in steps of 0.1, where a
        // lower level is more severe. E.g. AV:L (0.2) against a candidate with AV:A (0.1) gives
        // 0.1.
        decimal distanceAV = 0, distancePR = 0, distanceUI = 0, distanceAC = 0, distanceAT = 0, distanceVC = 0, distanceVI = 0, distanceVA = 0, distanceSC = 0, distanceSI = 0, distanceSA = 0, distanceCR = 0, distanceIR = 0, distanceAR = 0;
        // Keeps the first candidate, in list order, for which no distance is negative, meaning
        // this vector is nowhere more severe than the candidate. The first negative distance
        // rejects the candidate and skips its remaining metrics.
        foreach (var cvss in equivalents)
        {
            distanceAV = GetMetricLevel_AV(this.AttackVector) - GetMetricLevel_AV(cvss.AttackVector);
            if (distanceAV < 0)
            {
                continue;
            }
            distancePR = GetMetricLevel_PR(this.PrivilegesRequired) - GetMetricLevel_PR(cvss.PrivilegesRequired);
            if (distancePR < 0)
            {
                continue;
            }
            distanceUI = GetMetricLevel_UI(this.UserInteraction) - GetMetricLevel_UI(cvss.UserInteraction);
            if (distanceUI < 0)
            {
                continue;
            }
            distanceAC = GetMetricLevel_AC(this.AttackComplexity) - GetMetricLevel_AC(cvss.AttackComplexity);
            if (distanceAC < 0)
            {
                continue;
            }
            distanceAT = GetMetricLevel_AT(this.AttackRequirements) - GetMetricLevel_AT(cvss.AttackRequirements);
            if (distanceAT < 0)
            {
                continue;
            }
            distanceVC = GetMetricLevel_VC_VI_VA(this.VulnerableSystemConfidentiality) - GetMetricLevel_VC_VI_VA(cvss.VulnerableSystemConfidentiality);
            if (distanceVC < 0)
            {
                continue;
            }
            distanceVI = GetMetricLevel_VC_VI_VA(this.VulnerableSystemIntegrity) - GetMetricLevel_VC_VI_VA(cvss.VulnerableSystemIntegrity);
            if (distanceVI < 0)
            {
                continue;
            }
            distanceVA = GetMetricLevel_VC_VI_VA(this.VulnerableSystemAvailability) - GetMetricLevel_VC_VI_VA(cvss.VulnerableSystemAvailability);
            if (distanceVA < 0)
            {
                continue;
            }
            distanceSC = GetMetricLevel_SC_SI_SA(this.SubsequentSystemConfidentiality) - GetMetricLevel_SC_SI_SA(cvss.SubsequentSystemConfidentiality);
            if (distanceSC < 0)
            {
                continue;
            }
            distanceSI = GetMetricLevel_SC_SI_SA(this.SubsequentSystemIntegrity) - GetMetricLevel_SC_SI_SA(cvss.SubsequentSystemIntegrity);
            if (distanceSI < 0)
            {
                continue;
            }
            distanceSA = GetMetricLevel_SC_SI_SA(this.SubsequentSystemAvailability) - GetMetricLevel_SC_SI_SA(cvss.SubsequentSystemAvailability);
            if (distanceSA < 0)
            {
                continue;
            }
            distanceCR = GetMetricLevel_CR_IR_AR(this.ConfidentialityRequirements ?? RequirementsMetric.High) - GetMetricLevel_CR_IR_AR(cvss.ConfidentialityRequirements ?? RequirementsMetric.High); // treat Not Defined as High
            if (distanceCR < 0)
            {
                continue;
            }
            distanceIR = GetMetricLevel_CR_IR_AR(this.IntegrityRequirements ?? RequirementsMetric.High) - GetMetricLevel_CR_IR_AR(cvss.IntegrityRequirements ?? RequirementsMetric.High); // treat Not Defined as High
            if (distanceIR < 0)
            {
                continue;
            }
            distanceAR = GetMetricLevel_CR_IR_AR(this.AvailabilityRequirements ?? RequirementsMetric.High) - GetMetricLevel_CR_IR_AR(cvss.AvailabilityRequirements ?? RequirementsMetric.High); // treat Not Defined as High
            if (distanceAR < 0)
            {
                continue;
            }

            // All fourteen distances are zero or positive here, so this candidate's values are the
            // ones used below.
            break;
        }
        // Per-group totals; the CR, IR and AR distances join the Eq3/Eq6 group, and no distance is
        // derived for Eq5.
        var distanceEQ1 = distanceAV + distancePR + distanceUI;
        var distanceEQ2 = distanceAC + distanceAT;
        var distanceEQ3eq6 = distanceVC + distanceVI + distanceVA + distanceCR + distanceIR + distanceAR;
        var distanceEQ4 = distanceSC + distanceSI + distanceSA;
        // The GetMaxSeverity tables count 0.1 steps, so multiplying by step puts them in the same
        // units as the distances; e.g. Eq1 level 1 gives 4 × 0.1 = 0.4.
        var step = 0.1m;
        // Score drop from this class to each neighbour, or null when that neighbour has no lookup
        // entry.
        var nextLowerMacroVectorLeft = Sub<decimal>(scoreMax, scoreOfLeft);
        var nextLowerMacroVectorRight = Sub<decimal>(scoreMax, scoreOfRight);
        var nextLowerMacroVectorBottomLeft = Sub<decimal>(scoreMax, scoreOfBottomLeft);
        var nextLowerMacroVectorBottom = Sub<decimal>(scoreMax, scoreOfBottom);
        var nextLowerMacroVectorBottomMiddle = Sub<decimal>(scoreMax, scoreOfBottomMiddle);

        var availableDistanceLeft = 0m;
        var availableDistanceRight = 0m;
        var availableDistanceBottomLeft = 0m;
        var availableDistanceBottom = 0m;
        var availableDistanceBottomMiddle = 0m;
        // Counts the neighbours that exist and is the divisor of the mean; a neighbour with a null
        // drop adds neither a share nor a count.
        var hasAvailableDistanceCount = 0;

        // A level the table does not list gives null, which becomes 0 here.
        var maxSeverityEQ1 = (GetMaxSeverity_Eq1(equivalentClassVector.Eq1) ?? 0) * step;
        var maxSeverityEQ2 = (GetMaxSeverity_Eq2(equivalentClassVector.Eq2) ?? 0) * step;
        var maxSeverityEQ3eq6 = (GetMaxSeverity_Eq3_Eq6(equivalentClassVector.Eq3, equivalentClassVector.Eq6) ?? 0) * step;
        var maxSeverityEQ4 = (GetMaxSeverity_Eq4(equivalentClassVector.Eq4) ?? 0) * step;

        decimal ratioEQ1 = 0, ratioEQ2 = 0, ratioEQ3eq6 = 0, ratioEQ4 = 0, ratioEQ5 = 0;
        // Each share is the neighbour's drop scaled by distance over max severity. E.g.
        // distanceEQ1 = 0.1 with maxSeverityEQ1 = 0.4 gives a ratio of 0.25, and a left drop of
        // 1.2 then contributes 0.3.
        if (nextLowerMacroVectorLeft is not null)
        {
            hasAvailableDistanceCount++;
            ratioEQ1 = distanceEQ1 / maxSeverityEQ1;
            availableDistanceLeft = nextLowerMacroVectorLeft.Value * ratioEQ1;
        }
        if (nextLowerMacroVectorRight is not null)
        {
            hasAvailableDistanceCount++;
            ratioEQ2 = distanceEQ2 / maxSeverityEQ2;
            availableDistanceRight = nextLowerMacroVectorRight.Value * ratioEQ2;
        }
        if (nextLowerMacroVectorBottomLeft is not null)
        {
            hasAvailableDistanceCount++;
            ratioEQ3eq6 = distanceEQ3eq6 / maxSeverityEQ3eq6;
            availableDistanceBottomLeft = nextLowerMacroVectorBottomLeft.Value * ratioEQ3eq6;
        }
        if (nextLowerMacroVectorBottom is not null)
        {
            hasAvailableDistanceCount++;
            ratioEQ4 = distanceEQ4 / maxSeverityEQ4;
            availableDistanceBottom = nextLowerMacroVectorBottom.Value * ratioEQ4;
        }
        if (nextLowerMacroVectorBottomMiddle is not null)
        {
            hasAvailableDistanceCount++;
            // The Eq5 ratio is fixed at 0, so an existing bottom-middle neighbour adds 0 to the
            // sum but still raises the divisor.
            ratioEQ5 = 0m;
            availableDistanceBottomMiddle = nextLowerMacroVectorBottomMiddle.Value * ratioEQ5;
        }

        // Mean over the existing neighbours; e.g. shares of 0.3 and 0.1, with the other three
        // neighbours null, give 0.4 / 2 = 0.2. With no neighbours nothing is subtracted.
        var meanDistance = hasAvailableDistanceCount is 0 ? 0 : (availableDistanceLeft + availableDistanceRight + availableDistanceBottomLeft + availableDistanceBottom + availableDistanceBottomMiddle) / hasAvailableDistanceCount;
        #endregion

        // E.g. a class score of 9.3 minus a mean of 0.2 leaves 9.1.
        scoreMax -= meanDistance;
        if (scoreMax < 0m)
        {
            scoreMax = 0;
        }

        if (scoreMax > 10)
        {
            scoreMax = 10;
        }

        // Rounds to one decimal with halves away from zero, so 8.65 becomes 8.7 rather than the
        // 8.6 that banker's rounding gives.
        return Math.Round(scoreMax, 1, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// The higher of two neighbour scores; a missing one (null) gives way to the other.
    /// </summary>
    private static decimal? Max(decimal? a, decimal? b) => a is null ? b : b is null ? a : Math.Max(a.Value, b.Value);

    /// <summary>
    /// The drop from a score to a neighbour's score, or null when the neighbour has none.
    /// </summary>
    private static T? Sub<T>(T a, T? b) where T : struct, System.Numerics.ISubtractionOperators<T, T, T> => b is null ? null : a - b.Value;


    /// <summary>
    /// Throwing wrapper over TryParse for callers that treat a malformed vector as an error.
    /// </summary>
    public static CVSS4 Parse(ReadOnlySpan<char> s)
    {
        if (TryParse(s, out var result))
            return result;

        throw new FormatException("Invalid CVSS4 vector string.");
    }

    /// <summary>
    /// Accepts segments in any order after the prefix. It fails on a missing prefix, a malformed or
    /// unseparated segment, an unknown value letter, a repeated metric or an absent base metric.
    /// </summary>
    public static bool TryParse(ReadOnlySpan<char> s, out CVSS4 value)
    {
        // Every failure path returns with value still at default.
        value = default;

        if (!s.StartsWith("CVSS:4.0/"))
            return false;

        // From here text is the unread remainder, shortened from the front by one segment and one
        // slash at a time.
        var text = s["CVSS:4.0/".Length..];

        // Null marks a metric not seen yet; the TryParseMetric overloads use this to reject a
        // second occurrence of the same key.
        AttackVectorMetric? av = null;
        AttackComplexityMetric? ac = null;
        AttackRequirementsMetric? at = null;
        Metric? pr = null;
        UserInteractionMetric? ui = null;
        Metric? vc = null;
        Metric? vi = null;
        Metric? va = null;
        Metric? sc = null;
        Metric? si = null;
        Metric? sa = null;

        ExploitMaturityMetric? e = null;
        SafetyMetric? s0 = null;
        AutomatableMetric? au = null;
        ProviderUrgencyMetric? u = null;
        RecoveryMetric? r = null;
        ValueDensityMetric? v = null;
        VulnerabilityResponseEffortMetric? re = null;

        // A segment needs at least three characters (key, colon, value), so a shorter remainder
        // ends the loop.
        while (text.Length >= 3)
        {
            // One-letter keys have the colon at index 1 and the value at index 2, e.g. "E:A".
            // Letters other than E, S, U, R and V are accepted and their value is not stored.
            if (text[1] is ':')
            {
                var ok = text[0] switch
                {
                    'E' => TryParseMetric(text[2], ref e),
                    'S' => TryParseMetric(text[2], ref s0),
                    'U' => TryParseMetric(text[2], ref u),
                    'R' => TryParseMetric(text[2], ref r),
                    'V' => TryParseMetric(text[2], ref v),
                    _ => true,
                };
                // A repeated key or an unknown letter aborts the whole parse rather than skipping
                // the segment.
                if (!ok)
                    return false;

                text = text[3..];
            }
            else if (text[2] is ':' && text.Length >= 4)
            {
                // Two-letter keys have the colon at index 2 and need a fourth character for the
                // value, e.g. "AV:N". Two-letter keys not listed below are skipped the same way
                // unknown one-letter keys are.
                var vectorSegment = text[..2];

                var ok = vectorSegment switch
                {
                    "AV" => TryParseMetric(text[3], ref av),
                    "AC" => TryParseMetric(text[3], ref ac),
                    "AT" => TryParseMetric(text[3], ref at),
                    "PR" => TryParseMetric(text[3], ref pr),
                    "UI" => TryParseMetric(text[3], ref ui),
                    "VC" => TryParseMetric(text[3], ref vc),
                    "VI" => TryParseMetric(text[3], ref vi),
                    "VA" => TryParseMetric(text[3], ref va),
                    "SC" => TryParseMetric(text[3], ref sc),
                    "SI" => TryParseMetric(text[3], ref si),
                    "SA" => TryParseMetric(text[3], ref sa),
                    "AU" => TryParseMetric(text[3], ref au),
                    "RE" => TryParseMetric(text[3], ref re),
                    _ => true,
                };
                if (!ok)
                    return false;

                text = text[4..];
            }
            else
            {
                return false;
            }

            // Segments must be separated by exactly one slash; the slash is stripped here, so a
            // single trailing slash leaves an empty remainder and is accepted.
            if (!text.IsEmpty)
            {
                if (text[0] is not '/')
                    return false;
                text = text[1..];
            }
        }

        // Only the base metrics are mandatory; the optional ones are copied through as null when
        // absent.
        if (av == null || ac == null || at == null || pr == null || ui == null || vc == null || vi == null || va == null || sc == null || si == null || sa == null)
            return false;

        value = new CVSS4
        {
            AttackVector = av.GetValueOrDefault(),
            AttackComplexity = ac.GetValueOrDefault(),
            AttackRequirements = at.GetValueOrDefault(),
            PrivilegesRequired = pr.GetValueOrDefault(),
            UserInteraction = ui.GetValueOrDefault(),
            VulnerableSystemConfidentiality = vc.GetValueOrDefault(),
            VulnerableSystemIntegrity = vi.GetValueOrDefault(),
            VulnerableSystemAvailability = va.GetValueOrDefault(),
            SubsequentSystemConfidentiality = sc.GetValueOrDefault(),
            SubsequentSystemIntegrity = si.GetValueOrDefault(),
            SubsequentSystemAvailability = sa.GetValueOrDefault(),

            ExploitMaturity = e,
            Safety = s0,
            Automatable = au,
            ProviderUrgency = u,
            Recovery = r,
            ValueDensity = v,
            VulnerabilityResponseEffort = re,
        };

        return true;
    }

    /// <summary>
    /// Arms are tried in order. Below 0 gives Unknown, exactly 0 None, under 4 Low, under 7 Medium
    /// and under 9 High. 9 to 10 gives Critical and above 10 Unknown. E.g. 4.0 fails "&lt; 4" and
    /// lands on Medium.
    /// </summary>
    public static string GetQualitativeSeverity(decimal score)
        => score switch
        {
            < 0 => "Unknown",
            0 => "None",
            < 4 => "Low",
            < 7 => "Medium",
            < 9 => "High",
            <= 10 => "Critical",
            _ => "Unknown"
        };

    /// <summary>
    /// Fails only when destination is shorter than GetRequiredVectorLength, and then writes
    /// nothing. Otherwise it appends the set optional metrics after the base part in the order E,
    /// S, AU, U, R, V, RE.
    /// </summary>
    public bool TryFormat(Span<char> destination, out int charsWritten)
    {
        if (destination.Length < GetRequiredVectorLength())
        {
            charsWritten = 0;
            return false;
        }

        // Copying the template first puts all separators and keys in place, so only the value
        // slots need writing afterwards.
        TemplateVector.CopyTo(destination);
        destination[12] = Format(this.AttackVector);
        destination[17] = Format(this.AttackComplexity);
        destination[22] = Format(this.AttackRequirements);
        destination[27] = Format(this.PrivilegesRequired);
        destination[32] = Format(this.UserInteraction);
        destination[37] = Format(this.VulnerableSystemConfidentiality);
        destination[42] = Format(this.VulnerableSystemIntegrity);
        destination[47] = Format(this.VulnerableSystemAvailability);
        destination[52] = Format(this.SubsequentSystemConfidentiality);
        destination[57] = Format(this.SubsequentSystemIntegrity);
        destination[62] = Format(this.SubsequentSystemAvailability);

        // charsWritten now marks the end of the 63-character base part, and each optional segment
        // below advances it by its own length.
        charsWritten = TemplateVector.Length;

        // "/E:" plus one letter is 4 characters; each increment here must stay equal to the
        // matching one in GetRequiredVectorLength.
        if (this.ExploitMaturity is not null)
        {
            "/E:".CopyTo(destination[charsWritten..]);
            destination[charsWritten + 3] = Format(this.ExploitMaturity.GetValueOrDefault());
            charsWritten += 4;
        }

        if (this.Safety is not null)
        {
            "/S:".CopyTo(destination[charsWritten..]);
            destination[charsWritten + 3] = Format(this.Safety.GetValueOrDefault());
            charsWritten += 4;
        }

        // Two-letter keys take 5 characters, so the letter goes at offset 4.
        if (this.Automatable is not null)
        {
            "/AU:".CopyTo(destination[charsWritten..]);
            destination[charsWritten + 4] = Format(this.Automatable.GetValueOrDefault());
            charsWritten += 5;
        }

        if (this.ProviderUrgency is not null)
        {
            "/U:".CopyTo(destination[charsWritten..]);
            destination[charsWritten + 3] = Format(this.ProviderUrgency.GetValueOrDefault());
            charsWritten += 4;
        }

        if (this.Recovery is not null)
        {
            "/R:".CopyTo(destination[charsWritten..]);
            destination[charsWritten + 3] = Format(this.Recovery.GetValueOrDefault());
            charsWritten += 4;
        }

        if (this.ValueDensity is not null)
        {
            "/V:".CopyTo(destination[charsWritten..]);
            destination[charsWritten + 3] = Format(this.ValueDensity.GetValueOrDefault());
            charsWritten += 4;
        }

        if (this.VulnerabilityResponseEffort is not null)
        {
            "/RE:".CopyTo(destination[charsWritten..]);
            destination[charsWritten + 4] = Format(this.VulnerabilityResponseEffort.GetValueOrDefault());
            charsWritten += 5;
        }

        return true;
    }

    /// <summary>
    /// string.Create receives exactly the computed length, so TryFormat cannot fail here and fills
    /// every character.
    /// </summary>
    public override string ToString()
        => string.Create(GetRequiredVectorLength(), this, (span, cvss) => cvss.TryFormat(span, out _));

    /// <summary>
    /// Exact formatted length: 63 for the base part, plus 4 for each set one-letter optional metric
    /// and 5 for AU or RE. E.g. with only E and AU set it is 72.
    /// </summary>
    private int GetRequiredVectorLength()
    {
        var length = TemplateVector.Length;

        if (this.ExploitMaturity is not null)
            length += 4;
        if (this.Safety is not null)
            length += 4;
        if (this.Automatable is not null)
            length += 5;
        if (this.ProviderUrgency is not null)
            length += 4;
        if (this.Recovery is not null)
            length += 4;
        if (this.ValueDensity is not null)
            length += 4;
        if (this.VulnerabilityResponseEffort is not null)
            length += 5;

        return length;
    }

    /// <summary>
    /// Max severity per group level in 0.1 steps, null for levels the table does not list.
    /// </summary>
    private static decimal? GetMaxSeverity_Eq1(int n) => n switch
    {
        0 => 1,
        1 => 4,
        2 => 5,
        _ => null
    };
    private static decimal? GetMaxSeverity_Eq2(int n) => n switch
    {
        0 => 1,
        1 => 2,
        _ => null
    };
    /// <summary>
    /// Keyed on both levels because Eq3 and Eq6 form one group. There is no entry for Eq3 = 2 with
    /// Eq6 = 0, a pair GetEquivalentClassVector never produces.
    /// </summary>
    private static decimal? GetMaxSeverity_Eq3_Eq6(int n, int m) => n switch
    {
        0 when m is 0 => 7,
        0 when m is 1 => 6,
        1 when m is 0 => 8,
        1 when m is 1 => 8,
        2 when m is 1 => 10,
        _ => null
    };
    private static decimal? GetMaxSeverity_Eq4(int n) => n switch
    {
        0 => 6,
        1 => 5,
        2 => 4,
        _ => null
    };

    /// <summary>
    /// Level tables for the candidate distances, in 0.1 steps with lower meaning more severe; an
    /// undefined enum value throws ArgumentOutOfRangeException.
    /// </summary>
    private static decimal GetMetricLevel_AV(AttackVectorMetric av) => av switch
    {
        AttackVectorMetric.Network => 0.0m,
        AttackVectorMetric.Adjacent => 0.1m,
        AttackVectorMetric.Local => 0.2m,
        AttackVectorMetric.Physical => 0.3m,
        _ => throw new ArgumentOutOfRangeException(nameof(av))
    };
    private static decimal GetMetricLevel_PR(Metric pr) => pr switch
    {
        Metric.None => 0.0m,
        Metric.Low => 0.1m,
        Metric.High => 0.2m,
        _ => throw new ArgumentOutOfRangeException(nameof(pr))
    };
    private static decimal GetMetricLevel_UI(UserInteractionMetric ui) => ui switch
    {
        UserInteractionMetric.None => 0.0m,
        UserInteractionMetric.Required => 0.1m,
        UserInteractionMetric.Active => 0.2m,
        _ => throw new ArgumentOutOfRangeException(nameof(ui))
    };
    private static decimal GetMetricLevel_AC(AttackComplexityMetric ac) => ac switch
    {
        AttackComplexityMetric.Low => 0.0m,
        AttackComplexityMetric.High => 0.1m,
        _ => throw new ArgumentOutOfRangeException(nameof(ac))
    };
    private static decimal GetMetricLevel_AT(AttackRequirementsMetric at) => at switch
    {
        AttackRequirementsMetric.None => 0.0m,
        AttackRequirementsMetric.Present => 0.1m,
        _ => throw new ArgumentOutOfRangeException(nameof(at))
    };
    // Vulnerable System: Confidentiality, Integrity, Availability
    private static decimal GetMetricLevel_VC_VI_VA(Metric m) => m switch
    {
        Metric.High => 0.0m,
        Metric.Low => 0.1m,
        Metric.None => 0.2m,
        _ => throw new ArgumentOutOfRangeException(nameof(m))
    };
    // Subsequent System: Confidentiality, Integrity, Availability
    private static decimal GetMetricLevel_SC_SI_SA(Metric m) => m switch
    {
        Metric.High => 0.1m,
        Metric.Low => 0.2m,
        Metric.None => 0.3m,
        _ => throw new ArgumentOutOfRangeException(nameof(m))
    };
    /// <summary>
    /// Callers substitute High for null before calling, so an absent requirement sits at level 0.0,
    /// the most severe.
    /// </summary>
    private static decimal GetMetricLevel_CR_IR_AR(RequirementsMetric m) => m switch
    {
        RequirementsMetric.High => 0.0m,
        RequirementsMetric.Medium => 0.1m,
        RequirementsMetric.Low => 0.2m,
        _ => throw new ArgumentOutOfRangeException(nameof(m))
    };

    /// <summary>
    /// Assembles one candidate from one entry of each Composed table. It sets every required base
    /// metric plus CR, IR, AR and ExploitMaturity, the fields the distance loop and class logic
    /// compare.
    /// </summary>
    private static CVSS4 Create(Eq1Vector eq1, Eq2Vector eq2, Eq3Eq6Vector eq3Eq6, Eq4Vector eq4, Eq5Vector eq5)
        => new()
        {
            AttackVector = eq1.AV,
            PrivilegesRequired = eq1.PR,
            UserInteraction = eq1.UI,
            AttackComplexity = eq2.AC,
            AttackRequirements = eq2.AT,
            VulnerableSystemConfidentiality = eq3Eq6.VC,
            VulnerableSystemIntegrity = eq3Eq6.VI,
            VulnerableSystemAvailability = eq3Eq6.VA,
            ConfidentialityRequirements = eq3Eq6.CR,
            IntegrityRequirements = eq3Eq6.IR,
            AvailabilityRequirements = eq3Eq6.AR,
            SubsequentSystemConfidentiality = eq4.SC,
            SubsequentSystemIntegrity = eq4.SI,
            SubsequentSystemAvailability = eq4.SA,
            ExploitMaturity = eq5.E,
        };

    /// <summary>
    /// Pattern arms are tried in order, so the first match decides each level. E.g. AV:A/PR:L/UI:P
    /// reaches Eq1 = 2 through the second half of the third arm, while AV:A/PR:N/UI:P falls through
    /// to 1. Eq4 comes out only as 1 or 2.
    /// </summary>
    private EquivalentClassVector GetEquivalentClassVector()
    {
        // EQ1 represents the Attack Vector, Privileges Required and User Interaction.
        // Here we go into a level of determining EQ1.
        var eq1 = this switch
        {
            { AttackVector: AttackVectorMetric.Network, PrivilegesRequired: Metric.None, UserInteraction: UserInteractionMetric.None } => (byte)0,
            { AttackVector: AttackVectorMetric.Network } => (byte)1,
            { AttackVector: AttackVectorMetric.Physical } or { PrivilegesRequired: not Metric.None, UserInteraction: not UserInteractionMetric.None } => (byte)2,
            _ => (byte)1,
        };

        // EQ2 represents the Attack Complexity and Attack Requirements.
        // Here we go into a level of determining EQ2.
        // EQ2 has two levels: AC:L/AT:N and {AC:H|AT:P}/AT:{N|P}
        var eq2 = (this.AttackComplexity, this.AttackRequirements) switch
        {
            { AttackComplexity: AttackComplexityMetric.Low, AttackRequirements: AttackRequirementsMetric.None } => (byte)0,
            _ => (byte)1,
        };

        // EQ3 represents the Vulnerable System-related (VC, VI, VA) Impact Metrics and Safety
        // EQ6 represents the Subsequent System-related (SC, SI, SA) Impact Metrics and Safety.
        // EQ3 and EQ6 combined will assess the Vulnerability Impact Level.
        // They also deal with Vulnerable System Safety Impact metrics within the corresponding EQ3 or EQ6 Metric Groups,
        // highlighting the criticality of these metrics to the overall score.
        // Here we go into a level of determining EQ3 and EQ6.
        // The Impact Metrics are: Confidentiality, Integrity, Availability.
        var eq3 = this switch
        {
            { VulnerableSystemConfidentiality: Metric.High, VulnerableSystemIntegrity: Metric.High } => (byte)0,
            { VulnerableSystemConfidentiality: Metric.High } or { VulnerableSystemIntegrity: Metric.High } or { VulnerableSystemAvailability: Metric.High } => (byte)1,
            _ => (byte)2,
        };

        // EQ4 represents the Impact Metrics for the Subsequent System.
        // Here we go into a level of determining EQ4.
        var eq4 = this switch
        {
            { SubsequentSystemConfidentiality: Metric.High } or { SubsequentSystemIntegrity: Metric.High } or { SubsequentSystemAvailability: Metric.High } => (byte)1,
            _ => (byte)2,
        };

        // EQ5 represents Exploit Maturity; the base score always uses its highest level.
        var eq5 = (byte)0;
        // Eq6 is 0 when some vulnerable impact is High and its requirement is High or absent. E.g.
        // VC:H with CR:M and VI, VA below High gives Eq6 = 1 with Eq3 = 1. Because Eq6 = 0 needs a
        // High vulnerable impact, it always comes with Eq3 at 0 or 1.
        var eq6 = this switch
        {
            { VulnerableSystemConfidentiality: Metric.High, ConfidentialityRequirements: RequirementsMetric.High or null } or { VulnerableSystemIntegrity: Metric.High, IntegrityRequirements: RequirementsMetric.High or null } or { VulnerableSystemAvailability: Metric.High, AvailabilityRequirements: RequirementsMetric.High or null } => (byte)0,
            _ => (byte)1,
        };

        return new EquivalentClassVector
        {
            Eq1 = eq1,
            Eq2 = eq2,
            Eq3 = eq3,
            Eq4 = eq4,
            Eq5 = eq5,
            Eq6 = eq6,
        };
    }

    /// <summary>
    /// Each TryParseMetric overload returns false without touching the slot if it is already filled
    /// (a repeated key). It sets the slot to null and returns false for an unknown letter.
    /// </summary>
    private static bool TryParseMetric(char value, ref Metric? metric)
    {
        if (metric is not null)
            return false;

        metric = value switch
        {
            'N' => Metric.None,
            'L' => Metric.Low,
            'H' => Metric.High,
            _ => null,
        };

        return metric is not null;
    }

    /// <summary>
    /// Throwing parsers used by the nested Eq*Vector types on the Composed literals. 'S' is read as
    /// High, which the "SC:H/SI:S/SA:S/" entry of Eq4Composed relies on.
    /// </summary>
    private static Metric ParseMetric(char value) => value switch
    {
        'N' => Metric.None,
        'L' => Metric.Low,
        'H' or 'S' => Metric.High,
        _ => throw new FormatException()
    };
    private static RequirementsMetric ParseRequirementsMetric(char value) => value switch
    {
        'L' => RequirementsMetric.Low,
        'M' => RequirementsMetric.Medium,
        'H' => RequirementsMetric.High,
        _ => throw new FormatException()
    };
    private static ExploitMaturityMetric ParseExploitMaturityMetric(char value) => value switch
    {
        'A' => ExploitMaturityMetric.Attacked,
        'P' => ExploitMaturityMetric.ProofOfConcept,
        'U' => ExploitMaturityMetric.Unreported,
        _ => throw new FormatException()
    };

    private static bool TryParseMetric(char value, ref AttackVectorMetric? metric)
    {
        if (metric is not null)
            return false;

        metric = value switch
        {
            'P' => AttackVectorMetric.Physical,
            'L' => AttackVectorMetric.Local,
            'A' => AttackVectorMetric.Adjacent,
            'N' => AttackVectorMetric.Network,
            _ => null,
        };

        return metric is not null;
    }
    private static bool TryParseMetric(char value, ref AttackRequirementsMetric? metric)
    {
        if (metric is not null)
            return false;

        metric = value switch
        {
            'N' => AttackRequirementsMetric.None,
            'P' => AttackRequirementsMetric.Present,
            _ => null,
        };

        return metric is not null;
    }
    private static bool TryParseMetric(char value, ref AttackComplexityMetric? metric)
    {
        if (metric is not null)
            return false;

        metric = value switch
        {
            'H' => AttackComplexityMetric.High,
            'L' => AttackComplexityMetric.Low,
            _ => null,
        };

        return metric is not null;
    }
    private static bool TryParseMetric(char value, ref UserInteractionMetric? metric)
    {
        if (metric is not null)
            return false;

        // 'P' maps to Required, and Format writes Required back as 'P'.
        metric = value switch
        {
            'N' => UserInteractionMetric.None,
            'P' => UserInteractionMetric.Required,
            'A' => UserInteractionMetric.Active,
            _ => null,
        };

        return metric is not null;
    }

    private static bool TryParseMetric(char value, ref ExploitMaturityMetric? metric)
    {
        if (metric is not null)
            return false;

        metric = value switch
        {
            'P' => ExploitMaturityMetric.ProofOfConcept,
            'A' => ExploitMaturityMetric.Attacked,
            'U' => ExploitMaturityMetric.Unreported,
            _ => null,
        };

        return metric is not null;
    }

    private static bool TryParseMetric(char value, ref SafetyMetric? metric)
    {
        if (metric is not null)
            return false;

        metric = value switch
        {
            'N' => SafetyMetric.Negligible,
            'P' => SafetyMetric.Present,
            _ => null,
        };

        return metric is not null;
    }

    private static bool TryParseMetric(char value, ref AutomatableMetric? metric)
    {
        if (metric is not null)
            return false;

        metric = value switch
        {
            'N' => AutomatableMetric.No,
            'Y' => AutomatableMetric.Yes,
            _ => null,
        };

        return metric is not null;
    }
    private static bool TryParseMetric(char value, ref ProviderUrgencyMetric? metric)
    {
        if (metric is not null)
            return false;

        metric = value switch
        {
            'R' => ProviderUrgencyMetric.Red,
            'A' => ProviderUrgencyMetric.Amber,
            'G' => ProviderUrgencyMetric.Green,
            'C' => ProviderUrgencyMetric.Clear,
            _ => null,
        };

        return metric is not null;
    }
    private static bool TryParseMetric(char value, ref RecoveryMetric? metric)
    {
        if (metric is not null)
            return false;

        metric = value switch
        {
            'A' => RecoveryMetric.Automatic,
            'U' => RecoveryMetric.User,
            'I' => RecoveryMetric.Irrecoverable,
            _ => null,
        };

        return metric is not null;
    }
    private static bool TryParseMetric(char value, ref ValueDensityMetric? metric)
    {
        if (metric is not null)
            return false;

        metric = value switch
        {
            'C' => ValueDensityMetric.Concentrated,
            'D' => ValueDensityMetric.Diffuse,
            _ => null,
        };

        return metric is not null;
    }
    private static bool TryParseMetric(char value, ref VulnerabilityResponseEffortMetric? metric)
    {
        if (metric is not null)
            return false;

        metric = value switch
        {
            'L' => VulnerabilityResponseEffortMetric.Low,
            'M' => VulnerabilityResponseEffortMetric.Moderate,
            'H' => VulnerabilityResponseEffortMetric.High,
            _ => null,
        };

        return metric is not null;
    }

    /// <summary>
    /// The Format overloads invert the TryParseMetric letter maps; an undefined enum value throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private static char Format(Metric metric) => metric switch
    {
        Metric.None => 'N',
        Metric.Low => 'L',
        Metric.High => 'H',
        _ => throw new ArgumentOutOfRangeException(nameof(metric))
    };
    private static char Format(AttackVectorMetric metric) => metric switch
    {
        AttackVectorMetric.Physical => 'P',
        AttackVectorMetric.Local => 'L',
        AttackVectorMetric.Adjacent => 'A',
        AttackVectorMetric.Network => 'N',
        _ => throw new ArgumentOutOfRangeException(nameof(metric))
    };
    private static char Format(AttackComplexityMetric metric) => metric switch
    {
        AttackComplexityMetric.Low => 'L',
        AttackComplexityMetric.High => 'H',
        _ => throw new ArgumentOutOfRangeException(nameof(metric))
    };
    private static char Format(AttackRequirementsMetric metric) => metric switch
    {
        AttackRequirementsMetric.None => 'N',
        AttackRequirementsMetric.Present => 'P',
        _ => throw new ArgumentOutOfRangeException(nameof(metric))
    };
    private static char Format(UserInteractionMetric metric) => metric switch
    {
        UserInteractionMetric.None => 'N',
        UserInteractionMetric.Required => 'P',
        UserInteractionMetric.Active => 'A',
        _ => throw new ArgumentOutOfRangeException(nameof(metric))
    };
    private static char Format(ExploitMaturityMetric metric) => metric switch
    {
        ExploitMaturityMetric.Attacked => 'A',
        ExploitMaturityMetric.ProofOfConcept => 'P',
        ExploitMaturityMetric.Unreported => 'U',
        _ => throw new ArgumentOutOfRangeException(nameof(metric))
    };
    private static char Format(SafetyMetric metric) => metric switch
    {
        SafetyMetric.Negligible => 'N',
        SafetyMetric.Present => 'P',
        _ => throw new ArgumentOutOfRangeException(nameof(metric))
    };
    private static char Format(AutomatableMetric metric) => metric switch
    {
        AutomatableMetric.No => 'N',
        AutomatableMetric.Yes => 'Y',
        _ => throw new ArgumentOutOfRangeException(nameof(metric))
    };
    private static char Format(ProviderUrgencyMetric metric) => metric switch
    {
        ProviderUrgencyMetric.Clear => 'C',
        ProviderUrgencyMetric.Green => 'G',
        ProviderUrgencyMetric.Amber => 'A',
        ProviderUrgencyMetric.Red => 'R',
        _ => throw new ArgumentOutOfRangeException(nameof(metric))
    };
    private static char Format(RecoveryMetric metric) => metric switch
    {
        RecoveryMetric.Automatic => 'A',
        RecoveryMetric.User => 'U',
        RecoveryMetric.Irrecoverable => 'I',
        _ => throw new ArgumentOutOfRangeException(nameof(metric))
    };
    private static char Format(ValueDensityMetric metric) => metric switch
    {
        ValueDensityMetric.Diffuse => 'D',
        ValueDensityMetric.Concentrated => 'C',
        _ => throw new ArgumentOutOfRangeException(nameof(metric))
    };
    private static char Format(VulnerabilityResponseEffortMetric metric) => metric switch
    {
        VulnerabilityResponseEffortMetric.Low => 'L',
        VulnerabilityResponseEffortMetric.Moderate => 'M',
        VulnerabilityResponseEffortMetric.High => 'H',
        _ => throw new ArgumentOutOfRangeException(nameof(metric))
    };

    /// <summary>
    /// Candidate lists per group level, written as strings and converted through the implicit
    /// operators. A malformed entry throws FormatException when CVSS4's static fields are
    /// initialized.
    /// </summary>
    private static readonly Eq1Vector[][] Eq1Composed =
    [
        ["AV:N/PR:N/UI:N/"],
        ["AV:A/PR:N/UI:N/", "AV:N/PR:L/UI:N/", "AV:N/PR:N/UI:P/"],
        ["AV:P/PR:N/UI:N/", "AV:A/PR:L/UI:P/"],
    ];
    private static readonly Eq2Vector[][] Eq2Composed =
    [
        ["AC:L/AT:N/"],
        ["AC:H/AT:N/", "AC:L/AT:P/"],
    ];
    /// <summary>
    /// Indexed [Eq3][Eq6]; the [2][0] list is empty, matching the pair GetEquivalentClassVector
    /// does not produce.
    /// </summary>
    private static readonly Eq3Eq6Vector[][][] Eq3Eq6Composed =
    [
        [
            ["VC:H/VI:H/VA:H/CR:H/IR:H/AR:H/"],
            ["VC:H/VI:H/VA:L/CR:M/IR:M/AR:H/", "VC:H/VI:H/VA:H/CR:M/IR:M/AR:M/"],
        ],
        [
            ["VC:L/VI:H/VA:H/CR:H/IR:H/AR:H/", "VC:H/VI:L/VA:H/CR:H/IR:H/AR:H/"],
            ["VC:L/VI:H/VA:L/CR:H/IR:M/AR:H/", "VC:L/VI:H/VA:H/CR:H/IR:M/AR:M/", "VC:H/VI:L/VA:H/CR:M/IR:H/AR:M/", "VC:H/VI:L/VA:L/CR:M/IR:H/AR:H/", "VC:L/VI:L/VA:H/CR:H/IR:H/AR:M/"],
        ],
        [
            [],
            ["VC:L/VI:L/VA:L/CR:H/IR:H/AR:H/"],
        ],
    ];
    private static readonly Eq4Vector[][] Eq4Composed =
    [
        ["SC:H/SI:S/SA:S/"],
        ["SC:H/SI:H/SA:H/"],
        ["SC:L/SI:L/SA:L/"],
    ];
    /// <summary>
    /// CalculateBaseScore always reads index 0 here, since Eq5 is fixed at 0.
    /// </summary>
    private static readonly Eq5Vector[][] Eq5Composed =
    [
        ["E:A/"],
        ["E:P/"],
        ["E:U/"],
    ];
}
