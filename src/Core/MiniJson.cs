/*
 * Turns JSON text into nested plain values through System.Text.Json's JsonDocument, then offers
 * lenient getters that read one key of such a map as text, a boolean, an int or a list of text.
 * GetBool and GetInt work from GetString's text form, so a value stored as a number, string or
 * boolean is accepted by any of them. A missing key, a null or the wrong shape yields the caller's
 * default or an empty list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace EvroLin.Core
{
    /// <summary>
    /// Reads JSON into plain values: objects become case-insensitive dictionaries, arrays lists,
    /// numbers long or double, and strings, booleans and null stay as they are.
    /// </summary>
    public static class MiniJson
    {
        public static Dictionary<string, object> NewObject()
        {
            // Keys compare without case, so a getter asked for "title" finds "Title".
            return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Null for empty text; invalid JSON throws a JsonException.</summary>
        public static object Parse(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }
            var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
            // A leading U+FEFF is trimmed so text that still starts with a byte order mark parses.
            // The document is disposed only after Convert has copied everything out of it.
            using (JsonDocument doc = JsonDocument.Parse(json.TrimStart('\uFEFF'), options))
            {
                return Convert(doc.RootElement);
            }
        }

        public static Dictionary<string, object> ParseObject(string json)
        {
            // Null when the root is an array or a scalar, or when the text is empty.
            return Parse(json) as Dictionary<string, object>;
        }

        private static object Convert(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> map = NewObject();
                    foreach (JsonProperty p in e.EnumerateObject())
                    {
                        // Indexer assignment means a repeated key, in any case, keeps its last
                        // value instead of throwing.
                        map[p.Name] = Convert(p.Value);
                    }
                    return map;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in e.EnumerateArray())
                    {
                        list.Add(Convert(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    // Integers that fit in a long stay exact; 1.5, or 9999999999999999999, which
                    // overflows a long, comes back as a double.
                    return e.TryGetInt64(out long l) ? l : (object)e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        public static string GetString(Dictionary<string, object> dict, string key, string defaultValue)
        {
            // Maps and lists count as missing. A number or boolean is formatted with the invariant
            // culture, so true reads as "True".
            if (dict == null || !dict.TryGetValue(key, out object v) || v == null || v is Dictionary<string, object> || v is List<object>)
            {
                return defaultValue;
            }
            return System.Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        public static bool GetBool(Dictionary<string, object> dict, string key, bool defaultValue)
        {
            string s = GetString(dict, key, null);
            if (s == null)
            {
                return defaultValue;
            }
            // bool.TryParse ignores case, so "TRUE" and the "True" made from a JSON true both
            // pass; a JSON number 1 reaches the next check as "1".
            if (bool.TryParse(s, out bool b))
            {
                return b;
            }
            if (s == "1" || s.Equals("yes", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (s == "0" || s.Equals("no", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return defaultValue;
        }

        public static int GetInt(Dictionary<string, object> dict, string key, int defaultValue)
        {
            string s = GetString(dict, key, null);
            // Parsing as double lets " 7 " and 7.0 through; the range check keeps the cast from
            // overflowing, so 1e10 gives the default.
            if (s != null && double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d)
                && d >= int.MinValue && d <= int.MaxValue)
            {
                // The cast drops the fraction toward zero: 3.9 gives 3 and -3.9 gives -3.
                return (int)d;
            }
            return defaultValue;
        }

        /// <summary>A list's scalar items as text; a single string gives a one-item list; missing gives an empty list.</summary>
        public static List<string> GetStringList(Dictionary<string, object> dict, string key)
        {
            List<string> result = new List<string>();
            if (dict == null || !dict.TryGetValue(key, out object v) || v == null)
            {
                return result;
            }
            if (v is List<object> list)
            {
                foreach (object item in list)
                {
                    // Nulls and nested maps or lists inside the array are skipped, not turned into
                    // text.
                    if (item != null && !(item is Dictionary<string, object>) && !(item is List<object>))
                    {
                        result.Add(System.Convert.ToString(item, CultureInfo.InvariantCulture));
                    }
                }
            }
            else if (!(v is Dictionary<string, object>))
            {
                // A lone scalar such as "abc" or 5 becomes a one-item list; a lone map was
                // excluded just above and gives an empty list.
                result.Add(System.Convert.ToString(v, CultureInfo.InvariantCulture));
            }
            return result;
        }
    }
}
