using Privobex.Security.Scoring.Metrics;
using Privobex.Security.Scoring.RiskProfiling;

namespace Privobex.Security.Scoring;

public sealed class PvrsCategory
{
    public CvssScore? CvssScore { get; }
    public IRiskProfile RiskProfile { get; }
    public string[] CWEs { get; }
    public int Category { get; }
    public bool? Category5Eligible { get; }

    public PvrsCategory(CvssScore score, IRiskProfile? profile, string[]? cwes, bool? category5Eligible)
    {
        this.CvssScore = score;
        this.RiskProfile = profile ?? IRiskProfile.Default;
        this.CWEs = cwes ?? [];
        this.Category5Eligible = category5Eligible;
        this.Category = this.Calculate();
    }

    /// <summary>
    /// Starts from 3 for external exposure and 2 for internal, then adjusts both by the same vector
    /// and profile rules. Example: an adjacent attack vector with high privileges and nothing else
    /// set gives 0 and 0, which are clamped to 1 and 1.
    /// </summary>
    private int Calculate()
    {
        var PVRS5Flag = 10;
        // A null score gives category 1; the null-conditional checks below are then always reached
        // with a score.
        if (this.CvssScore == null)
            return 1;
        var PVRS0 = 3;
        var PVRS1 = 2;

        if (this.CvssScore?.AttackVector != AttackVectorMetric.Network)
        {
            PVRS0--;
            PVRS0--;
            PVRS1--;
        }

        if (this.CvssScore?.PrivilegesRequired == Metric.High)
        {
            PVRS0--;
            PVRS1--;
        }
        else if (this.CvssScore?.PrivilegesRequired == Metric.Low)
        {
            PVRS1--;
        }

        if (this.CvssScore?.AttackComplexity == AttackComplexityMetric.High)
        {
            PVRS0--;
            PVRS1--;
        }
        else if (this.CvssScore?.UserInteraction == UserInteractionMetric.Required)
        {
            PVRS0--;
            PVRS1--;
        }

        if (this.CvssScore?.Scope == ScopeMetric.Changed)
        {
            PVRS0++;
            PVRS1++;
        }

        if (this.CvssScore?.Integrity == Metric.High && this.CvssScore?.Confidentiality == Metric.High)
        {
            PVRS0++;
            PVRS1++;
        }
        else if (this.CvssScore?.Integrity == Metric.None && this.CvssScore?.Confidentiality == Metric.None)
        {
            PVRS0--;
            PVRS1--;
        }

        // Each impact that is not None is weighed by the profile's tolerance: Acceptable lowers by
        // one, Unacceptable raises by one, and any other level leaves the values as they are.
        if (this.CvssScore?.Availability != Metric.None)
        {
            if (this.RiskProfile.AvailabilitySensitivity == RiskLevel.Acceptable)
            {
                PVRS0--;
                PVRS1--;
            }
            else if (this.RiskProfile.AvailabilitySensitivity == RiskLevel.Unacceptable)
            {
                PVRS0++;
                PVRS1++;
            }
        }

        if (this.CvssScore?.Integrity != Metric.None)
        {
            if (this.RiskProfile.IntegritySensitivity == RiskLevel.Acceptable)
            {
                PVRS0--;
                PVRS1--;
            }
            else if (this.RiskProfile.IntegritySensitivity == RiskLevel.Unacceptable)
            {
                PVRS0++;
                PVRS1++;
            }
        }

        if (this.CvssScore?.Confidentiality != Metric.None)
        {
            if (this.RiskProfile.ConfidentialitySensitivity == RiskLevel.Acceptable)
            {
                PVRS0--;
                PVRS1--;
            }
            else if (this.RiskProfile.ConfidentialitySensitivity == RiskLevel.Unacceptable)
            {
                PVRS0++;
                PVRS1++;
            }
        }

        // These two weaknesses lower the category only when some access interface exists.
        if (RiskProfile.AccessInterface != AccessInterface.None)
        {
            if (CWEs.Contains("CWE-79") || CWEs.Contains("CWE-352"))
            {
                PVRS0--;
                PVRS1--;
            }
        }

        // Category 5 needs the most severe network vector and must not be marked ineligible; a
        // null eligibility still qualifies. Otherwise any value of 5 or more is capped at 4.
        if (PVRS0 >= 5)
        {
            PVRS0 = this.CvssScore?.Integrity == Metric.High && this.CvssScore?.Confidentiality == Metric.High && this.CvssScore?.Scope == ScopeMetric.Changed && this.CvssScore?.AttackComplexity == AttackComplexityMetric.Low && this.CvssScore?.UserInteraction == UserInteractionMetric.None && this.CvssScore?.PrivilegesRequired == Metric.None && this.CvssScore?.AttackVector == AttackVectorMetric.Network && this.Category5Eligible != false ? 5 : 4;
        }
        else if (PVRS0 < 1)
        {
            PVRS0 = 1;
        }

        // Category 5 also needs a base score of exactly 10.
        if (PVRS0 == 5 && this.CvssScore?.BaseScore != PVRS5Flag)
            PVRS0 = 4;

        if (PVRS1 > 4)
        {
            PVRS1 = 4;
        }
        else if (PVRS1 < 1)
        {
            PVRS1 = 1;
        }

        // External exposure uses the 1–5 scale; every other exposure uses the 1–4 scale.
        return RiskProfile.NetworkExposure == NetworkExposure.External ? PVRS0 : PVRS1;
    }
}
