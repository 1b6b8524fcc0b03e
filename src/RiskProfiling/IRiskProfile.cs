/*
 * Describes how a vulnerability is exposed and how sensitive its availability, integrity and
 * confidentiality are. A shared default instance is supplied for callers that have no profile.
 */
namespace Privobex.Security.Scoring.RiskProfiling;

/// <summary>
/// Represents the risk profile of a vulnerability.
/// </summary>
public interface IRiskProfile
{
    public static readonly IRiskProfile Default = new DefaultRiskProfile();

    NetworkExposure NetworkExposure { get; }
    AccessInterface AccessInterface { get; }
    RiskLevel AvailabilitySensitivity { get; }
    RiskLevel IntegritySensitivity { get; }
    RiskLevel ConfidentialitySensitivity { get; }

    /// <summary>
    /// Gives Internal exposure, a WebBrowser interface and Disruptive sensitivities, so
    /// PvrsCategory uses the internal tally and keeps the CWE check active.
    /// </summary>
    private sealed class DefaultRiskProfile : IRiskProfile
    {
        NetworkExposure IRiskProfile.NetworkExposure => NetworkExposure.Internal;
        AccessInterface IRiskProfile.AccessInterface => AccessInterface.WebBrowser;

        RiskLevel IRiskProfile.AvailabilitySensitivity => RiskLevel.Disruptive;
        RiskLevel IRiskProfile.IntegritySensitivity => RiskLevel.Disruptive;
        RiskLevel IRiskProfile.ConfidentialitySensitivity => RiskLevel.Disruptive;
    }
}
