/*
 * Turns nested strings, numbers, booleans, nulls, lists, string-keyed dictionaries and Unity
 * vector, quaternion and rect values into JSON text. JsonEncode calls SerializeValue, which picks
 * a writer by runtime type and recurses through SerializeObject and SerializeArray, with every
 * part appending to one shared StringBuilder. The builder is emptied after each call whether
 * encoding succeeded or not, so one instance can be reused for further calls.
 */
using UnityEngine;
using System;
using System.Text;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;

namespace BelteMex.Network {
    public class JSON_CollectionBuilder {
        /// <summary>
        /// Starting StringBuilder capacity in characters for the parameterless constructor; the
        /// builder still grows past it as needed.
        /// </summary>
        const Int32 BUILDER_CAPACITY = 2000;

        StringBuilder builder;

        public JSON_CollectionBuilder() {
            builder = new StringBuilder(BUILDER_CAPACITY);
        }

        public JSON_CollectionBuilder(Int32 capacity) {
            builder = new StringBuilder(capacity);
        }

        /// <summary>
        /// On success returns true with the accumulated text; on failure returns false with an
        /// empty string, and whatever was appended before the failing value is thrown away by
        /// resetting the length.
        /// </summary>
        public Boolean JsonEncode(object json, out string result) {
            bool r = SerializeValue(json);
            if (r) {
                result = builder.ToString();
                builder.Length = 0;
                return true;
            }
            builder.Length = 0;
            result = string.Empty;
            return false;
        }

        /// <summary>
        /// Only Dictionary&lt;string, object&gt; is written as a JSON object; any other dictionary
        /// type, such as Dictionary&lt;string, int&gt;, reaches the final branch, is logged and
        /// fails. Arrays and List&lt;T&gt; are written as arrays through IList.
        /// </summary>
        protected Boolean SerializeValue(object value) {
            Boolean success = true;

            if (value is string) {
                success = SerializeString((string)value);
            }
            else if (value is Dictionary<string, object>) {
                success = SerializeObject(value as Dictionary<string, object>);
            }
            else if (value is IList) {
                success = SerializeArray(value as IList);
            }
            else if ((value is Boolean) && ((Boolean)value == true)) {
                builder.Append("true");
            }
            else if ((value is Boolean) && ((Boolean)value == false)) {
                builder.Append("false");
            }
            else if (value is Vector2) {
                Vector2 v = (Vector2)value;
                builder.Append(string.Format(CultureInfo.InvariantCulture, "{{\"x\":{0},\"y\":{1}}}", v.x, v.y));
            }
            else if (value is Vector3) {
                Vector3 v = (Vector3)value;
                builder.Append(string.Format(CultureInfo.InvariantCulture, "{{\"x\":{0},\"y\":{1},\"z\":{2}}}", v.x, v.y, v.z));
            }
            else if (value is Vector4) {
                Vector4 v = (Vector4)value;
                builder.Append(string.Format(CultureInfo.InvariantCulture, "{{\"x\":{0},\"y\":{1},\"z\":{2},\"w\":{3}}}", v.x, v.y, v.z, v.w));
            }
            else if (value is Quaternion) {
                Quaternion q = (Quaternion)value;
                builder.Append(string.Format(CultureInfo.InvariantCulture, "{{\"x\":{0},\"y\":{1},\"z\":{2},\"w\":{3}}}", q.x, q.y, q.z, q.w));
            }
            else if (value is Rect) {
                Rect r = (Rect)value;
                builder.Append(string.Format(CultureInfo.InvariantCulture, "{{\"x\":{0},\"y\":{1},\"width\":{2},\"height\":{3}}}", r.x, r.y, r.width, r.height));
            }
            else if (value is ValueType && Type.GetTypeCode(value.GetType()) > TypeCode.Char && Type.GetTypeCode(value.GetType()) < TypeCode.DateTime) {
                success = SerializeNumber(Convert.ToDouble(value));
            }
            else if (value == null) {
                builder.Append("null");
            }
            else if (value is UnityEngine.Object) {
                builder.Append("null");
            }
            else {
                // An unsupported type is logged to the Unity console and makes the whole
                // JsonEncode call fail.
                Debug.Log(value);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Writes "key":value pairs separated by a comma and a space, and an empty dictionary gives
        /// {}; if a value fails it returns at once without the closing brace, leaving JsonEncode to
        /// drop the partial text.
        /// </summary>
        protected Boolean SerializeObject(Dictionary<string, object> anObject) {
            builder.Append("{");

            Boolean first = true;
            foreach (KeyValuePair<string, object> p in anObject) {
                if (!first) {
                    builder.Append(", ");
                }

                // The name is a string
                SerializeString(p.Key);

                builder.Append(":");

                if (!SerializeValue(p.Value)) {
                    return false;
                }

                first = false;
            }

            builder.Append("}");

            return true;
        }

        /// <summary>
        /// Elements are separated by a comma and a space and an empty list gives []; a failing
        /// element returns false before the closing bracket is written.
        /// </summary>
        protected Boolean SerializeArray(IList anArray) {
            builder.Append("[");

            Boolean first = true;
            Int32 count = anArray.Count;
            for (Int32 i = 0; i < count; ++i) {
                object value = anArray[i];

                if (!first) {
                    builder.Append(", ");
                }

                if (!SerializeValue(value)) {
                    return false;
                }

                first = false;
            }

            builder.Append("]");

            return true;
        }

        protected Boolean SerializeString(string aString) {
            builder.Append("\"");

            char[] charArray = aString.ToCharArray();
            foreach (char c in charArray) {
                if (c == '"') {
                    builder.Append("\\\"");
                }
                else if (c == '\\') {
                    builder.Append("\\\\");
                }
                else if (c == '\b') {
                    builder.Append("\\b");
                }
                else if (c == '\f') {
                    builder.Append("\\f");
                }
                else if (c == '\n') {
                    builder.Append("\\n");
                }
                else if (c == '\r') {
                    builder.Append("\\r");
                }
                else if (c == '\t') {
                    builder.Append("\\t");
                }
                else {
                    int codepoint = Convert.ToInt32(c);
                    if ((codepoint >= 32) && (codepoint <= 126)) {
                        builder.Append(c);
                    }
                    else {
                        builder.Append("\\u" + Convert.ToString(codepoint, 16).PadLeft(4, '0'));
                    }
                }
            }

            builder.Append("\"");

            return true;
        }

        /// <summary>
        /// The invariant culture keeps the decimal separator a period.
        /// </summary>
        protected Boolean SerializeNumber(Double number) {
            builder.Append(Convert.ToString(number, CultureInfo.InvariantCulture));

            return true;
        }
    }
}
