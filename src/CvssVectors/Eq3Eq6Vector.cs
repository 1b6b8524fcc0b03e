/*
 * Holds the three vulnerable-system impacts and the three security requirements for the combined
 * Eq3/Eq6 group, parsed from Eq3Eq6Composed literals through the implicit conversion. The regex
 * fixes the order VC, VI, VA, CR, IR, AR, and CVSS4's throwing ParseMetric and
 * ParseRequirementsMetric map each captured letter.
 */
using System.Text.RegularExpressions;
using Privobex.Security.Scoring.Metrics;
namespace Privobex.Security.Scoring.CvssVectors;

readonly partial record struct CVSS4
{
    private readonly partial record struct Eq3Eq6Vector(Metric VC, Metric VI, Metric VA, RequirementsMetric CR, RequirementsMetric IR, RequirementsMetric AR) : IEquatable<Eq3Eq6Vector>
    {
        public static implicit operator Eq3Eq6Vector(string s) => Parse(s);
        public static Eq3Eq6Vector Parse(string s)
        {
            var m = VectorRegex().Match(s);
            if (!m.Success)
                throw new FormatException();

            // Each group captures exactly one character, so ValueSpan[0] is always present.
            var vc = ParseMetric(m.Groups[1].ValueSpan[0]);
            var vi = ParseMetric(m.Groups[2].ValueSpan[0]);
            var va = ParseMetric(m.Groups[3].ValueSpan[0]);
            var cr = ParseRequirementsMetric(m.Groups[4].ValueSpan[0]);
            var ir = ParseRequirementsMetric(m.Groups[5].ValueSpan[0]);
            var ar = ParseRequirementsMetric(m.Groups[6].ValueSpan[0]);

            return new Eq3Eq6Vector(vc, vi, va, cr, ir, ar);
        }

        [GeneratedRegex("^VC:(?<1>.)/VI:(?<2>.)/VA:(?<3>.)/CR:(?<4>.)/IR:(?<5>.)/AR:(?<6>.)/$")]
        internal static partial Regex VectorRegex();
    }
}
