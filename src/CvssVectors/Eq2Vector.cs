/*
 * Holds the Attack Complexity and Attack Requirements pair for the Eq2 group, parsed from strings
 * such as "AC:H/AT:N/" so that Eq2Composed can be written as literals through the implicit
 * conversion. Parse throws FormatException when the layout or a letter does not match.
 */
using System.Text.RegularExpressions;
using Privobex.Security.Scoring.Metrics;
namespace Privobex.Security.Scoring.CvssVectors;

readonly partial record struct CVSS4
{
    private readonly partial record struct Eq2Vector(AttackComplexityMetric AC, AttackRequirementsMetric AT) : IEquatable<Eq2Vector>
    {
        public static implicit operator Eq2Vector(string s) => Parse(s);
        public static Eq2Vector Parse(string s)
        {
            var m = VectorRegex().Match(s);
            if (!m.Success)
                throw new FormatException();

            AttackComplexityMetric? ac = null;
            if (!TryParseMetric(m.Groups[1].ValueSpan[0], ref ac))
                throw new FormatException();

            AttackRequirementsMetric? at = null;
            if (!TryParseMetric(m.Groups[2].ValueSpan[0], ref at))
                throw new FormatException();

            return new Eq2Vector(ac.GetValueOrDefault(), at.GetValueOrDefault());
        }

        /// <summary>
        /// Anchored at both ends, one character per value and a trailing slash required.
        /// </summary>
        [GeneratedRegex("^AC:(?<1>.)/AT:(?<2>.)/$")]
        internal static partial Regex VectorRegex();
    }
}
