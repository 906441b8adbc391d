/*
 * Turns YAML text into nested Dictionary<string, object>, List<object>, string and null values in
 * one forward pass. Parse first cleans the text into Line records holding the tab-expanded indent,
 * the text with its comment stripped, and the line's position in the raw text. A shared State
 * cursor then walks those records: ParseBlock picks a list or a map from the current line, and
 * ParseList and ParseMap recurse into deeper indents, each consuming lines by advancing Pos.
 * Scalars are never converted to numbers or booleans, so "3" and "true" stay strings. Block
 * scalars are the one place that reads the raw text again, through each Line's Index.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace EvroLin.Core
{
    /// <summary>
    /// Just enough YAML to read an extension's type.yaml: indentation-based maps and lists,
    /// scalars, block scalars, comments, flow lists like [Foo, "Bar"]. Deliberately not a
    /// general YAML implementation - it does not do anchors, tags, flow maps, or multi-document.
    ///
    /// Tabs are expanded to 4 spaces before indentation is measured. A later duplicate key
    /// overwrites an earlier one.
    /// </summary>
    public static class MiniYaml
    {
        /// <summary>
        /// A root that is a list, a lone scalar or nothing at all gives a fresh
        /// MiniJson.NewObject() instead of null, so callers can index the result directly.
        /// </summary>
        public static Dictionary<string, object> ParseObject(string yaml)
        {
            return Parse(yaml) as Dictionary<string, object> ?? MiniJson.NewObject();
        }

        public static object Parse(string yaml)
        {
            if (string.IsNullOrEmpty(yaml))
            {
                return null;
            }
            // Drops a leading byte-order mark so it does not become part of the first key.
            if (yaml[0] == '\uFEFF')
            {
                yaml = yaml.Substring(1);
            }
            // Normalizes CRLF and lone CR to LF, so the raw array keeps one entry per source line
            // whatever the line endings were.
            string[] raw = yaml.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            List<Line> lines = new List<Line>();
            for (int i = 0; i < raw.Length; i++)
            {
                string expanded = raw[i].Replace("\t", "    ");
                string span = expanded.TrimStart();
                // Blank lines, whole-line comments and document markers are left out of Lines but
                // stay in raw, so the Index of a later line still points at its true raw position.
                if (span.Length == 0 || span.StartsWith("#", StringComparison.Ordinal) || span == "---" || span == "...")
                {
                    continue;
                }
                // Index is kept so ReadBlockScalar can reach the raw text, including the blank and
                // comment lines that this loop skipped.
                lines.Add(new Line
                {
                    Index = i,
                    Indent = expanded.Length - span.Length,
                    Text = StripComment(span).TrimEnd(),
                });
            }
            if (lines.Count == 0)
            {
                return null;
            }
            State st = new State { Raw = raw, Lines = lines, Pos = 0 };
            // Starts at the first content line's own indent, so a document that is indented as a
            // whole still parses.
            return ParseBlock(st, lines[0].Indent);
        }

        private sealed class Line
        {
            public int Index;
            public int Indent;
            public string Text;
        }

        private sealed class State
        {
            public string[] Raw;
            public List<Line> Lines;
            public int Pos;
            /// <summary>
            /// Null once every line has been consumed, which is what ends each parsing loop.
            /// </summary>
            public Line Cur { get { return Pos < Lines.Count ? Lines[Pos] : null; } }
        }

        private static bool IsListItem(string text)
        {
            return text == "-" || text.StartsWith("- ", StringComparison.Ordinal);
        }

        /// <summary>
        /// The indent argument is not used; the current line's own indent decides the level, and a
        /// leading "-" or "- " decides list over map.
        /// </summary>
        private static object ParseBlock(State st, int indent)
        {
            Line line = st.Cur;
            if (line == null)
            {
                return null;
            }
            if (IsListItem(line.Text))
            {
                return ParseList(st, line.Indent);
            }
            return ParseMap(st, line.Indent);
        }

        private static List<object> ParseList(State st, int indent)
        {
            List<object> list = new List<object>();
            while (st.Cur != null && st.Cur.Indent == indent && IsListItem(st.Cur.Text))
            {
                Line line = st.Cur;
                // Takes the text after the dash. For example "-   foo" gives "foo", and a bare "-"
                // gives an empty string.
                string rest = line.Text.Length > 1 ? line.Text.Substring(1).TrimStart() : string.Empty;
                // A bare dash owns the deeper block that follows it, or is a null item when
                // nothing deeper follows.
                if (rest.Length == 0)
                {
                    st.Pos++;
                    if (st.Cur != null && st.Cur.Indent > indent)
                    {
                        list.Add(ParseBlock(st, st.Cur.Indent));
                    }
                    else
                    {
                        list.Add(null);
                    }
                    continue;
                }
                string k, v;
                // An item such as "- name: a" starts a map. A quoted item is never treated as a
                // key here, so "- "a": b" falls through to a plain scalar.
                if (!IsQuoted(rest) && TrySplitKey(rest, out k, out v))
                {
                    // Rewrites this Line in place to look like a map line at the key's column, so
                    // the following keys join the same map. For example "- name: a" at indent 2
                    // has pad 2, giving indent 4, which is where a following "    id: b" sits.
                    int pad = line.Text.Length - rest.Length;
                    line.Indent = indent + pad;
                    line.Text = rest;
                    list.Add(ParseMap(st, line.Indent));
                    continue;
                }
                if (rest.StartsWith("|", StringComparison.Ordinal) || rest.StartsWith(">", StringComparison.Ordinal))
                {
                    // The dash's indent is the parent indent, so the block's lines only need to be
                    // deeper than the dash.
                    list.Add(ReadBlockScalar(st, indent, rest));
                    continue;
                }
                list.Add(ParseScalar(rest));
                st.Pos++;
            }
            return list;
        }

        /// <summary>
        /// Consumes lines at exactly this indent until a list item, a shallower or deeper line, or
        /// the end; a deeper line that no empty-valued key owns therefore stops the map.
        /// </summary>
        private static Dictionary<string, object> ParseMap(State st, int indent)
        {
            Dictionary<string, object> map = MiniJson.NewObject();
            while (st.Cur != null && st.Cur.Indent == indent && !IsListItem(st.Cur.Text))
            {
                string k, v;
                // A line with no usable key separator, such as "just text", is skipped silently.
                if (!TrySplitKey(st.Cur.Text, out k, out v))
                {
                    st.Pos++;
                    continue;
                }
                if (v.Length == 0)
                {
                    st.Pos++;
                    Line nxt = st.Cur;
                    if (nxt != null && nxt.Indent > indent)
                    {
                        // A key with no value owns the deeper block that follows it, whether that
                        // block is a map or a list.
                        map[k] = ParseBlock(st, nxt.Indent);
                    }
                    else if (nxt != null && nxt.Indent == indent && IsListItem(nxt.Text))
                    {
                        // A sequence may sit at the same indent as its key.
                        map[k] = ParseList(st, indent);
                    }
                    else
                    {
                        // A key with nothing under it maps to null, not to an empty map.
                        map[k] = null;
                    }
                    continue;
                }
                if (v.StartsWith("|", StringComparison.Ordinal) || v.StartsWith(">", StringComparison.Ordinal))
                {
                    map[k] = ReadBlockScalar(st, indent, v);
                    continue;
                }
                // A later duplicate key overwrites the earlier value through this indexer.
                map[k] = ParseScalar(v);
                st.Pos++;
            }
            return map;
        }

        /// <summary>Folds an indented block after a | or > header. Called with st at the header line.</summary>
        private static string ReadBlockScalar(State st, int parentIndent, string header)
        {
            // Only the header characters are inspected: "-" strips the final newline and "+" adds
            // one more. An indentation indicator such as "|2" is not read.
            bool folded = header.StartsWith(">", StringComparison.Ordinal);
            bool strip = header.Contains("-");
            bool keepTrailing = header.Contains("+");
            int headerIndex = st.Cur.Index;
            st.Pos++;
            // Skips every Line deeper than the owning key; the first Line at or above that indent
            // marks where the block ends.
            while (st.Cur != null && st.Cur.Indent > parentIndent)
            {
                st.Pos++;
            }
            // The end falls back to the raw length when the block runs to the end of the text.
            int end = st.Cur != null ? st.Cur.Index : st.Raw.Length;

            List<string> body = new List<string>();
            int contentIndent = -1;
            // Re-reads raw lines, so a "#" line indented under the key is kept as block text, and
            // text after " #" on a block line is not stripped.
            for (int i = headerIndex + 1; i < end; i++)
            {
                string raw = st.Raw[i].Replace("\t", "    ");
                if (raw.Trim().Length == 0)
                {
                    body.Add(string.Empty);
                    continue;
                }
                int ind = raw.Length - raw.TrimStart().Length;
                // A line not deeper than the owning key can only be a whole-line comment or
                // document marker, which Lines dropped; it is not part of the block.
                if (ind <= parentIndent)
                {
                    continue;
                }
                if (contentIndent < 0)
                {
                    // The first content line fixes the indent that is removed from every line. A
                    // later line that is less indented than that is only trimmed, and its relative
                    // indent is lost.
                    contentIndent = ind;
                }
                body.Add(ind >= contentIndent ? raw.Substring(contentIndent) : raw.TrimStart());
            }
            // Trailing blank lines are always dropped first. This is why "+" adds exactly one
            // extra newline rather than keeping every blank line.
            while (body.Count > 0 && body[body.Count - 1].Length == 0)
            {
                body.RemoveAt(body.Count - 1);
            }
            if (!folded)
            {
                string blockText = string.Join("\n", body.ToArray());
                // For lines "a" and "b": "|" gives "a\nb\n", "|-" gives "a\nb", "|+" gives
                // "a\nb\n\n", and "|-+" gives "a\nb".
                return blockText + (strip ? string.Empty : "\n") + (keepTrailing && !strip ? "\n" : string.Empty);
            }
            // Folding joins neighbouring lines with a space, and each blank line becomes a
            // newline. For example "a", "b", "", "c" under ">" gives "a b\nc\n".
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < body.Count; i++)
            {
                string b = body[i];
                if (b.Length == 0)
                {
                    sb.Append('\n');
                    continue;
                }
                // No space is added right after a newline from a blank line, so a new paragraph
                // does not start with a space.
                if (sb.Length > 0 && sb[sb.Length - 1] != '\n')
                {
                    sb.Append(' ');
                }
                sb.Append(b);
            }
            string foldedText = sb.ToString();
            if (!strip)
            {
                foldedText += "\n";
            }
            if (keepTrailing)
            {
                foldedText += "\n";
            }
            if (strip)
            {
                // Strip wins over keep, and also removes any newlines produced by leading blank
                // lines at the end of an otherwise empty block.
                foldedText = foldedText.TrimEnd('\n');
            }
            return foldedText;
        }

        private static bool IsQuoted(string s)
        {
            return s.StartsWith("\"", StringComparison.Ordinal) || s.StartsWith("'", StringComparison.Ordinal);
        }

        /// <summary>
        /// Splits a mapping line at the first ": " (or a trailing ':'). A quoted key is taken whole.
        /// </summary>
        private static bool TrySplitKey(string text, out string key, out string value)
        {
            key = value = null;
            int at = -1;
            // A quoted key ends at the next matching quote, with no escape handling, and must be
            // followed directly by ':'. For example "'a b': c" gives key "a b" and value "c".
            if (IsQuoted(text))
            {
                char q = text[0];
                int close = text.IndexOf(q, 1);
                if (close < 0)
                {
                    return false;
                }
                if (close + 1 < text.Length && text[close + 1] == ':')
                {
                    key = text.Substring(1, close - 1);
                    value = text.Substring(close + 2).Trim();
                    // "'k':x" is rejected because the colon must be followed by a space or end the
                    // line; the short-circuit keeps text[close + 2] in range when the colon is the
                    // last character.
                    return value.Length == 0 || text[close + 2] == ' ';
                }
                return false;
            }
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] != ':')
                {
                    continue;
                }
                if (i == text.Length - 1 || text[i + 1] == ' ')
                {
                    at = i;
                    break;
                }
            }
            // A colon at position 0 would leave an empty key, so it is rejected along with the
            // case of no colon at all.
            if (at <= 0)
            {
                return false;
            }
            key = text.Substring(0, at).Trim();
            value = text.Substring(at + 1).Trim();
            return true;
        }

        private static string StripComment(string text)
        {
            bool inSingle = false, inDouble = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // Quote state is tracked so a '#' inside quotes is kept; escaped quotes are not
                // recognized and flip the state. A quote after a letter or digit opens nothing, so an
                // apostrophe inside an unquoted word does not.
                bool opens = i == 0 || !char.IsLetterOrDigit(text[i - 1]);
                // The toggles mean that "a: 'x # y' # note" keeps "'x # y'" and drops only " #
                // note".
                if (c == '\'' && !inDouble && (inSingle || opens))
                {
                    inSingle = !inSingle;
                }
                else if (c == '"' && !inSingle && (inDouble || opens))
                {
                    inDouble = !inDouble;
                }
                else if (c == '#' && !inSingle && !inDouble && i > 0 && char.IsWhiteSpace(text[i - 1]))
                {
                    return text.Substring(0, i);
                }
            }
            return text;
        }

        /// <summary>
        /// Only null, flow lists and quoted strings are recognized; everything else, including
        /// numbers and booleans, is returned as the trimmed text.
        /// </summary>
        private static object ParseScalar(string value)
        {
            value = value.Trim();
            if (value.Length == 0 || value == "~" || value == "null" || value == "Null" || value == "NULL")
            {
                return null;
            }
            // Flow list items are parsed one by one as scalars, and empty items are dropped, so
            // "[a, , b]" gives two items and "[]" gives an empty list.
            if (value.StartsWith("[", StringComparison.Ordinal) && value.EndsWith("]", StringComparison.Ordinal))
            {
                List<object> list = new List<object>();
                foreach (string part in SplitFlow(value.Substring(1, value.Length - 2)))
                {
                    if (part.Trim().Length > 0)
                    {
                        list.Add(ParseScalar(part));
                    }
                }
                return list;
            }
            // A double-quoted value goes through escape handling, while a single-quoted value only
            // turns "''" into "'".
            if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
            {
                return Unescape(value.Substring(1, value.Length - 2));
            }
            if (value.Length >= 2 && value[0] == '\'' && value[value.Length - 1] == '\'')
            {
                return value.Substring(1, value.Length - 2).Replace("''", "'");
            }
            return value;
        }

        /// <summary>
        /// Splits on commas outside quotes, so "Foo, \"Bar, Baz\"" gives "Foo" and " \"Bar, Baz\"",
        /// which ParseScalar then trims and unquotes.
        /// </summary>
        private static IEnumerable<string> SplitFlow(string s)
        {
            StringBuilder sb = new StringBuilder();
            bool inSingle = false, inDouble = false;
            foreach (char c in s)
            {
                if (c == '\'' && !inDouble)
                {
                    inSingle = !inSingle;
                }
                if (c == '"' && !inSingle)
                {
                    inDouble = !inDouble;
                }
                if (c == ',' && !inSingle && !inDouble)
                {
                    yield return sb.ToString();
                    sb.Length = 0;
                    continue;
                }
                sb.Append(c);
            }
            yield return sb.ToString();
        }

        private static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // A backslash that is the last character is kept as it is.
                if (c != '\\' || i + 1 >= s.Length)
                {
                    sb.Append(c);
                    continue;
                }
                char n = s[++i];
                switch (n)
                {
                    case 'n': sb.Append('\n'); break;
                    case 't': sb.Append('\t'); break;
                    case 'r': sb.Append('\r'); break;
                    case '"': sb.Append('"'); break;
                    case '\\': sb.Append('\\'); break;
                    case 'u':
                        if (i + 4 < s.Length && int.TryParse(s.Substring(i + 1, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int cp))
                        {
                            sb.Append((char)cp);
                            i += 4;
                        }
                        else
                        {
                            sb.Append("\\u");
                        }
                        break;
                    // An unknown escape keeps both the backslash and the character, so "\q" stays
                    // "\q".
                    default: sb.Append('\\').Append(n); break;
                }
            }
            return sb.ToString();
        }
    }
}
