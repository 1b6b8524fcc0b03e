namespace Privobex.Security.Scoring.Metrics;

/// <summary>
/// The metrics that every CVSS version exposes, mapped onto the version 3 shape.
/// </summary>
public interface ICvssCommonMetrics
{
    decimal Version { get; }
    AttackVectorMetric AttackVector { get; }
    AttackComplexityMetric AttackComplexity { get; }
    Metric PrivilegesRequired { get; }
    UserInteractionMetric UserInteraction { get; }
    ScopeMetric Scope { get; }
    Metric Confidentiality { get; }
    Metric Integrity { get; }
    Metric Availability { get; }
}
