/*
 * Assigns a numeric category from a CVSS score's metrics, a risk profile and a list of CWE
 * identifiers. Everything is computed once in the constructor and stored in Category. Calculate
 * keeps two tallies, one for external and one for internal exposure, and moves both up or down for
 * each metric and profile setting. It clamps them and returns the tally that matches the profile's
 * network exposure.
 */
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

    /// <summary>
    /// A null profile falls back to IRiskProfile.Default, and null CWEs fall back to an empty
    /// array, so Calculate never has to check either for null.
    /// </summary>
    public PvrsCategory(CvssScore score, IRiskProfile? profile, string[]? cwes, bool? category5Eligible)
    {
        this.CvssScore = score;
        this.RiskProfile = profile ?? IRiskProfile.Default;
        this.CWEs = cwes ?? [];
        this.Category5Eligible = category5Eligible;
        // This must come last, because Calculate reads the properties assigned above.
        this.Category = this.Calculate();
    }

    private int Calculate()
    {
        // The base score must equal exactly this value for the result to stay at category 5.
        var category5Score = 10;
        // A null score gives category 1.
        if (this.CvssScore == null)
            return 1;
        // External starts one higher than internal. Each adjustment below moves both tallies,
        // except where a branch says otherwise.
        var externalCategory = 3;
        var internalCategory = 2;

        // A vector other than Network lowers external by two but internal by only one. For
        // example, Local with Low privileges takes external from 3 to 1 and internal from 2 to 0,
        // which is later raised to 1.
        if (this.CvssScore.AttackVector != AttackVectorMetric.Network)
        {
            externalCategory--;
            externalCategory--;
            internalCategory--;
        }

        // High privileges lower both tallies, while Low privileges lower only the internal one.
        if (this.CvssScore.PrivilegesRequired == Metric.High)
        {
            externalCategory--;
            internalCategory--;
        }
        else if (this.CvssScore.PrivilegesRequired == Metric.Low)
        {
            internalCategory--;
        }

        // Because this is an else-if, High complexity and Required interaction together lower the
        // tallies once, not twice.
        if (this.CvssScore.AttackComplexity == AttackComplexityMetric.High)
        {
            externalCategory--;
            internalCategory--;
        }
        else if (this.CvssScore.UserInteraction == UserInteractionMetric.Required)
        {
            externalCategory--;
            internalCategory--;
        }

        if (this.CvssScore.Scope == ScopeMetric.Changed)
        {
            externalCategory++;
            internalCategory++;
        }

        // Confidentiality and Integrity both High raise the tallies, and both None lower them. A
        // mixed pair leaves them unchanged.
        if (this.CvssScore.Integrity == Metric.High && this.CvssScore.Confidentiality == Metric.High)
        {
            externalCategory++;
            internalCategory++;
        }
        else if (this.CvssScore.Integrity == Metric.None && this.CvssScore.Confidentiality == Metric.None)
        {
            externalCategory--;
            internalCategory--;
        }

        // A profile sensitivity adjusts the tallies only when the matching impact is not None.
        // Acceptable lowers them, Unacceptable raises them, and any other level, such as
        // Disruptive, leaves them alone.
        if (this.CvssScore.Availability != Metric.None)
        {
            if (this.RiskProfile.AvailabilitySensitivity == RiskLevel.Acceptable)
            {
                externalCategory--;
                internalCategory--;
            }
            else if (this.RiskProfile.AvailabilitySensitivity == RiskLevel.Unacceptable)
            {
                externalCategory++;
                internalCategory++;
            }
        }

        if (this.CvssScore.Integrity != Metric.None)
        {
            if (this.RiskProfile.IntegritySensitivity == RiskLevel.Acceptable)
            {
                externalCategory--;
                internalCategory--;
            }
            else if (this.RiskProfile.IntegritySensitivity == RiskLevel.Unacceptable)
            {
                externalCategory++;
                internalCategory++;
            }
        }

        if (this.CvssScore.Confidentiality != Metric.None)
        {
            if (this.RiskProfile.ConfidentialitySensitivity == RiskLevel.Acceptable)
            {
                externalCategory--;
                internalCategory--;
            }
            else if (this.RiskProfile.ConfidentialitySensitivity == RiskLevel.Unacceptable)
            {
                externalCategory++;
                internalCategory++;
            }
        }

        if (RiskProfile.AccessInterface != AccessInterface.None)
        {
            // Matching is exact string equality, so an identifier must appear exactly as written
            // here to count.
            if (CWEs.Contains("CWE-79") || CWEs.Contains("CWE-352"))
            {
                externalCategory--;
                internalCategory--;
            }
        }

        // Example: Network vector, no privileges, Low complexity, no interaction, Changed scope,
        // and High confidentiality and integrity take external from 3 to 5. Category 5 is kept
        // only when all of these hold and eligibility is not false, so null counts as eligible.
        // Otherwise it becomes 4.
        if (externalCategory >= 5)
        {
            externalCategory = this.CvssScore.Integrity == Metric.High && this.CvssScore.Confidentiality == Metric.High && this.CvssScore.Scope == ScopeMetric.Changed && this.CvssScore.AttackComplexity == AttackComplexityMetric.Low && this.CvssScore.UserInteraction == UserInteractionMetric.None && this.CvssScore.PrivilegesRequired == Metric.None && this.CvssScore.AttackVector == AttackVectorMetric.Network && this.Category5Eligible != false ? 5 : 4;
        }
        else if (externalCategory < 1)
        {
            externalCategory = 1;
        }

        // Even after the checks above, category 5 drops to 4 unless the base score is exactly 10.
        if (externalCategory == 5 && this.CvssScore.BaseScore != category5Score)
            externalCategory = 4;

        // The internal tally is clamped to the range 1 to 4, so internal exposure can never reach
        // category 5.
        if (internalCategory > 4)
        {
            internalCategory = 4;
        }
        else if (internalCategory < 1)
        {
            internalCategory = 1;
        }

        // Only External selects the external tally. Any other exposure returns the internal one.
        return RiskProfile.NetworkExposure == NetworkExposure.External ? externalCategory : internalCategory;
    }
}
