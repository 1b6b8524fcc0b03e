/*
 * Holds the record structs for one equivalence group's metrics each, built from fixed strings such
 * as "AV:N/PR:N/UI:N/". An implicit string conversion calls Parse, which matches a generated regex
 * that captures one character per metric and converts each with the outer CVSS4 parsers; a
 * mismatch throws FormatException. The Composed tables in CVSS4 depend on these conversions, and
 * Create copies their fields into candidate vectors.
 */
using System.Text.RegularExpressions;

#nullable enable

namespace Privobex.Security.Scoring.Cvss4;

public readonly partial record struct CVSS4
{
    private readonly partial record struct Eq1Vector(
        AttackVectorMetric AV,
        Metric PR,
        UserInteractionMetric UI)
    {
        /// <summary>
        /// Lets the Composed array literals list plain strings; each conversion parses and may
        /// throw.
        /// </summary>
        public static implicit operator Eq1Vector(string s) => Parse(s);

        public static Eq1Vector Parse(string s)
        {
            // The anchored pattern demands this exact key order and a trailing '/', and each group
            // captures exactly one character, so ValueSpan[0] below always exists.
            var match = VectorRegex().Match(s);
            if (!match.Success)
                throw new FormatException();

            AttackVectorMetric? av = null;
            // The locals start as null, so the duplicate check in TryParseMetric never fires; a
            // failure here can only mean an unknown letter.
            if (!TryParseMetric(match.Groups[1].ValueSpan[0], ref av))
                throw new FormatException();
            Metric? pr = null;
            if (!TryParseMetric(match.Groups[2].ValueSpan[0], ref pr))
                throw new FormatException();
            UserInteractionMetric? ui = null;
            if (!TryParseMetric(match.Groups[3].ValueSpan[0], ref ui))
                throw new FormatException();

            // The null-forgiving operators rest on the checks above, since each TryParseMetric
            // returned true only after storing a value.
            return new Eq1Vector(av!.Value, pr!.Value, ui!.Value);
        }

        /// <summary>
        /// Groups are named by number with (?&lt;1&gt;), so Groups[1] to Groups[3] follow the
        /// metric order.
        /// </summary>
        [GeneratedRegex("^AV:(?<1>.)/PR:(?<2>.)/UI:(?<3>.)/$")]
        internal static partial Regex VectorRegex();
    }

    private readonly partial record struct Eq2Vector(AttackComplexityMetric AC, AttackRequirementsMetric AT)
    {
        public static implicit operator Eq2Vector(string s) => Parse(s);

        public static Eq2Vector Parse(string s)
        {
            var match = VectorRegex().Match(s);
            if (!match.Success)
                throw new FormatException();

            AttackComplexityMetric? ac = null;
            if (!TryParseMetric(match.Groups[1].ValueSpan[0], ref ac))
                throw new FormatException();
            AttackRequirementsMetric? at = null;
            if (!TryParseMetric(match.Groups[2].ValueSpan[0], ref at))
                throw new FormatException();

            return new Eq2Vector(ac!.Value, at!.Value);
        }

        [GeneratedRegex("^AC:(?<1>.)/AT:(?<2>.)/$")]
        internal static partial Regex VectorRegex();
    }

    private readonly partial record struct Eq3Eq6Vector(
        Metric VC,
        Metric VI,
        Metric VA,
        RequirementsMetric CR,
        RequirementsMetric IR,
        RequirementsMetric AR)
    {
        public static implicit operator Eq3Eq6Vector(string s) => Parse(s);

        public static Eq3Eq6Vector Parse(string s)
        {
            var match = VectorRegex().Match(s);
            if (!match.Success)
                throw new FormatException();

            // Unlike Eq1Vector and Eq2Vector, this uses the throwing parsers, so it accepts 'S'
            // for the impact metrics.
            var vc = ParseMetric(match.Groups[1].ValueSpan[0]);
            var vi = ParseMetric(match.Groups[2].ValueSpan[0]);
            var va = ParseMetric(match.Groups[3].ValueSpan[0]);
            var cr = ParseRequirementsMetric(match.Groups[4].ValueSpan[0]);
            var ir = ParseRequirementsMetric(match.Groups[5].ValueSpan[0]);
            var ar = ParseRequirementsMetric(match.Groups[6].ValueSpan[0]);

            return new Eq3Eq6Vector(vc, vi, va, cr, ir, ar);
        }

        [GeneratedRegex("^VC:(?<1>.)/VI:(?<2>.)/VA:(?<3>.)/CR:(?<4>.)/IR:(?<5>.)/AR:(?<6>.)/$")]
        internal static partial Regex VectorRegex();
    }

    private readonly partial record struct Eq4Vector(
        Metric SC,
        Metric SI,
        Metric SA)
    {
        public static implicit operator Eq4Vector(string s) => Parse(s);

        public static Eq4Vector Parse(string s)
        {
            var match = VectorRegex().Match(s);
            if (!match.Success)
                throw new FormatException();

            // ParseMetric maps 'S' to High, which is how "SC:H/SI:S/SA:S/" becomes an Eq4Vector.
            var sc = ParseMetric(match.Groups[1].ValueSpan[0]);
            var si = ParseMetric(match.Groups[2].ValueSpan[0]);
            var sa = ParseMetric(match.Groups[3].ValueSpan[0]);

            return new Eq4Vector(sc, si, sa);
        }

        [GeneratedRegex("^SC:(?<1>.)/SI:(?<2>.)/SA:(?<3>.)/$")]
        internal static partial Regex VectorRegex();
    }

    private readonly partial record struct Eq5Vector(ExploitMaturityMetric E)
    {
        public static implicit operator Eq5Vector(string s) => Parse(s);

        public static Eq5Vector Parse(string s)
        {
            var match = VectorRegex().Match(s);
            if (!match.Success)
                throw new FormatException();

            // Accepts only A, P or U; any other letter throws FormatException.
            var e = ParseExploitMaturityMetric(match.Groups[1].ValueSpan[0]);

            return new Eq5Vector(e);
        }

        [GeneratedRegex("^E:(?<1>.)/$")]
        internal static partial Regex VectorRegex();
    }

}
