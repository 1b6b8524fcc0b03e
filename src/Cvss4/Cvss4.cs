/*
 * Models a CVSS 4.0 vector as an immutable record. TryParse reads a "CVSS:4.0/" string into the
 * eleven required base metrics and any optional metrics, and TryFormat and ToString write it back
 * out. CalculateBaseScore turns the metrics into a score from 0 to 10: it sorts the vector into
 * equivalence-class levels, looks up that class's score in GlobalLookup, then lowers it by
 * comparing the vector with candidate "max" vectors built from the Composed tables. The nested
 * Eq*Vector parsers build those tables once from short strings. GetQualitativeSeverity maps a
 * finished score to a band name.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Privobex.Security.Scoring;

#nullable enable

namespace Privobex.Security.Scoring.Cvss4;

/// <summary>
/// Represents a CVSS V4 score and holds all base metrics, temporal metrics and environmental metrics.
/// </summary>
public readonly partial record struct CVSS4 : ICvssVector<CVSS4>
{
    /// <summary>
    /// Fixed-layout skeleton for the required metrics; each NUL character is a slot that TryFormat
    /// overwrites with one value letter. "CVSS:4.0/AV:" is 12 characters, so the first slot is
    /// index 12, and each later slot sits 5 further on (one value char plus "/XX:"), giving 17, 22
    /// and so on up to 62. Reordering or renaming a key here shifts every hard-coded index in
    /// TryFormat.
    /// </summary>
    private const string TemplateVector = "CVSS:4.0/AV:\0/AC:\0/AT:\0/PR:\0/UI:\0/VC:\0/VI:\0/VA:\0/SC:\0/SI:\0/SA:\0";

    /// <summary>
    /// Candidate Eq1 settings for each class level 0 to 2. Each string becomes an Eq1Vector through
    /// its implicit conversion during type initialization, so a malformed entry throws, and the
    /// error surfaces as a TypeInitializationException on first use of CVSS4.
    /// </summary>
    private static readonly Eq1Vector[][] Eq1Composed =
    [
        // 0 - none
        ["AV:N/PR:N/UI:N/"],
        
        // 1 - low
        ["AV:A/PR:N/UI:N/", "AV:N/PR:L/UI:N/", "AV:N/PR:N/UI:P/"],

        // 2 - high
        ["AV:P/PR:N/UI:N/", "AV:A/PR:L/UI:P/"],
    ];

    /// <summary>
    /// Eq2 candidates for levels 0 and 1; level 1 has two entries, so it doubles the number of max
    /// vectors that CalculateBaseScore builds.
    /// </summary>
    private static readonly Eq2Vector[][] Eq2Composed =
    [
        //0 - low
        ["AC:L/AT:N/"],
        
        //1 - high
        ["AC:H/AT:N/", "AC:L/AT:P/"],
    ];

    /// <summary>
    /// Indexed first by the Eq3 level and then by the Eq6 level. The [2][0] row is empty, but
    /// GetEquivalentClassVector never yields Eq3 = 2 together with Eq6 = 0. Eq3 = 2 means none of
    /// VC, VI or VA is High, while Eq6 = 0 requires one of them to be High, so the empty row is
    /// never selected.
    /// </summary>
    private static readonly Eq3Eq6Vector[][][] Eq3Eq6Composed =
    [
        // 0 - none - Eq3
        [
            // 0 - low - Eq6
            ["VC:H/VI:H/VA:H/CR:H/IR:H/AR:H/"],
            
            // 1 - high - Eq6
            ["VC:H/VI:H/VA:L/CR:M/IR:M/AR:H/", "VC:H/VI:H/VA:H/CR:M/IR:M/AR:M/"],
        ],

        // 1 - low - Eq3
        [
            // 0 - low - Eq6
            ["VC:L/VI:H/VA:H/CR:H/IR:H/AR:H/", "VC:H/VI:L/VA:H/CR:H/IR:H/AR:H/"],

            // 1 - high - Eq6
            [
                "VC:L/VI:H/VA:L/CR:H/IR:M/AR:H/",
                "VC:L/VI:H/VA:H/CR:H/IR:M/AR:M/",
                "VC:H/VI:L/VA:H/CR:M/IR:H/AR:M/",
                "VC:H/VI:L/VA:L/CR:M/IR:H/AR:H/",
                "VC:L/VI:L/VA:H/CR:H/IR:H/AR:M/"
            ],
        ],

        // 2 - high - Eq3
        [
            // 0 - low - Eq6
            [],

            // 1 - high - Eq6
            ["VC:L/VI:L/VA:L/CR:H/IR:H/AR:H/"],
        ],
    ];

    /// <summary>
    /// Eq4 candidates for each level. ParseMetric reads "S" in the first row as Metric.High, so
    /// that row yields the same SC/SI/SA values as row 1.
    /// </summary>
    private static readonly Eq4Vector[][] Eq4Composed =
    [
        // 0 - none
        ["SC:H/SI:S/SA:S/"],

        // 1 - low
        ["SC:H/SI:H/SA:H/"],

        // 2 - high
        ["SC:L/SI:L/SA:L/"],
    ];

    /// <summary>
    /// Exploit maturity candidates for each level; every row holds a single value, so this table
    /// never multiplies the number of max vectors.
    /// </summary>
    private static readonly Eq5Vector[][] Eq5Composed =
    [
        // 0 - attacked
        ["E:A/"],

        // 1 - poc
        ["E:P/"],

        // 2 - unreported
        ["E:U/"],
    ];

    /// <summary>
    /// Constant; every instance reports 4.0, whatever its metrics.
    /// </summary>
    public decimal Version => 4.0M;

    /// <summary>
    /// The eleven base metrics are non-nullable, and TryParse refuses any string that lacks one of
    /// them.
    /// </summary>
    public AttackVectorMetric AttackVector { get; init; }
    public AttackComplexityMetric AttackComplexity { get; init; }
    public AttackRequirementsMetric AttackRequirements { get; init; }
    public Metric PrivilegesRequired { get; init; }
    public UserInteractionMetric UserInteraction { get; init; }
    public Metric VulnerableSystemConfidentiality { get; init; }
    public Metric VulnerableSystemIntegrity { get; init; }
    public Metric VulnerableSystemAvailability { get; init; }
    public Metric SubsequentSystemConfidentiality { get; init; }
    public Metric SubsequentSystemIntegrity { get; init; }
    public Metric SubsequentSystemAvailability { get; init; }


    /// <summary>
    /// Threat and environmental metrics are nullable; null means the key was absent, and TryFormat
    /// and GetRequiredVectorLength then leave out its segment.
    /// </summary>
    public ExploitMaturityMetric? ExploitMaturity { get; init; }

    /// <summary>
    /// During scoring, a null requirement is treated as RequirementsMetric.High, both when picking
    /// Eq6 and when measuring distances.
    /// </summary>
    public RequirementsMetric? ConfidentialityRequirements { get; init; }
    public RequirementsMetric? IntegrityRequirements { get; init; }
    public RequirementsMetric? AvailabilityRequirements { get; init; }

    /// <summary>
    /// These supplemental metrics are parsed and formatted, but CalculateBaseScore never reads
    /// them.
    /// </summary>
    public SafetyMetric? Safety { get; init; }
    public AutomatableMetric? Automatable { get; init; }
    public ProviderUrgencyMetric? ProviderUrgency { get; init; }
    public RecoveryMetric? Recovery { get; init; }
    public ValueDensityMetric? ValueDensity { get; init; }
    public VulnerabilityResponseEffortMetric? VulnerabilityResponseEffort { get; init; }

    /// <summary>
    /// Scores in three stages. It classifies the vector into levels and looks up the class score.
    /// It measures how far each metric sits below the class's candidate max vector. It then
    /// subtracts a share of the gap to each neighbouring class, in proportion to that distance.
    /// Adding 1 to a level gives the neighbour that the code treats as next lower.
    /// </summary>
    public decimal CalculateBaseScore()
    {
        // Zero impact on every vulnerable and subsequent system scores 0 regardless of
        // exploitability.
        if (this.VulnerableSystemConfidentiality == Metric.None &&
            this.VulnerableSystemIntegrity == Metric.None &&
            this.VulnerableSystemAvailability == Metric.None &&
            this.SubsequentSystemConfidentiality == Metric.None &&
            this.SubsequentSystemIntegrity == Metric.None &&
            this.SubsequentSystemAvailability == Metric.None)
        {
            return 0m;
        }

        // mac holds the class levels; Eq1 to Eq4 and Eq6 come from the metrics, and Eq5 is always
        // 0.
        var mac = this.GetEquivalentClassVector();
        // A class with no lookup value starts from 0 before adjustment.
        var value = GlobalLookup.GetValue(mac) ?? 0;

        // Each neighbour raises one level by 1; the lookup of that neighbour below decides whether
        // the axis takes part in the average.
        EquivalentClassVector eq1NextLower = mac with { Eq1 = (byte)(mac.Eq1 + 1) };
        EquivalentClassVector eq2NextLower = mac with { Eq2 = (byte)(mac.Eq2 + 1) };

        // Only the branch matching mac's Eq3/Eq6 pair assigns these. The lookup below reads
        // eq6NextLower and eq3NextLower only for the (0,0) pair, and reads eq3eq6NextLower
        // otherwise.
        EquivalentClassVector eq3eq6NextLower = default;
        EquivalentClassVector eq6NextLower = default;
        EquivalentClassVector eq3NextLower = default;

        // Eq3 and Eq6 are treated as one axis with a single next-lower neighbour, except for the
        // (0,0) pair, which has two.
        if (mac.Eq3 == 1 && mac.Eq6 == 1)
        {
            // 11 --> 21
            eq3eq6NextLower = mac with { Eq3 = (byte)(mac.Eq3 + 1) };
        }
        else if (mac.Eq3 == 0 && mac.Eq6 == 1)
        {
            // 01 --> 11
            eq3eq6NextLower = mac with { Eq3 = (byte)(mac.Eq3 + 1) };
        }
        else if (mac.Eq3 == 1 && mac.Eq6 == 0)
        {
            // 10 --> 11
            eq3eq6NextLower = mac with { Eq6 = (byte)(mac.Eq6 + 1) };
        }
        else if (mac.Eq3 == 0 && mac.Eq6 == 0)
        {
            // 00 --> 01
            eq6NextLower = mac with { Eq6 = (byte)(mac.Eq6 + 1) };

            // 00 --> 10
            eq3NextLower = mac with { Eq3 = (byte)(mac.Eq3 + 1) };
        }
        else
        {
            // 21 --> 32 -- non-existent...
            eq3eq6NextLower = mac with { Eq3 = (byte)(mac.Eq3 + 1), Eq6 = (byte)(mac.Eq6 + 1) };
        }

        EquivalentClassVector eq4NextLower = mac with { Eq4 = (byte)(mac.Eq4 + 1) };
        EquivalentClassVector eq5NextLower = mac with { Eq5 = (byte)(mac.Eq5 + 1) };

        var eq1NextLowerLookup = GlobalLookup.GetValue(eq1NextLower);
        var eq2NextLowerLookup = GlobalLookup.GetValue(eq2NextLower);

        // For the (0,0) pair, Max combines the two candidate neighbour scores into one next-lower
        // score.
        var eq3eq6NextLowerLookup = (mac.Eq3 == 0 && mac.Eq6 == 0)
            ? Max(GlobalLookup.GetValue(eq6NextLower), GlobalLookup.GetValue(eq3NextLower))
            : GlobalLookup.GetValue(eq3eq6NextLower);

        var eq4NextLowerLookup = GlobalLookup.GetValue(eq4NextLower);
        var eq5NextLowerLookup = GlobalLookup.GetValue(eq5NextLower);

        // Each Composed table is indexed with mac's class levels through its indexer to fetch that
        // class's candidate settings; Eq3Eq6Composed takes two indexes because those levels form
        // one axis.
        var eq1Records = Eq1Composed[mac[0]];
        var eq2Records = Eq2Composed[mac[1]];
        var eq3eq6Records = Eq3Eq6Composed[mac[2]][mac[5]];
        var eq4Records = Eq4Composed[mac[3]];
        var eq5Records = Eq5Composed[mac[4]];

        // Every combination of one entry from each row becomes a candidate, so the count is the
        // product of the row lengths. For example, Eq1 = 1, Eq2 = 1 and the five-entry Eq3/Eq6 row
        // give 3 × 2 × 5 × 1 × 1 = 30 vectors.
        var maxVectors = new List<CVSS4>();

        foreach (var variant1 in eq1Records)
        {
            foreach (var variant2 in eq2Records)
            {
                foreach (var variant3Variant6 in eq3eq6Records)
                {
                    foreach (var variant4 in eq4Records)
                    {
                        foreach (var variant5 in eq5Records)
                        {
                            maxVectors.Add(Create(
                                variant1,
                                variant2,
                                variant3Variant6,
                                variant4,
                                variant5
                            ));
                        }
                    }
                }
            }
        }

        // These are declared outside the loop so that the values from the chosen max vector
        // survive the break.
        decimal distanceAV = default,
            distancePR = default,
            distanceUI = default,
            distanceAC = default,
            distanceAT = default,
            distanceVC = default,
            distanceVI = default,
            distanceVA = default,
            distanceSC = default,
            distanceSI = default,
            distanceSA = default,
            distanceCR = default,
            distanceIR = default,
            distanceAR = default;

        // find the max vector that current vector will be diff against
        foreach (var maxVector in maxVectors)
        {
            // Levels grow as severity falls, so a negative distance means the current metric is
            // more severe than this candidate's. That candidate cannot be the ceiling, and the
            // next one is tried. Example: AV:L (0.2) against a candidate with AV:N (0) gives 0.2,
            // which is kept.
            distanceAV = GetMetricLevel_AV(this.AttackVector) -
                         GetMetricLevel_AV(maxVector.AttackVector);
            if (distanceAV < 0)
            {
                continue;
            }

            distancePR = GetMetricLevel_PR(this.PrivilegesRequired) -
                         GetMetricLevel_PR(maxVector.PrivilegesRequired);
            if (distancePR < 0)
            {
                continue;
            }

            distanceUI = GetMetricLevel_UI(this.UserInteraction) -
                         GetMetricLevel_UI(maxVector.UserInteraction);
            if (distanceUI < 0)
            {
                continue;
            }

            distanceAC = GetMetricLevel_AC(this.AttackComplexity) -
                         GetMetricLevel_AC(maxVector.AttackComplexity);
            if (distanceAC < 0)
            {
                continue;
            }

            distanceAT = GetMetricLevel_AT(this.AttackRequirements) -
                         GetMetricLevel_AT(maxVector.AttackRequirements);
            if (distanceAT < 0)
            {
                continue;
            }

            distanceVC = GetMetricLevel_VC_VI_VA(this.VulnerableSystemConfidentiality) -
                         GetMetricLevel_VC_VI_VA(maxVector.VulnerableSystemConfidentiality);
            if (distanceVC < 0)
            {
                continue;
            }

            distanceVI = GetMetricLevel_VC_VI_VA(this.VulnerableSystemIntegrity) -
                         GetMetricLevel_VC_VI_VA(maxVector.VulnerableSystemIntegrity);
            if (distanceVI < 0)
            {
                continue;
            }

            distanceVA = GetMetricLevel_VC_VI_VA(this.VulnerableSystemAvailability) -
                         GetMetricLevel_VC_VI_VA(maxVector.VulnerableSystemAvailability);
            if (distanceVA < 0)
            {
                continue;
            }

            distanceSC = GetMetricLevel_SC_SI_SA(this.SubsequentSystemConfidentiality) -
                         GetMetricLevel_SC_SI_SA(maxVector.SubsequentSystemConfidentiality);
            if (distanceSC < 0)
            {
                continue;
            }

            distanceSI = GetMetricLevel_SC_SI_SA(this.SubsequentSystemIntegrity) -
                         GetMetricLevel_SC_SI_SA(maxVector.SubsequentSystemIntegrity);
            if (distanceSI < 0)
            {
                continue;
            }

            distanceSA = GetMetricLevel_SC_SI_SA(this.SubsequentSystemAvailability) -
                         GetMetricLevel_SC_SI_SA(maxVector.SubsequentSystemAvailability);
            if (distanceSA < 0)
            {
                continue;
            }

            // A null requirement counts as High on both sides, which is level 0.
            distanceCR = GetMetricLevel_CR_IR_AR(this.ConfidentialityRequirements ?? RequirementsMetric.High) -
                         GetMetricLevel_CR_IR_AR(maxVector.ConfidentialityRequirements ?? RequirementsMetric.High);
            if (distanceCR < 0)
            {
                continue;
            }

            distanceIR = GetMetricLevel_CR_IR_AR(this.IntegrityRequirements ?? RequirementsMetric.High) -
                         GetMetricLevel_CR_IR_AR(maxVector.IntegrityRequirements ?? RequirementsMetric.High);
            if (distanceIR < 0)
            {
                continue;
            }

            distanceAR = GetMetricLevel_CR_IR_AR(this.AvailabilityRequirements ?? RequirementsMetric.High) -
                         GetMetricLevel_CR_IR_AR(maxVector.AvailabilityRequirements ?? RequirementsMetric.High);
            if (distanceAR < 0)
            {
                continue;
            }

            // Reached only when all fourteen distances are non-negative, so the first candidate
            // that is at least as severe on every metric is the one kept.
            break;
        }

        // Distances are summed per axis; eq3 also carries the CR/IR/AR distances, and Eq5 has no
        // distance sum.
        var eq1 = distanceAV + distancePR + distanceUI;
        var eq2 = distanceAC + distanceAT;
        var eq3 = distanceVC + distanceVI + distanceVA + distanceCR + distanceIR + distanceAR;
        var eq4 = distanceSC + distanceSI + distanceSA;

        // Metric levels and maximum depths are both counted in multiples of this 0.1 step.
        var stepSize = 0.1M;

        // Each value is the gap between the class score and one next-lower class score. It is null
        // when that neighbour's lookup is null, which leaves the axis out of the average below.
        var eq1next_low = eq1NextLowerLookup != null ? value - eq1NextLowerLookup : null;
        var eq2next_low = eq2NextLowerLookup != null ? value - eq2NextLowerLookup : null;
        var eq3eq6next_low = eq3eq6NextLowerLookup != null ? value - eq3eq6NextLowerLookup : null;
        var eq4next_low = eq4NextLowerLookup != null ? value - eq4NextLowerLookup : null;
        var eq5next_low = eq5NextLowerLookup != null ? value - eq5NextLowerLookup : null;

        decimal eq1_step = default, eq2_step = default, eq3eq6_step = default, eq4_step = default, eq5_step = default;

        // The largest distance an axis can reach within its class, in step units; for example,
        // GetMaxSeverity_Eq1(1) = 4 gives 0.4.
        var eq1MaxDepth = GetMaxSeverity_Eq1(mac.Eq1).GetValueOrDefault() * stepSize;
        var eq2MaxDepth = GetMaxSeverity_Eq2(mac.Eq2).GetValueOrDefault() * stepSize;
        var eq3eq6MaxDepth = GetMaxSeverity_Eq3_Eq6(mac.Eq3, mac.Eq6).GetValueOrDefault() * stepSize;
        var eq4MaxDepth = GetMaxSeverity_Eq4(mac.Eq4).GetValueOrDefault() * stepSize;

        // Counts the axes that have a lower neighbour; this count is the divisor for the mean
        // step.
        var lowerNeighbourCount = 0;

        if (eq1next_low != null)
        {
            lowerNeighbourCount++;
            // The share of the class depth that the vector has used up; for example, an eq1
            // distance of 0.1 in class Eq1 = 1 (depth 0.4) gives a step of 0.25.
            eq1_step = eq1 / eq1MaxDepth;
        }

        if (eq2next_low != null)
        {
            lowerNeighbourCount++;
            eq2_step = eq2 / eq2MaxDepth;
        }

        if (eq3eq6next_low != null)
        {
            lowerNeighbourCount++;
            eq3eq6_step = eq3 / eq3eq6MaxDepth;
        }

        if (eq4next_low != null)
        {
            lowerNeighbourCount++;
            eq4_step = eq4 / eq4MaxDepth;
        }

        if (eq5next_low != null)
        {
            lowerNeighbourCount++;
            // Eq5 counts toward the divisor but adds nothing, because its step is always 0.
            eq5_step = 0;
        }

        decimal meanStep;
        if (lowerNeighbourCount == 0)
        {
            // no lower equivalence class exists, so nothing is subtracted
            meanStep = 0;
        }
        else
        {
            // The weighted gaps are summed, and an axis with a null gap adds 0 through
            // GetValueOrDefault. Example: a value of 8.0 with only an Eq1 neighbour at 7.0 and an
            // eq1_step of 0.25 gives 1.0 × 0.25 = 0.25. Dividing by 1 leaves 0.25, so the score
            // becomes 7.75, which rounds to 7.8.
            meanStep = (eq1next_low * eq1_step).GetValueOrDefault()
                       + (eq2next_low * eq2_step).GetValueOrDefault()
                       + (eq3eq6next_low * eq3eq6_step).GetValueOrDefault()
                       + (eq4next_low * eq4_step).GetValueOrDefault()
                       + (eq5next_low * eq5_step).GetValueOrDefault();

            // Averages over the axes that have a neighbour, not over all five.
            meanStep /= lowerNeighbourCount;
        }

        // Subtract the mean step from the initial score
        value -= meanStep;

        // Clamp to the floor/ceiling of 0.0/10.0
        if (value < 0)
        {
            value = 0;
        }

        if (value > 10)
        {
            value = 10;
        }

        // Halves round away from zero, so 4.25 becomes 4.3.
        return Math.Round(value, 1, MidpointRounding.AwayFromZero);
    }  
    
    /// <summary>
    /// Maximum depth within the class for each Eq1 level, in 0.1 units; levels outside 0 to 2
    /// return null.
    /// </summary>
    private static decimal? GetMaxSeverity_Eq1(int n)
    {
        return n switch
        {
            0 => 1,
            1 => 4,
            2 => 5,
            _ => null
        };
    }

    /// <summary>
    /// Eq2 depth for levels 0 and 1; any other level gives null.
    /// </summary>
    private static decimal? GetMaxSeverity_Eq2(int n)
    {
        return n switch
        {
            0 => 1,
            1 => 2,
            _ => null
        };
    }

    /// <summary>
    /// Depth for the joint Eq3/Eq6 pair. (2,0) is null, and GetEquivalentClassVector never produces
    /// that pair; (2,2) and every unlisted pair are null too.
    /// </summary>
    private static decimal? GetMaxSeverity_Eq3_Eq6(int n, int m)
    {
        return (n, m) switch
        {
            (0, 0) => 7,
            (0, 1) => 6,
            (1, 0) => 8,
            (1, 1) => 8,
            (2, 0) => null,
            (2, 1) => 10,
            (2, 2) => null,
            _ => null
        };
    }

    /// <summary>
    /// Eq4 depth for levels 0 to 2; any other value gives null.
    /// </summary>
    private static decimal? GetMaxSeverity_Eq4(int n)
    {
        return n switch
        {
            0 => 6,
            1 => 5,
            2 => 4,
            _ => null
        };
    }

    /// <summary>
    /// Severity level in 0.1 steps, with 0 for the most severe value; an enum value outside the
    /// listed members throws ArgumentOutOfRangeException.
    /// </summary>
    private static decimal GetMetricLevel_AV(AttackVectorMetric av)
    {
        return av switch
        {
            AttackVectorMetric.Network => 0,
            AttackVectorMetric.Adjacent => 0.1M,
            AttackVectorMetric.Local => 0.2M,
            AttackVectorMetric.Physical => 0.3M,
            _ => throw new ArgumentOutOfRangeException(nameof(av))
        };
    }

    private static decimal GetMetricLevel_PR(Metric pr)
    {
        return pr switch
        {
            Metric.None => 0,
            Metric.Low => 0.1M,
            Metric.High => 0.2M,
            _ => throw new ArgumentOutOfRangeException(nameof(pr))
        };
    }

    private static decimal GetMetricLevel_UI(UserInteractionMetric ui)
    {
        return ui switch
        {
            UserInteractionMetric.None => 0,
            UserInteractionMetric.Passive => 0.1M,
            UserInteractionMetric.Active => 0.2M,
            _ => throw new ArgumentOutOfRangeException(nameof(ui))
        };
    }

    private static decimal GetMetricLevel_AC(AttackComplexityMetric ac)
    {
        return ac switch
        {
            AttackComplexityMetric.Low => 0,
            AttackComplexityMetric.High => 0.1M,
            _ => throw new ArgumentOutOfRangeException(nameof(ac))
        };
    }

    private static decimal GetMetricLevel_AT(AttackRequirementsMetric at)
    {
        return at switch
        {
            AttackRequirementsMetric.None => 0,
            AttackRequirementsMetric.Present => 0.1M,
            _ => throw new ArgumentOutOfRangeException(nameof(at))
        };
    }

    /// <summary>
    /// High impact is level 0, so VC:L against a VC:H candidate gives a distance of 0.1.
    /// </summary>
    private static decimal GetMetricLevel_VC_VI_VA(Metric m)
    {
        return m switch
        {
            Metric.High => 0,
            Metric.Low => 0.1M,
            Metric.None => 0.2M,
            _ => throw new ArgumentOutOfRangeException(nameof(m))
        };
    }

    /// <summary>
    /// This scale starts at 0.1 rather than 0; both sides of a distance use the same scale, so the
    /// offset cancels in every difference.
    /// </summary>
    private static decimal GetMetricLevel_SC_SI_SA(Metric m)
    {
        return m switch
        {
            Metric.High => 0.1M,
            Metric.Low => 0.2M,
            Metric.None => 0.3M,
            _ => throw new ArgumentOutOfRangeException(nameof(m))
        };
    }

    /// <summary>
    /// Requirement levels run High 0, Medium 0.1, Low 0.2; a null requirement reaches this method
    /// as High.
    /// </summary>
    private static decimal GetMetricLevel_CR_IR_AR(RequirementsMetric m)
    {
        return m switch
        {
            RequirementsMetric.High => 0,
            RequirementsMetric.Medium => 0.1M,
            RequirementsMetric.Low => 0.2M,
            _ => throw new ArgumentOutOfRangeException(nameof(m))
        };
    }

    /// <summary>
    /// Builds one candidate max vector from one entry of each Composed row; the supplemental
    /// metrics stay null, and scoring never reads them.
    /// </summary>
    private static CVSS4 Create(
        Eq1Vector eq1,
        Eq2Vector eq2,
        Eq3Eq6Vector eq3Eq6,
        Eq4Vector eq4,
        Eq5Vector eq5)
    {
        return new CVSS4
        {
            AttackVector = eq1.AV,
            PrivilegesRequired = eq1.PR,
            UserInteraction = eq1.UI,

            AttackComplexity = eq2.AC,
            AttackRequirements = eq2.AT,

            VulnerableSystemConfidentiality = eq3Eq6.VC,
            VulnerableSystemIntegrity = eq3Eq6.VI,
            VulnerableSystemAvailability = eq3Eq6.VA,

            SubsequentSystemConfidentiality = eq4.SC,
            SubsequentSystemIntegrity = eq4.SI,
            SubsequentSystemAvailability = eq4.SA,

            ConfidentialityRequirements = eq3Eq6.CR,
            IntegrityRequirements = eq3Eq6.IR,
            AvailabilityRequirements = eq3Eq6.AR,

            ExploitMaturity = eq5.E,
        };
    }

    /// <summary>
    /// Reduces the metrics to the class levels that key GlobalLookup.
    /// </summary>
    private EquivalentClassVector GetEquivalentClassVector()
    {
        byte eq1;
        // Examples: AV:N/PR:L/UI:N gives 1, AV:A/PR:N/UI:N gives 1, AV:L/PR:L/UI:P gives 2, and
        // AV:P gives 2 whatever PR and UI are.
        if (this.AttackVector == AttackVectorMetric.Network)
        {
            eq1 = (this.PrivilegesRequired == Metric.None && this.UserInteraction == UserInteractionMetric.None) ? (byte)0 : (byte)1;
        }
        else if ((this.PrivilegesRequired != Metric.None && this.UserInteraction != UserInteractionMetric.None) ||
                 this.AttackVector == AttackVectorMetric.Physical)
        {
            eq1 = 2;
        }
        else
        {
            eq1 = 1;
        }

        // Level 0 only for AC:L together with AT:N; any other pair gives 1.
        byte eq2 = (this.AttackComplexity == AttackComplexityMetric.Low && this.AttackRequirements == AttackRequirementsMetric.None) ? (byte)0 : (byte)1;

        byte eq3;
        // VC:H with VI:H gives 0. Any High among VC, VI and VA otherwise gives 1, for example
        // VC:L/VI:L/VA:H. No High at all gives 2.
        if (this.VulnerableSystemConfidentiality == Metric.High && this.VulnerableSystemIntegrity == Metric.High)
        {
            eq3 = 0;
        }
        else if (this.VulnerableSystemConfidentiality == Metric.High ||
                 this.VulnerableSystemIntegrity == Metric.High ||
                 this.VulnerableSystemAvailability == Metric.High)
        {
            eq3 = 1;
        }
        else
        {
            eq3 = 2;
        }

        // Only 1 or 2 comes out here: 1 when any subsequent-system impact is High, otherwise 2.
        byte eq4 = (this.SubsequentSystemConfidentiality == Metric.High ||
                    this.SubsequentSystemIntegrity == Metric.High ||
                    this.SubsequentSystemAvailability == Metric.High) ? (byte)1 : (byte)2;

        // 0 when at least one vulnerable-system impact is High and its matching requirement is
        // High or absent; for example, VC:H with CR:M, VI:L and VA:L gives 1.
        byte eq6 = ((this.ConfidentialityRequirements ?? RequirementsMetric.High) == RequirementsMetric.High && this.VulnerableSystemConfidentiality == Metric.High) ||
                   ((this.IntegrityRequirements ?? RequirementsMetric.High) == RequirementsMetric.High && this.VulnerableSystemIntegrity == Metric.High) ||
                   ((this.AvailabilityRequirements ?? RequirementsMetric.High) == RequirementsMetric.High && this.VulnerableSystemAvailability == Metric.High)
            ? (byte)0
            : (byte)1;

        // Eq5 is always 0 here, so ExploitMaturity has no effect on the class.
        return new EquivalentClassVector
        {
            Eq1 = eq1,
            Eq2 = eq2,
            Eq3 = eq3,
            Eq4 = eq4,
            Eq5 = 0,
            Eq6 = eq6
        };
    }

    /// <summary>
    /// The band is chosen on the score itself. For example, 3.9 rates Low, and 0.5 rates Low too.
    /// </summary>
    public static string GetQualitativeSeverity(decimal score)
    {
        // Patterns are tested top to bottom and the first match wins: exactly 0 is None, 9 up to
        // 10 is Critical, and negatives or values above 10 fall to Unknown.
        return score switch
        {
            < 0 => "Unknown",
            0 => "None",
            < 4 => "Low",
            < 7 => "Medium",
            < 9 => "High",
            <= 10 => "Critical",
            _ => "Unknown",
        };
    }

    /// <summary>
    /// Parses a CVSS4 vector string.
    /// </summary>
    /// <param name="s">String to parse.</param>
    public static CVSS4 Parse(ReadOnlySpan<char> s)
    {
        // Delegates to TryParse and throws FormatException on any rejection.
        if (TryParse(s, out var value))
            return value;

        throw new FormatException("Invalid CVSS3 vector string.");
    }

    /// <summary>
    /// Reads "/"-separated "KEY:V" segments from left to right, where KEY is one or two letters and
    /// V is a single character. Any duplicate key, unknown value letter or bad separator returns
    /// false and leaves value at default.
    /// </summary>
    public static bool TryParse(ReadOnlySpan<char> s, out CVSS4 value)
    {
        value = default;

        // Anything other than this exact prefix is rejected before any metric is read.
        if (!s.StartsWith("CVSS:4.0/"))
            return false;

        // Each local starts as null so that TryParseMetric can detect a repeated key and reject
        // it.
        AttackVectorMetric? attackVector = null;
        AttackComplexityMetric? attackComplexity = null;
        AttackRequirementsMetric? attackRequirements = null;
        Metric? privilegesRequired = null;
        UserInteractionMetric? userInteraction = null;
        Metric? vulnerableSystemConfidentiality = null;
        Metric? vulnerableSystemIntegrity = null;
        Metric? vulnerableSystemAvailability = null;
        Metric? subsequentSystemConfidentiality = null;
        Metric? subsequentSystemIntegrity = null;
        Metric? subsequentSystemAvailability = null;
        ExploitMaturityMetric? exploitMaturity = null;
        SafetyMetric? safety = null;
        AutomatableMetric? automatable = null;
        ProviderUrgencyMetric? providerUrgency = null;
        RecoveryMetric? recovery = null;
        ValueDensityMetric? valueDensity = null;
        VulnerabilityResponseEffortMetric? vulnerabilityResponseEffort = null;

        s = s["CVSS:4.0/".Length..];

        // Each pass consumes one segment and its trailing '/'; three characters, such as "E:A", is
        // the shortest possible segment.
        while (s.Length >= 3)
        {
            char key;
            // A colon at position 1 marks a one-letter key, with the value at position 2. Letters
            // other than E, S, U, R and V match no case, and such a segment is skipped without
            // error.
            if (s[1] == ':')
            {
                key = s[0];
                switch (key)
                {
                    case 'E':
                        if (!TryParseMetric(s[2], ref exploitMaturity))
                            return false;
                        break;
                    case 'S':
                        if (!TryParseMetric(s[2], ref safety))
                            return false;
                        break;
                    case 'U':
                        if (!TryParseMetric(s[2], ref providerUrgency))
                            return false;
                        break;
                    case 'R':
                        if (!TryParseMetric(s[2], ref recovery))
                            return false;
                        break;
                    case 'V':
                        if (!TryParseMetric(s[2], ref valueDensity))
                            return false;
                        break;
                }

                // Drops the key, colon and value; a value longer than one character leaves a
                // non-'/' character next, and the separator check rejects it.
                s = s[3..];
            }
            else if (s[2] == ':' && s.Length >= 4)
            {
                // For two-letter keys, the inner switch branches on the second letter and the when
                // guard checks the full pair, so "AC" and "VC" share case 'C' but fill different
                // fields.
                var val = s[..2];
                switch (val.Length)
                {
                    case 2:
                        switch (val[1])
                        {
                            case 'V' when val.SequenceEqual("AV"):
                                if (!TryParseMetric(s[3], ref attackVector))
                                    return false;
                                break;

                            case 'C' when val.SequenceEqual("AC"):
                                if (!TryParseMetric(s[3], ref attackComplexity))
                                    return false;
                                break;

                            case 'T' when val.SequenceEqual("AT"):
                                if (!TryParseMetric(s[3], ref attackRequirements))
                                    return false;
                                break;

                            case 'R' when val.SequenceEqual("PR"):
                                if (!TryParseMetric(s[3], ref privilegesRequired))
                                    return false;
                                break;

                            case 'I' when val.SequenceEqual("UI"):
                                if (!TryParseMetric(s[3], ref userInteraction))
                                    return false;
                                break;

                            case 'C' when val.SequenceEqual("VC"):
                                if (!TryParseMetric(s[3], ref vulnerableSystemConfidentiality))
                                    return false;
                                break;

                            case 'I' when val.SequenceEqual("VI"):
                                if (!TryParseMetric(s[3], ref vulnerableSystemIntegrity))
                                    return false;
                                break;

                            case 'A' when val.SequenceEqual("VA"):
                                if (!TryParseMetric(s[3], ref vulnerableSystemAvailability))
                                    return false;
                                break;

                            case 'C' when val.SequenceEqual("SC"):
                                if (!TryParseMetric(s[3], ref subsequentSystemConfidentiality))
                                    return false;
                                break;

                            case 'I' when val.SequenceEqual("SI"):
                                if (!TryParseMetric(s[3], ref subsequentSystemIntegrity))
                                    return false;
                                break;

                            case 'A' when val.SequenceEqual("SA"):
                                if (!TryParseMetric(s[3], ref subsequentSystemAvailability))
                                    return false;
                                break;

                            case 'U' when val.SequenceEqual("AU"):
                                if (!TryParseMetric(s[3], ref automatable))
                                    return false;
                                break;

                            case 'E' when val.SequenceEqual("RE"):
                                if (!TryParseMetric(s[3], ref vulnerabilityResponseEffort))
                                    return false;
                                break;
                        }

                        break;
                }

                // Drops the two-letter key, colon and value, so the next character must be '/' or
                // the end of input; for example, "AV:NN" fails the check below.
                s = s[4..];
            }
            else
            {
                return false;
            }

            // A segment must be followed by '/' or by the end of the input. The slash is consumed
            // here so the next pass starts at a key, and a trailing '/' after the last segment is
            // accepted.
            if (!s.IsEmpty)
            {
                if (s[0] != '/')
                    return false;

                s = s[1..];
            }
        }

        // All eleven base metrics are mandatory; the other metrics may be absent and stay null.
        if (!attackVector.HasValue ||
            !attackComplexity.HasValue ||
            !attackRequirements.HasValue ||
            !privilegesRequired.HasValue ||
            !userInteraction.HasValue ||
            !vulnerableSystemConfidentiality.HasValue ||
            !vulnerableSystemIntegrity.HasValue ||
            !vulnerableSystemAvailability.HasValue ||
            !subsequentSystemConfidentiality.HasValue ||
            !subsequentSystemIntegrity.HasValue ||
            !subsequentSystemAvailability.HasValue
        )
        {
            return false;
        }

        value = new CVSS4
        {
            AttackVector = attackVector.Value,
            AttackComplexity = attackComplexity.Value,
            AttackRequirements = attackRequirements.Value,
            PrivilegesRequired = privilegesRequired.Value,
            UserInteraction = userInteraction.Value,
            VulnerableSystemConfidentiality = vulnerableSystemConfidentiality.Value,
            VulnerableSystemIntegrity = vulnerableSystemIntegrity.Value,
            VulnerableSystemAvailability = vulnerableSystemAvailability.Value,
            SubsequentSystemConfidentiality = subsequentSystemConfidentiality.Value,
            SubsequentSystemIntegrity = subsequentSystemIntegrity.Value,
            SubsequentSystemAvailability = subsequentSystemAvailability.Value,
            ExploitMaturity = exploitMaturity,
            Safety = safety,
            Automatable = automatable,
            ProviderUrgency = providerUrgency,
            Recovery = recovery,
            ValueDensity = valueDensity,
            VulnerabilityResponseEffort = vulnerabilityResponseEffort
        };

        return true;
    }

    /// <summary>
    /// Writes the required metrics in template order, then appends each optional metric that is
    /// present in the fixed order E, S, AU, U, R, V, RE, whatever order they were parsed in.
    /// </summary>
    public bool TryFormat(
        Span<char> destination,
        out int charsWritten)
    {
        // The size check uses the same length rule as ToString, so once it passes, every write
        // below fits.
        if (destination.Length < this.GetRequiredVectorLength())
        {
            charsWritten = 0;
            return false;
        }

        // Copying the template lays down all required keys and separators; only the value slots
        // are written next.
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

        // Appending starts right after the last required value slot.
        charsWritten = TemplateVector.Length;

        // A one-letter key adds 4 characters ("/E:" plus the value); the two-letter keys AU and RE
        // add 5.
        if (this.ExploitMaturity != null)
        {
            "/E:".CopyTo(destination[charsWritten..]);
            destination[charsWritten + 3] = Format(this.ExploitMaturity.GetValueOrDefault());
            charsWritten += 4;
        }

        if (this.Safety != null)
        {
            "/S:".CopyTo(destination[charsWritten..]);
            destination[charsWritten + 3] = Format(this.Safety.GetValueOrDefault());
            charsWritten += 4;
        }

        if (this.Automatable != null)
        {
            "/AU:".CopyTo(destination[charsWritten..]);
            destination[charsWritten + 4] = Format(this.Automatable.GetValueOrDefault());
            charsWritten += 5;
        }

        if (this.ProviderUrgency != null)
        {
            "/U:".CopyTo(destination[charsWritten..]);
            destination[charsWritten + 3] = Format(this.ProviderUrgency.GetValueOrDefault());
            charsWritten += 4;
        }

        if (this.Recovery != null)
        {
            "/R:".CopyTo(destination[charsWritten..]);
            destination[charsWritten + 3] = Format(this.Recovery.GetValueOrDefault());
            charsWritten += 4;
        }

        if (this.ValueDensity != null)
        {
            "/V:".CopyTo(destination[charsWritten..]);
            destination[charsWritten + 3] = Format(this.ValueDensity.GetValueOrDefault());
            charsWritten += 4;
        }

        if (this.VulnerabilityResponseEffort != null)
        {
            "/RE:".CopyTo(destination[charsWritten..]);
            destination[charsWritten + 4] = Format(this.VulnerabilityResponseEffort.GetValueOrDefault());
            charsWritten += 5;
        }

        return true;
    }

    /// <summary>
    /// string.Create allocates exactly GetRequiredVectorLength characters, so TryFormat's size
    /// check passes and its result can be discarded.
    /// </summary>
    public override string ToString()
    {
        return string.Create(
            this.GetRequiredVectorLength(),
            this,
            (span, cvss) => cvss.TryFormat(span, out _)
        );
    }

    /// <summary>
    /// Must add the same amount for each optional metric as TryFormat writes; if the two differ,
    /// ToString produces a wrong string.
    /// </summary>
    private int GetRequiredVectorLength()
    {
        var length = TemplateVector.Length;
        if (this.ExploitMaturity != null)
            length += 4;

        if (this.Safety != null)
            length += 4;

        if (this.Automatable != null)
            length += 5;

        if (this.ProviderUrgency != null)
            length += 4;

        if (this.Recovery != null)
            length += 4;

        if (this.ValueDensity != null)
            length += 4;

        if (this.VulnerabilityResponseEffort != null)
            length += 5;

        return length;
    }

    /// <summary>
    /// Every TryParseMetric overload follows this pattern. A value that is already set means the
    /// key appeared twice, so it returns false. An unknown letter stores null and also returns
    /// false.
    /// </summary>
    private static bool TryParseMetric(char value, ref Metric? metric)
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

    /// <summary>
    /// Throwing counterpart used by the nested Eq*Vector parsers when building the Composed tables;
    /// it accepts 'S' as High so the "SI:S" and "SA:S" entries in Eq4Composed parse.
    /// </summary>
    private static Metric ParseMetric(char value)
    {
        return value switch
        {
            'N' => Metric.None,
            'L' => Metric.Low,
            'H' => Metric.High,
            'S' => Metric.High,
            _ => throw new FormatException(),
        };
    }

    /// <summary>
    /// Requirement letters for the Eq3Eq6 strings; any other letter throws FormatException.
    /// </summary>
    private static RequirementsMetric ParseRequirementsMetric(char value)
    {
        return value switch
        {
            'L' => RequirementsMetric.Low,
            'M' => RequirementsMetric.Medium,
            'H' => RequirementsMetric.High,
            _ => throw new FormatException(),
        };
    }

    /// <summary>
    /// Exploit maturity letters for the Eq5 strings; any other letter throws FormatException.
    /// </summary>
    private static ExploitMaturityMetric ParseExploitMaturityMetric(char value)
    {
        return value switch
        {
            'A' => ExploitMaturityMetric.Attacked,
            'P' => ExploitMaturityMetric.ProofOfConcept,
            'U' => ExploitMaturityMetric.Unreported,
            _ => throw new FormatException(),
        };
    }

    private static bool TryParseMetric(char value, ref AttackVectorMetric? metric)
    {
        if (metric != null)
            return false;

        metric = value switch
        {
            'P' => AttackVectorMetric.Physical,
            'L' => AttackVectorMetric.Local,
            'A' => AttackVectorMetric.Adjacent,
            'N' => AttackVectorMetric.Network,
            _ => null,
        };

        return metric != null;
    }

    private static bool TryParseMetric(char value, ref AttackRequirementsMetric? metric)
    {
        if (metric != null)
            return false;

        metric = value switch
        {
            'N' => AttackRequirementsMetric.None,
            'P' => AttackRequirementsMetric.Present,
            _ => null,
        };

        return metric != null;
    }

    private static bool TryParseMetric(char value, ref AttackComplexityMetric? metric)
    {
        if (metric != null)
            return false;

        metric = value switch
        {
            'H' => AttackComplexityMetric.High,
            'L' => AttackComplexityMetric.Low,
            _ => null,
        };

        return metric != null;
    }

    private static bool TryParseMetric(char value, ref UserInteractionMetric? metric)
    {
        if (metric != null)
            return false;

        metric = value switch
        {
            'N' => UserInteractionMetric.None,
            'P' => UserInteractionMetric.Passive,
            'A' => UserInteractionMetric.Active,
            _ => null,
        };

        return metric != null;
    }

    private static bool TryParseMetric(char value, ref ExploitMaturityMetric? metric)
    {
        if (metric != null)
            return false;

        metric = value switch
        {
            'P' => ExploitMaturityMetric.ProofOfConcept,
            'A' => ExploitMaturityMetric.Attacked,
            'U' => ExploitMaturityMetric.Unreported,
            _ => null,
        };

        return metric != null;
    }

    private static bool TryParseMetric(char value, ref SafetyMetric? metric)
    {
        if (metric != null)
            return false;

        metric = value switch
        {
            'N' => SafetyMetric.Negligible,
            'P' => SafetyMetric.Present,
            _ => null,
        };

        return metric != null;
    }

    private static bool TryParseMetric(char value, ref AutomatableMetric? metric)
    {
        if (metric != null)
            return false;

        metric = value switch
        {
            'N' => AutomatableMetric.No,
            'Y' => AutomatableMetric.Yes,
            _ => null,
        };

        return metric != null;
    }

    private static bool TryParseMetric(char value, ref ProviderUrgencyMetric? metric)
    {
        if (metric != null)
            return false;

        metric = value switch
        {
            'R' => ProviderUrgencyMetric.Red,
            'A' => ProviderUrgencyMetric.Amber,
            'G' => ProviderUrgencyMetric.Green,
            'C' => ProviderUrgencyMetric.Clear,
            _ => null,
        };

        return metric != null;
    }

    private static bool TryParseMetric(char value, ref RecoveryMetric? metric)
    {
        if (metric != null)
            return false;

        metric = value switch
        {
            'A' => RecoveryMetric.Automatic,
            'U' => RecoveryMetric.User,
            'I' => RecoveryMetric.Irrecoverable,
            _ => null,
        };

        return metric != null;
    }

    private static bool TryParseMetric(char value, ref ValueDensityMetric? metric)
    {
        if (metric != null)
            return false;

        metric = value switch
        {
            'C' => ValueDensityMetric.Concentrated,
            'D' => ValueDensityMetric.Diffuse,
            _ => null,
        };

        return metric != null;
    }

    private static bool TryParseMetric(char value, ref VulnerabilityResponseEffortMetric? metric)
    {
        if (metric != null)
            return false;

        metric = value switch
        {
            'L' => VulnerabilityResponseEffortMetric.Low,
            'M' => VulnerabilityResponseEffortMetric.Moderate,
            'H' => VulnerabilityResponseEffortMetric.High,
            _ => null,
        };

        return metric != null;
    }

    /// <summary>
    /// Inverse of TryParseMetric for Metric; values outside None, Low and High throw
    /// ArgumentOutOfRangeException, and TryFormat does not catch it.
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

    /// <summary>
    /// Each Format overload maps an enum member back to the letter that its TryParseMetric overload
    /// accepts, so formatted output can be read back.
    /// </summary>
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

    private static char Format(AttackRequirementsMetric metric)
    {
        return metric switch
        {
            AttackRequirementsMetric.None => 'N',
            AttackRequirementsMetric.Present => 'P',
            _ => throw new ArgumentOutOfRangeException(nameof(metric)),
        };
    }

    private static char Format(UserInteractionMetric metric)
    {
        return metric switch
        {
            UserInteractionMetric.None => 'N',
            UserInteractionMetric.Passive => 'P',
            UserInteractionMetric.Active => 'A',
            _ => throw new ArgumentOutOfRangeException(nameof(metric)),
        };
    }

    private static char Format(ExploitMaturityMetric metric)
    {
        return metric switch
        {
            ExploitMaturityMetric.Attacked => 'A',
            ExploitMaturityMetric.ProofOfConcept => 'P',
            ExploitMaturityMetric.Unreported => 'U',
            _ => throw new ArgumentOutOfRangeException(nameof(metric)),
        };
    }

    private static char Format(SafetyMetric metric)
    {
        return metric switch
        {
            SafetyMetric.Negligible => 'N',
            SafetyMetric.Present => 'P',
            _ => throw new ArgumentOutOfRangeException(nameof(metric)),
        };
    }

    private static char Format(AutomatableMetric metric)
    {
        return metric switch
        {
            AutomatableMetric.No => 'N',
            AutomatableMetric.Yes => 'Y',
            _ => throw new ArgumentOutOfRangeException(nameof(metric)),
        };
    }

    private static char Format(ProviderUrgencyMetric metric)
    {
        return metric switch
        {
            ProviderUrgencyMetric.Clear => 'C',
            ProviderUrgencyMetric.Green => 'G',
            ProviderUrgencyMetric.Amber => 'A',
            ProviderUrgencyMetric.Red => 'R',
            _ => throw new ArgumentOutOfRangeException(nameof(metric)),
        };
    }

    private static char Format(RecoveryMetric metric)
    {
        return metric switch
        {
            RecoveryMetric.Automatic => 'A',
            RecoveryMetric.User => 'U',
            RecoveryMetric.Irrecoverable => 'I',
            _ => throw new ArgumentOutOfRangeException(nameof(metric)),
        };
    }

    private static char Format(ValueDensityMetric metric)
    {
        return metric switch
        {
            ValueDensityMetric.Diffuse => 'D',
            ValueDensityMetric.Concentrated => 'C',
            _ => throw new ArgumentOutOfRangeException(nameof(metric)),
        };
    }

    private static char Format(VulnerabilityResponseEffortMetric metric)
    {
        return metric switch
        {
            VulnerabilityResponseEffortMetric.Low => 'L',
            VulnerabilityResponseEffortMetric.Moderate => 'M',
            VulnerabilityResponseEffortMetric.High => 'H',
            _ => throw new ArgumentOutOfRangeException(nameof(metric)),
        };
    }
}
