namespace Privobex.Security.Scoring;

public sealed partial class CvssScore<TVector>
{
    /// <summary>
    /// The base score is computed once from the vector.
    /// </summary>
    public CvssScore(TVector vector) : base(vector.CalculateBaseScore()) => this.Vector = vector;

    public override string BaseSeverity => TVector.GetQualitativeSeverity(this.BaseScore);
}
