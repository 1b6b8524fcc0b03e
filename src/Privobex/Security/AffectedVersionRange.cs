/*
 * Models which versions a security advisory affects, as a struct over one untyped field holding
 * nothing (every version), an exact version string, one bounded interval, or an array of such
 * values. Values come from the factory methods or from Parse, which reads comma-separated lists
 * mixing bracket intervals such as "[1.0,2.0)", operator forms such as ">=1.0 <2.0" and bare
 * versions. Formatting switches on the stored object's type: the default format writes bracket
 * notation that Parse reads back, "D" writes readable text with ≥ and ≤, and "C" writes operator
 * pairs with list entries separated by '|'. The nested interval class formats one interval and
 * returns false when the buffer is shorter than its worst-case length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Privobex.Security;

public readonly partial struct AffectedVersionRange : IParsable<AffectedVersionRange>, ISpanFormattable
{
    /// <summary>
    /// The default struct has null data, so every uninitialized value formats the same as All: "*"
    /// or, for "D", "(all)".
    /// </summary>
    public static readonly AffectedVersionRange All = default;

    /// <summary>
    /// Holds null for all versions, a string for one exact version, a
    /// SingleVulnerabilityVersionRange, or an array of SingleVulnerabilityVersionRange or
    /// AffectedVersionRange; every formatting and query method switches on these cases.
    /// </summary>
    private readonly object? data;

    /// <summary>
    /// A null version leaves data null, so it yields All rather than an exact-version value.
    /// </summary>
    public AffectedVersionRange(string version) => this.data = version;

    public static AffectedVersionRange Single(string version) => new(version);
    public static AffectedVersionRange Minimum(string version, bool exclusive) => CreateInternal(version, exclusive, null, false);
    public static AffectedVersionRange Maximum(string version, bool exclusive) => CreateInternal(null, false, version, exclusive);
    public static AffectedVersionRange Range(string minVersion, bool minExclusive, string maxVersion, bool maxExclusive) => CreateInternal(minVersion, minExclusive, maxVersion, maxExclusive);
    /// <summary>
    /// Null or empty input gives All and a single element is returned unwrapped, so the array built
    /// here always has at least two entries. Elements can themselves be lists; formatting recurses
    /// into them.
    /// </summary>
    public static AffectedVersionRange Multiple(IEnumerable<AffectedVersionRange>? ranges)
    {
        if (ranges is null)
            return All;

        var array = ranges.ToArray();
        if (array.Length is 0)
            return All;
        if (array.Length is 1)
            return array[0];
        return new(array);
    }
    public static AffectedVersionRange Multiple(params AffectedVersionRange[] ranges) => Multiple((IEnumerable<AffectedVersionRange>)ranges);

    /// <summary>
    /// Stores any data case directly; Parse passes its entries here typed as object, so even a bare
    /// version string from ParseOne is stored through this constructor.
    /// </summary>
    private AffectedVersionRange(object data) => this.data = data;

    public static AffectedVersionRange Parse(string s)
    {
        var trimmed = s?.Trim();
        // Null, whitespace, "(all)" in any letter case, and "*" all mean every version.
        if (string.IsNullOrEmpty(trimmed) || trimmed.Equals("(all)", StringComparison.OrdinalIgnoreCase) || trimmed.Equals("*"))
            return All;

        var ranges = new List<object>();

        // parseNext consumes one entry from the front of trimmed per call and returns false once
        // nothing is left.
        while (parseNext())
        {
        }

        if (ranges.Count == 0)
            return All;

        // One entry is stored unwrapped; more become an array of wrapper structs, which formatting
        // handles through the AffectedVersionRange[] case.
        if (ranges.Count == 1)
            return new(ranges[0]);

        return new(ranges.Select(r => new AffectedVersionRange(r)).ToArray());

        bool parseNext()
        {
            // The bracket form is tried first because it contains its own comma, which the split
            // below would cut through; the pattern is anchored, so it only matches at the front of
            // what is left.
            var match = RangeRegex().Match(trimmed);
            if (match.Success)
            {
                // Group 1 is the opening bracket: "(" makes the lower bound exclusive, "["
                // inclusive.
                var minExclusive = match.Groups[1].ValueSpan.Equals("(", StringComparison.Ordinal);
                var min = match.Groups[2].Value;
                var max = min;
                var maxExclusive = false;
                if (match.Groups[3].Success) // preferred (\d.\d, \d.\d)
                    max = match.Groups[3].Value;

                // Group 4 is required by the pattern, so a bracket entry without a second value
                // ends with no upper bound; "[1.0]" becomes an inclusive minimum of 1.0 and
                // nothing above.
                if (!match.Groups[3].Success && match.Groups[4].Success) // invalid, but exists: (\d.\d)
                    max = null;

                // Group 4 may carry a leading comma, as in "[1.0,)"; only a lone ")" counts as
                // exclusive, and the comma case already has no maximum.
                if (match.Groups[4].Success)
                    maxExclusive = match.Groups[4].ValueSpan.Equals(")", StringComparison.Ordinal);

                ranges.Add(new SingleVulnerabilityVersionRange(minExclusive, min, maxExclusive, max));

                // Drops the matched text plus separating commas and spaces; "[1.0,2.0),3.0" leaves
                // "3.0", which the next call reads through the split branch.
                trimmed = trimmed[match.Length..].Trim().TrimStart(',').Trim();

                return trimmed.Length != 0;
            }
            else
            {
                // Splits at the first comma only; String.Split always returns at least one
                // element, so split[0] exists.
                var split = trimmed.Split([','], 2);
                if (split.Length is 0)
                    return false;

                // ParseOne throws ArgumentException for a malformed operator entry, which aborts
                // the whole parse.
                ranges.Add(ParseOne(split[0].Trim()));
                if (split.Length is 1)
                    return false;

                // Cuts past the first comma in the untrimmed text; split[0] is still untrimmed
                // here, so its length matches the original prefix.
                trimmed = trimmed[(split[0].Length + 1)..].Trim();
                return true;
            }
        }
    }

    public override string ToString() => this.ToString(null, null);
    /// <summary>
    /// Writes into a caller buffer and returns false when a piece does not fit; "D" and "C" select
    /// the readable and operator styles, any other format the bracket style.
    /// </summary>
    public bool TryFormat(Span<char> destination, out int charsWritten, ReadOnlySpan<char> format = default, IFormatProvider? provider = null)
    {
        charsWritten = 0;
        var dash = format.Equals("D", StringComparison.Ordinal);
        var commaSep = format.Equals("C", StringComparison.Ordinal);

        switch (data)
        {
            case null:
                var allText = dash || commaSep ? "(all)" : "*";
                if (!allText.TryCopyTo(destination))
                    return false;
                charsWritten = allText.Length;
                return true;
            case string asString:
                if (!asString.TryCopyTo(destination))
                    return false;
                charsWritten = asString.Length;
                return true;
            case SingleVulnerabilityVersionRange asSingleVulnerabilityVersionRange:
                return asSingleVulnerabilityVersionRange.TryFormat(destination, out charsWritten, format, provider);
            case SingleVulnerabilityVersionRange[] asArray:
                var destination2 = destination;
                foreach (var item in asArray)
                {
                    if (!item.TryFormat(destination2, out var n, format, provider))
                        return false;

                    destination2 = destination2[n..];
                    // A separator follows every item: ", " for "D", "|" for "C", "," otherwise.
                    var sep = dash ? ", " : commaSep ? "|" : ",";
                    if (!sep.TryCopyTo(destination2))
                        return false;
                    destination2 = destination2[sep.Length..];
                }

                // Each item is followed by a separator, including the last, which is left out of
                // `charsWritten`.
                var destSlice = destination[..(destination.Length - destination2.Length)];
                // Whitespace is trimmed before the separator so the space of ", " does not shield
                // its comma. For "[1.0,2.0)" and "3.0" in bracket style the buffer holds
                // "[1.0,2.0),3.0," and charsWritten is 13.
                charsWritten = destSlice.TrimEnd().TrimEnd(commaSep ? '|' : ',').Length;
                return true;
            // Same as the previous case, but each element is a wrapper struct whose own TryFormat
            // handles any data case, including nested lists and bare strings.
            case AffectedVersionRange[] asAffectedArray:
                var destination3 = destination;
                foreach (var item in asAffectedArray)
                {
                    if (!item.TryFormat(destination3, out var n, format, provider))
                        return false;

                    destination3 = destination3[n..];
                    var sep = dash ? ", " : commaSep ? "|" : ",";
                    if (!sep.TryCopyTo(destination3))
                        return false;
                    destination3 = destination3[sep.Length..];
                }

                var destSlice2 = destination[..(destination.Length - destination3.Length)];
                charsWritten = destSlice2.TrimEnd().TrimEnd(commaSep ? '|' : ',').Length;
                return true;
        }

        // Any other data type writes nothing and still reports success.
        return true;
    }
    /// <summary>
    /// Only "D" selects the "(all)" text here; single cases format directly, while lists go through
    /// TryFormat.
    /// </summary>
    public string ToString(string? format, IFormatProvider? formatProvider = null)
    {
        var dash = format == "D";
        switch (this.data)
        {
            case null:
                return dash ? "(all)" : "*";
            case string asString:
                return asString;
            case SingleVulnerabilityVersionRange asVuln:
                return asVuln.ToString(format, formatProvider);
            case SingleVulnerabilityVersionRange[]:
            case AffectedVersionRange[]:
                // ArrayPool may hand back a larger array than asked for; after each failed attempt
                // the buffer goes back to the pool and one twice its actual length is rented,
                // until the whole list fits.
                var buffer = System.Buffers.ArrayPool<char>.Shared.Rent(128);
                int charsWritten;
                while (!this.TryFormat(buffer, out charsWritten, format.AsSpan(), formatProvider))
                {
                    var oldLen = buffer.Length;
                    System.Buffers.ArrayPool<char>.Shared.Return(buffer);
                    buffer = System.Buffers.ArrayPool<char>.Shared.Rent(oldLen * 2);
                }

                var result = buffer.AsSpan(0, charsWritten).ToString();
                // The buffer goes back to the pool only after its contents were copied into the
                // result string.
                System.Buffers.ArrayPool<char>.Shared.Return(buffer);

                // this isn't great, but fixes weird edge case with last chars being commas
                return result?.TrimEnd(',').TrimEnd('|') ?? string.Empty;
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Formats each element in the default bracket style; All gives ["*"] and an unknown data type
    /// an empty array.
    /// </summary>
    public string[] GetAllVersionStrings() => this.data switch
    {
        null => ["*"],
        string asString => [asString],
        SingleVulnerabilityVersionRange asVuln => [asVuln.ToString()],
        SingleVulnerabilityVersionRange[] asVulnArray => [.. asVulnArray.Select(av => av.ToString())],
        AffectedVersionRange[] asAffectedArray => [.. asAffectedArray.Select(av => av.ToString())],
        _ => [],
    };
    /// <summary>
    /// For a list only the first entry is formatted; an empty SingleVulnerabilityVersionRange array
    /// gives "*", and an empty AffectedVersionRange array yields a default struct, which also
    /// formats as "*".
    /// </summary>
    public string? ToSingleVersionString() => this.data switch
    {
        null => "*",
        string asString => asString,
        SingleVulnerabilityVersionRange asVuln => asVuln.ToString(),
        SingleVulnerabilityVersionRange[] asVulnArray => asVulnArray.FirstOrDefault()?.ToString() ?? "*",
        AffectedVersionRange[] asAffectedArray => asAffectedArray.FirstOrDefault().ToString() ?? "*",
        _ => string.Empty,
    };

    /// <summary>
    /// Clears the exclusive flag of a missing bound, so the bracket style shows an open end as '['
    /// or ']'; Minimum("1.0", true) formats as "(1.0,]". Both bounds missing gives All.
    /// </summary>
    private static AffectedVersionRange CreateInternal(string? minVersion, bool minExclusive, string? maxVersion, bool maxExclusive)
    {
        if (string.IsNullOrEmpty(minVersion) && string.IsNullOrEmpty(maxVersion))
            return All;

        if (string.IsNullOrEmpty(minVersion))
            minExclusive = false;
        if (string.IsNullOrEmpty(maxVersion))
            maxExclusive = false;

        return new(new SingleVulnerabilityVersionRange(minExclusive, minVersion, maxExclusive, maxVersion));
    }
    /// <summary>
    /// Text not starting with '&gt;' or '&lt;' is kept as an exact version string. Otherwise the
    /// space-separated tokens decide: with two, the first is the lower bound and the second the
    /// upper, whatever their operators; with one, a leading '&gt;' makes a lower bound, anything
    /// else an upper bound. A bound is exclusive unless its operator ends in '='. "&gt;=1.0
    /// &lt;2.0" gives inclusive 1.0 to exclusive 2.0; "&gt;= 1.0" has a bare second token and
    /// throws from ParseRange.
    /// </summary>
    private static object ParseOne(string s)
    {
        if (!s.StartsWith('>') && !s.StartsWith('<'))
            return s;

        var parts = s.Trim()
            .Split(' ')
            .Where(p => !string.IsNullOrWhiteSpace(p))
            .Select(p => p.Trim())
            .ToList();

        if (parts.Count == 2)
        {
            var pair1 = ParseRange(parts[0]);
            var pair2 = ParseRange(parts[1]);

            return new SingleVulnerabilityVersionRange(!pair1.Item1.EndsWith('='), pair1.Item2, !pair2.Item1.EndsWith('='), pair2.Item2);
        }
        else if (parts.Count == 1)
        {
            var pair = ParseRange(parts[0]);
            if (pair.Item1.StartsWith('>'))
                return new SingleVulnerabilityVersionRange(!pair.Item1.EndsWith('='), pair.Item2, false, null);
            else
                return new SingleVulnerabilityVersionRange(false, null, !pair.Item1.EndsWith('='), pair.Item2);
        }
        else
        {
            throw new ArgumentException("Invalid range string", nameof(s));
        }
    }
    /// <summary>
    /// Two-character operators are tested before one-character ones so "&gt;=1.0" is not read as
    /// "&gt;" with version "=1.0". Returns the operator and the rest of the token.
    /// </summary>
    private static Tuple<string, string> ParseRange(string r)
    {
        if (r.StartsWith(">="))
            return Tuple.Create(">=", r.Substring(2));
        else if (r.StartsWith("<="))
            return Tuple.Create("<=", r.Substring(2));
        else if (r.StartsWith('>'))
            return Tuple.Create(">", r.Substring(1));
        else if (r.StartsWith('<'))
            return Tuple.Create("<", r.Substring(1));
        else
            throw new ArgumentException("Invalid range syntax", nameof(r));
    }
    /// <summary>
    /// Explicit capture keeps only the numbered groups: 1 the opening bracket, 2 the optional lower
    /// bound, 3 the optional upper bound after a comma, 4 the closing bracket, which may directly
    /// follow a comma.
    /// </summary>
    [GeneratedRegex(@"^(?<1>[\[(])\s*(?<2>[^,\]\)]+)?\s*(,\s*(?<3>[^,\]\)]+))?\s*(?<4>[\]\)]|,[\]\)])", RegexOptions.ExplicitCapture)]
    private static partial Regex RangeRegex();

    static AffectedVersionRange IParsable<AffectedVersionRange>.Parse(string s, IFormatProvider? provider) => Parse(s);
    static bool IParsable<AffectedVersionRange>.TryParse(string? s, IFormatProvider? provider, out AffectedVersionRange result)
    {
        // Parse never reports failure for a non-empty string, but a bad operator string throws
        // from ParseOne.
        try
        {
            // A null string reaches Parse, which treats it as All, so TryParse succeeds for it.
            result = Parse(s!);
            return true;
        }
        catch (ArgumentException)
        {
            result = default;
            return false;
        }
    }

    /// <summary>
    /// One interval with optional ends; a null or empty version leaves that side unbounded, and it
    /// is omitted from the "D" and "C" output.
    /// </summary>
    private sealed class SingleVulnerabilityVersionRange(bool exclusiveMin, string? minVersion, bool exclusiveMax, string? maxVersion) : ISpanFormattable
    {
        public bool ExclusiveMin { get; } = exclusiveMin;
        public bool ExclusiveMax { get; } = exclusiveMax;
        public string? MinVersion { get; } = minVersion;
        public string? MaxVersion { get; } = maxVersion;

        public override string ToString() => this.ToString(null, null);
        public string ToString(string? format, IFormatProvider? formatProvider = null)
        {
            // The rented array is at least maxLen long, so TryFormat's length check passes and its
            // return value can be ignored.
            var maxLen = (this.MinVersion?.Length ?? 0) + (this.MaxVersion?.Length ?? 0) + 10;
            var buffer = System.Buffers.ArrayPool<char>.Shared.Rent(maxLen);
            this.TryFormat(buffer, out var charsWritten, format.AsSpan(), formatProvider);

            var result = buffer.AsSpan(0, charsWritten).ToString();
            System.Buffers.ArrayPool<char>.Shared.Return(buffer);
            return result;
        }

        public bool TryFormat(Span<char> destination, out int charsWritten, ReadOnlySpan<char> format, IFormatProvider? provider = null)
        {
            // Ten extra characters cover the widest decoration: "D" adds at most 7 ("≥ ", " & ",
            // "≤ "), "C" 5 and the bracket style 3. Min "1.0" and max "2.0" give 16.
            var maxLen = (this.MinVersion?.Length ?? 0) + (this.MaxVersion?.Length ?? 0) + 10;
            charsWritten = 0;
            // Checking the worst case up front lets the fixed-index writes below skip their own
            // bounds checks.
            if (destination.Length < maxLen)
                return false;

            var slice = destination;
            var dash = format.Equals("D", StringComparison.Ordinal);
            var commaSep = format.Equals("C", StringComparison.Ordinal);

            // Inclusive 1.0 and exclusive 2.0 give "≥ 1.0 & < 2.0".
            if (dash)
            {
                if (!string.IsNullOrEmpty(this.MinVersion))
                {
                    slice[0] = this.ExclusiveMin ? '>' : '\u2265'; // >, ≥
                    slice[1] = ' ';
                    if (!this.MinVersion.TryCopyTo(slice[2..]))
                        return false;
                    slice = slice[(this.MinVersion.Length + 2)..];
                    if (!string.IsNullOrEmpty(this.MaxVersion))
                    {
                        " & ".CopyTo(slice);
                        slice = slice[3..];
                    }
                }

                if (!string.IsNullOrEmpty(this.MaxVersion))
                {
                    slice[0] = this.ExclusiveMax ? '<' : '\u2264'; // <, ≤
                    slice[1] = ' ';
                    if (!this.MaxVersion.TryCopyTo(slice[2..]))
                        return false;
                    slice = slice[(this.MaxVersion.Length + 2)..];
                }
            }
            else if (commaSep)
            {
                // The same interval gives ">=1.0,<2.0"; offset skips past the '=' only when one
                // was written.
                if (!string.IsNullOrEmpty(this.MinVersion))
                {
                    slice[0] = '>';
                    if (!this.ExclusiveMin)
                        slice[1] = '=';
                    var offset = this.ExclusiveMin ? 1 : 2;
                    if (!this.MinVersion.TryCopyTo(slice[offset..]))
                        return false;
                    slice = slice[(this.MinVersion.Length + offset)..];
                    if (!string.IsNullOrEmpty(this.MaxVersion))
                    {
                        ",".CopyTo(slice);
                        slice = slice[1..];
                    }
                }

                if (!string.IsNullOrEmpty(this.MaxVersion))
                {
                    slice[0] = '<';
                    if (!this.ExclusiveMax)
                        slice[1] = '=';
                    var offset = this.ExclusiveMax ? 1 : 2;
                    if (!this.MaxVersion.TryCopyTo(slice[offset..]))
                        return false;
                    slice = slice[(this.MaxVersion.Length + offset)..];
                }
            }
            else
            {
                // The bracket style always writes both brackets and the comma, even for an open
                // end such as "[,2.0)"; this is the text Parse's pattern reads back.
                slice[0] = this.ExclusiveMin ? '(' : '[';
                slice = slice[1..];

                if (!string.IsNullOrEmpty(this.MinVersion))
                {
                    if (!this.MinVersion.TryCopyTo(slice))
                        return false;

                    slice = slice[this.MinVersion.Length..];
                }
                slice[0] = ',';
                slice = slice[1..];
                if (!string.IsNullOrEmpty(this.MaxVersion))
                {
                    if (!this.MaxVersion.TryCopyTo(slice))
                        return false;

                    slice = slice[this.MaxVersion.Length..];
                }

                slice[0] = this.ExclusiveMax ? ')' : ']';
                slice = slice[1..];
            }

            // The count is how far slice has advanced into destination.
            charsWritten = destination.Length - slice.Length;
            return true;
        }
    }
}
