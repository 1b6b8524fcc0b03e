using Privobex.Security.Scoring;

// Scores each argument as a caller of the library does, one line a vector.
foreach (var arg in args)
{
    if (CvssScore.TryParse(arg, out var score))
        Console.WriteLine($"{score} version {score.Version} score {score.BaseScore} {score.BaseSeverity} PVRS {new PvrsCategory(score, null, null, null).Category}");
    else
        Console.WriteLine($"{arg}: not a CVSS vector");
}
