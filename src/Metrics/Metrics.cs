namespace Privobex.Security.Scoring.Metrics;

/// <summary>
/// An impact or privilege level; None must stay 0, since CVSS4 tests the OR of its impacts against
/// None and compares impacts by this order.
/// </summary>
public enum Metric { None, Low, High }

public enum AttackVectorMetric { Network, Adjacent, Local, Physical }

public enum AttackComplexityMetric { Low, High }

public enum UserInteractionMetric { None, Required, Active }

public enum ScopeMetric { Unchanged, Changed }

public enum AttackRequirementsMetric { None, Present }

public enum RequirementsMetric { Low, Medium, High }

public enum ExploitMaturityMetric { Attacked, ProofOfConcept, Unreported }

public enum SafetyMetric { Negligible, Present }

public enum AutomatableMetric { No, Yes }

public enum ProviderUrgencyMetric { Clear, Green, Amber, Red }

public enum RecoveryMetric { Automatic, User, Irrecoverable }

public enum ValueDensityMetric { Diffuse, Concentrated }

public enum VulnerabilityResponseEffortMetric { Low, Moderate, High }

public enum AccessVectorMetric { Local, AdjacentNetwork, Network }

public enum AccessComplexityMetric { High, Medium, Low }

public enum AuthenticationMetric { Multiple, Single, None }
