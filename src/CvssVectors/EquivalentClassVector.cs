/*
 * Holds six equivalence-class levels as six consecutive bytes, so the indexer can read them by
 * position through a byte view of the struct. The int-typed Eq properties convert values to byte
 * when setting, so 257 is stored as 1.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Privobex.Security.Scoring.CvssVectors;

/// <summary>
/// A vector of the Equivalent Classes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal readonly record struct EquivalentClassVector(byte eq1, byte eq2, byte eq3, byte eq4, byte eq5, byte eq6)
{
    private readonly byte eq1 = eq1;
    private readonly byte eq2 = eq2;
    private readonly byte eq3 = eq3;
    private readonly byte eq4 = eq4;
    private readonly byte eq5 = eq5;
    private readonly byte eq6 = eq6;

    /// <summary>
    /// Index 0 reads eq1 and 5 reads eq6, because the sequential layout with Pack = 1 keeps the
    /// fields in declaration order. Indexes outside 0 to 5 throw.
    /// </summary>
    public int this[int index] => MemoryMarshal.AsBytes(new ReadOnlySpan<EquivalentClassVector>(in this))[index];
    
    public int Eq1 { get => eq1; init => eq1 = (byte)value; }
    public int Eq2 { get => eq2; init => eq2 = (byte)value; }
    public int Eq3 { get => eq3; init => eq3 = (byte)value; }
    public int Eq4 { get => eq4; init => eq4 = (byte)value; }
    public int Eq5 { get => eq5; init => eq5 = (byte)value; }
    public int Eq6 { get => eq6; init => eq6 = (byte)value; }
    /// <summary>
    /// Eq2 and Eq6 allow 0 to 1. The others allow 0 to 2.
    /// </summary>
    public bool Invalid => Eq1 > 2 || Eq2 > 1 || Eq3 > 2 || Eq4 > 2 || Eq5 > 2 || Eq6 > 1;

    /// <summary>
    /// Levels 0,1,2,0,1,0 print as "012010".
    /// </summary>
    public override string ToString() => $"{eq1}{eq2}{eq3}{eq4}{eq5}{eq6}";
}
