namespace Privobex.Security.Scoring.RiskProfiling;

public enum NetworkExposure { Internal, External }

public enum AccessInterface { None, WebBrowser }

/// <summary>
/// How far an impact on the asset is tolerated.
/// </summary>
public enum RiskLevel { Acceptable, Disruptive, Unacceptable }
