/*
 * Holds the Attack Vector, Privileges Required and User Interaction triple for the Eq1 group,
 * built from strings such as "AV:A/PR:L/UI:P/" so that Eq1Composed can be written as literals
 * through the implicit conversion. Parse matches the fixed layout with a regex and maps each
 * captured letter through CVSS4's TryParseMetric overloads, throwing FormatException on any
 * mismatch.
 */
using System.Text.RegularExpressions;
using Privobex.Security.Scoring.Metrics;
namespace Privobex.Security.Scoring.CvssVectors;

readonly partial record struct CVSS4
{
    private readonly partial record struct Eq1Vector(AttackVectorMetric AV, Metric PR, UserInteractionMetric UI) : IEquatable<Eq1Vector>
    {
        public static implicit operator Eq1Vector(string s) => Parse(s);
        public static Eq1Vector Parse(string s)
        {
            var m = VectorRegex().Match(s);
            if (!m.Success)
                throw new FormatException();

            // Each slot starts null, so TryParseMetric can fail here only on an unknown letter.
            AttackVectorMetric? av = null;
            if (!TryParseMetric(m.Groups[1].ValueSpan[0], ref av))
                throw new FormatException();

            Metric? pr = null;
            if (!TryParseMetric(m.Groups[2].ValueSpan[0], ref pr))
                throw new FormatException();

            UserInteractionMetric? ui = null;
            if (!TryParseMetric(m.Groups[3].ValueSpan[0], ref ui))
                throw new FormatException();

            return new Eq1Vector(av.GetValueOrDefault(), pr.GetValueOrDefault(), ui.GetValueOrDefault());
        }

        [GeneratedRegex("^AV:(?<1>.)/PR:(?<2>.)/UI:(?<3>.)/$")]
        internal static partial Regex VectorRegex();
    }
}
