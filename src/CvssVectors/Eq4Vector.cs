/*
 * Holds the three subsequent-system impacts for the Eq4 group, parsed from Eq4Composed literals
 * through the implicit conversion. Letters go through CVSS4's ParseMetric, which also reads 'S' as
 * High.
 */
using System.Text.RegularExpressions;
using Privobex.Security.Scoring.Metrics;
namespace Privobex.Security.Scoring.CvssVectors;

readonly partial record struct CVSS4
{
    private readonly partial record struct Eq4Vector(Metric SC, Metric SI, Metric SA) : IEquatable<Eq4Vector>
    {
        public static implicit operator Eq4Vector(string s) => Parse(s);
        public static Eq4Vector Parse(string s)
        {
            var m = VectorRegex().Match(s);
            if (!m.Success)
                throw new FormatException();

            var sc = ParseMetric(m.Groups[1].ValueSpan[0]);
            var si = ParseMetric(m.Groups[2].ValueSpan[0]);
            var sa = ParseMetric(m.Groups[3].ValueSpan[0]);

            return new Eq4Vector(sc, si, sa);
        }

        [GeneratedRegex("^SC:(?<1>.)/SI:(?<2>.)/SA:(?<3>.)/$")]
        internal static partial Regex VectorRegex();
    }
}
