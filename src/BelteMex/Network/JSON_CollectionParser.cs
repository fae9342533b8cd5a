/*
 * Decodes JSON text by recursive descent into Dictionary<string, object> for objects, List<object>
 * for arrays, and string, double, bool or null for values. JsonDecode sets the shared text and
 * position, then ParseValue dispatches on the first non-space character to the matching Parse
 * method. Each Parse method starts with index on its opening character and leaves it just past its
 * last. The text, index and string builder live in fields, so one instance handles one decode at a
 * time.
 */
using System;
using System.Text;
using System.Globalization;
using System.Collections.Generic;

namespace BelteMex.Network {
    public class JSON_CollectionParser {
        StringBuilder builder;
        string json;
        Int32 index;

        /// <summary>
        /// The capacity is only the initial size of the builder that every string reuses.
        /// </summary>
        public JSON_CollectionParser(Int32 capacity) {
            builder = new StringBuilder(capacity);
        }

        /// <summary>
        /// Succeeds only if a whole value is read and nothing but whitespace follows: "1 x" parses
        /// 1, stops at x and fails. A JSON null gives true with a null result, so the return value,
        /// not the result, tells success.
        /// </summary>
        public Boolean JsonDecode(string json, out object result) {
            result = null;
            if (json == null) {
                return false;
            }
            this.json = json;
            index = 0;
            object value;
            Boolean success = ParseValue(out value);
            SkipWhitespace();
            success = success && index == json.Length;
            // Drops the input reference and the builder contents so they are not held between
            // calls.
            this.json = null;
            builder.Length = 0;
            if (success) {
                result = value;
            }
            return success;
        }

        protected Boolean ParseValue(out object value) {
            value = null;
            SkipWhitespace();
            // Empty or all-whitespace input fails here.
            if (index >= json.Length) {
                return false;
            }
            char c = json[index];
            if (c == '{') {
                return ParseObject(out value);
            }
            else if (c == '[') {
                return ParseArray(out value);
            }
            else if (c == '"') {
                string aString;
                Boolean success = ParseString(out aString);
                value = aString;
                return success;
            }
            else if (c == '-' || (c >= '0' && c <= '9')) {
                return ParseNumber(out value);
            }
            else if (NextWord("true")) {
                value = true;
                return true;
            }
            else if (NextWord("false")) {
                value = false;
                return true;
            }
            return NextWord("null");
        }

        protected Boolean ParseObject(out object value) {
            Dictionary<string, object> anObject = new Dictionary<string, object>();
            value = anObject;
            // Skips the opening brace.
            ++index;
            SkipWhitespace();
            if (Next('}')) {
                return true;
            }
            while (true) {
                SkipWhitespace();
                // Keys must be quoted strings; this also rejects a comma before the closing brace,
                // as in {"a":1,}.
                if (index >= json.Length || json[index] != '"') {
                    return false;
                }

                // The name is a string
                string name;
                if (!ParseString(out name)) {
                    return false;
                }

                SkipWhitespace();
                if (!Next(':')) {
                    return false;
                }

                object item;
                if (!ParseValue(out item)) {
                    return false;
                }
                // A repeated key keeps its last value.
                anObject[name] = item;

                SkipWhitespace();
                if (!Next(',')) {
                    return Next('}');
                }
            }
        }

        protected Boolean ParseArray(out object value) {
            List<object> anArray = new List<object>();
            value = anArray;
            ++index;
            SkipWhitespace();
            // Empty array; otherwise a trailing comma fails, because ParseValue then sees the
            // closing bracket.
            if (Next(']')) {
                return true;
            }
            while (true) {
                object item;
                if (!ParseValue(out item)) {
                    return false;
                }
                anArray.Add(item);

                SkipWhitespace();
                if (!Next(',')) {
                    return Next(']');
                }
            }
        }

        protected Boolean ParseString(out string aString) {
            aString = null;
            // The builder is cleared before and after each string, so a failed string leaves
            // nothing behind.
            builder.Length = 0;
            ++index;
            while (index < json.Length) {
                char c = json[index++];
                if (c == '"') {
                    aString = builder.ToString();
                    builder.Length = 0;
                    return true;
                }
                else if (c < ' ') {
                    return false;
                }
                else if (c != '\\') {
                    builder.Append(c);
                }
                else if (index >= json.Length) {
                    return false;
                }
                else {
                    c = json[index++];
                    if (c == '"' || c == '\\' || c == '/') {
                        builder.Append(c);
                    }
                    else if (c == 'b') {
                        builder.Append('\b');
                    }
                    else if (c == 'f') {
                        builder.Append('\f');
                    }
                    else if (c == 'n') {
                        builder.Append('\n');
                    }
                    else if (c == 'r') {
                        builder.Append('\r');
                    }
                    else if (c == 't') {
                        builder.Append('\t');
                    }
                    else if (c == 'u') {
                        Int32 codepoint;
                        if (index + 4 > json.Length ||
                            !Int32.TryParse(json.Substring(index, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out codepoint)) {
                            return false;
                        }
                        builder.Append((char)codepoint);
                        index += 4;
                    }
                    else {
                        return false;
                    }
                }
            }
            return false;
        }

        protected Boolean ParseNumber(out object value) {
            value = null;
            Int32 start = index;
            Next('-');
            // Accepts a lone 0 or a run of digits; "012" reads only the 0 and fails in the caller
            // on the leftover 1.
            if (!Next('0') && !SkipDigits()) {
                return false;
            }
            if (Next('.') && !SkipDigits()) {
                return false;
            }
            // The exponent may carry one sign and needs digits, so "-12.5e+3" gives 12500.
            if (Next('e') || Next('E')) {
                if (!Next('+')) {
                    Next('-');
                }
                if (!SkipDigits()) {
                    return false;
                }
            }
            Double number;
            // Every number becomes a double, parsed with invariant culture, integers such as 5
            // included.
            if (!Double.TryParse(json.Substring(start, index - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number)) {
                return false;
            }
            value = number;
            return true;
        }

        Boolean SkipDigits() {
            Int32 start = index;
            while (index < json.Length && json[index] >= '0' && json[index] <= '9') {
                ++index;
            }
            return index > start;
        }

        void SkipWhitespace() {
            // Only the four JSON whitespace characters are skipped.
            while (index < json.Length && (json[index] == ' ' || json[index] == '\t' || json[index] == '\n' || json[index] == '\r')) {
                ++index;
            }
        }

        Boolean Next(char c) {
            if (index < json.Length && json[index] == c) {
                ++index;
                return true;
            }
            return false;
        }

        Boolean NextWord(string word) {
            // When fewer characters remain than the word has, the ordinal compare is nonzero, so a
            // cut-off literal such as "tru" fails.
            if (String.CompareOrdinal(json, index, word, 0, word.Length) == 0) {
                index += word.Length;
                return true;
            }
            return false;
        }
    }
}
