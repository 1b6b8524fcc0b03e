/*
 * Holds the Exploit Maturity value for the Eq5 group, parsed from literals such as "E:A/" through
 * the implicit conversion. An unknown letter makes ParseExploitMaturityMetric throw
 * FormatException.
 */
using System.Text.RegularExpressions;
using Privobex.Security.Scoring.Metrics;
namespace Privobex.Security.Scoring.CvssVectors;

readonly partial record struct CVSS4
{
    private readonly partial record struct Eq5Vector(ExploitMaturityMetric E) : IEquatable<Eq5Vector>
    {
        public static implicit operator Eq5Vector(string s) => Parse(s);
        public static Eq5Vector Parse(string s)
        {
            var m = VectorRegex().Match(s);
            if (!m.Success)
                throw new FormatException();

            var e = ParseExploitMaturityMetric(m.Groups[1].ValueSpan[0]);

            return new Eq5Vector(e);
        }

        [GeneratedRegex("^E:(?<1>.)/$")]
        internal static partial Regex VectorRegex();
    }
}
