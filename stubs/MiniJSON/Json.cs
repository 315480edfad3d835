// Stand-in for the MiniJSON library: a small JSON reader and writer. Objects read as
// Dictionary<string, object>, arrays as List<object>; an integer that fits an int reads as int, a
// larger one as long, any other number as double.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            Parser parser = new Parser(json);
            object value = parser.ParseValue();
            parser.SkipWhitespace();
            // Malformed input or text after the first value throws FormatException here. MiniJSON
            // instead gives null for bad input and ignores anything after the first value.
            if (!parser.AtEnd)
            {
                throw new FormatException("JSON: trailing characters at " + parser.Position);
            }
            return value;
        }

        public static string Serialize(object obj)
        {
            StringBuilder builder = new StringBuilder();
            Write(builder, obj);
            return builder.ToString();
        }

        internal static void Write(StringBuilder builder, object value)
        {
            if (value == null)
            {
                builder.Append("null");
            }
            else if (value is string || value is char || value is Enum)
            {
                WriteString(builder, value.ToString());
            }
            else if (value is bool)
            {
                builder.Append((bool)value ? "true" : "false");
            }
            else if (value is float || value is double || value is decimal)
            {
                // A float is widened to double before formatting, so 0.1f is written as
                // 0.10000000149011612. MiniJSON formats a float as a float and writes 0.1.
                builder.Append(Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long || value is ulong)
            {
                builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (value is IDictionary)
            {
                IDictionary dict = (IDictionary)value;
                builder.Append('{');
                bool first = true;
                foreach (DictionaryEntry entry in dict)
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }
                    first = false;
                    WriteString(builder, entry.Key.ToString());
                    builder.Append(':');
                    Write(builder, entry.Value);
                }
                builder.Append('}');
            }
            else if (value is IEnumerable)
            {
                // Any IEnumerable is written as an array here. MiniJSON takes only an IList as an
                // array and writes other enumerables as their ToString text.
                builder.Append('[');
                bool first = true;
                foreach (object item in (IEnumerable)value)
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }
                    first = false;
                    Write(builder, item);
                }
                builder.Append(']');
            }
            else
            {
                WriteString(builder, value.ToString());
            }
        }

        private static void WriteString(StringBuilder builder, string s)
        {
            builder.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\f': builder.Append("\\f"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            builder.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            builder.Append(c);
                        }
                        break;
                }
            }
            builder.Append('"');
        }

        private class Parser
        {
            private readonly string m_Json;
            private int m_Pos;

            public Parser(string json)
            {
                m_Json = json;
            }

            public bool AtEnd { get { return m_Pos >= m_Json.Length; } }
            public int Position { get { return m_Pos; } }

            public void SkipWhitespace()
            {
                while (!AtEnd && char.IsWhiteSpace(m_Json[m_Pos]))
                {
                    m_Pos++;
                }
            }

            public object ParseValue()
            {
                SkipWhitespace();
                if (AtEnd)
                {
                    throw new FormatException("JSON: unexpected end");
                }
                char c = m_Json[m_Pos];
                if (c == '{')
                {
                    return ParseObject();
                }
                if (c == '[')
                {
                    return ParseArray();
                }
                if (c == '"')
                {
                    return ParseString();
                }
                if (c == '-' || char.IsDigit(c))
                {
                    return ParseNumber();
                }
                if (Match("true"))
                {
                    return true;
                }
                if (Match("false"))
                {
                    return false;
                }
                if (Match("null"))
                {
                    return null;
                }
                throw new FormatException("JSON: unexpected '" + c + "' at " + m_Pos);
            }

            private bool Match(string word)
            {
                if (string.CompareOrdinal(m_Json, m_Pos, word, 0, word.Length) == 0)
                {
                    m_Pos += word.Length;
                    return true;
                }
                return false;
            }

            private void Expect(char c)
            {
                SkipWhitespace();
                if (AtEnd || m_Json[m_Pos] != c)
                {
                    throw new FormatException("JSON: expected '" + c + "' at " + m_Pos);
                }
                m_Pos++;
            }

            private Dictionary<string, object> ParseObject()
            {
                Dictionary<string, object> result = new Dictionary<string, object>();
                Expect('{');
                SkipWhitespace();
                if (!AtEnd && m_Json[m_Pos] == '}')
                {
                    m_Pos++;
                    return result;
                }
                while (true)
                {
                    SkipWhitespace();
                    string key = ParseString();
                    Expect(':');
                    result[key] = ParseValue();
                    SkipWhitespace();
                    if (!AtEnd && m_Json[m_Pos] == ',')
                    {
                        m_Pos++;
                        continue;
                    }
                    Expect('}');
                    return result;
                }
            }

            private List<object> ParseArray()
            {
                List<object> result = new List<object>();
                Expect('[');
                SkipWhitespace();
                if (!AtEnd && m_Json[m_Pos] == ']')
                {
                    m_Pos++;
                    return result;
                }
                while (true)
                {
                    result.Add(ParseValue());
                    SkipWhitespace();
                    if (!AtEnd && m_Json[m_Pos] == ',')
                    {
                        m_Pos++;
                        continue;
                    }
                    Expect(']');
                    return result;
                }
            }

            private string ParseString()
            {
                Expect('"');
                StringBuilder builder = new StringBuilder();
                while (true)
                {
                    if (AtEnd)
                    {
                        throw new FormatException("JSON: unterminated string");
                    }
                    char c = m_Json[m_Pos++];
                    if (c == '"')
                    {
                        return builder.ToString();
                    }
                    if (c != '\\')
                    {
                        builder.Append(c);
                        continue;
                    }
                    char e = m_Json[m_Pos++];
                    switch (e)
                    {
                        case 'b': builder.Append('\b'); break;
                        case 'f': builder.Append('\f'); break;
                        case 'n': builder.Append('\n'); break;
                        case 'r': builder.Append('\r'); break;
                        case 't': builder.Append('\t'); break;
                        case 'u':
                            builder.Append((char)Convert.ToInt32(m_Json.Substring(m_Pos, 4), 16));
                            m_Pos += 4;
                            break;
                        default: builder.Append(e); break;
                    }
                }
            }

            private object ParseNumber()
            {
                int start = m_Pos;
                while (!AtEnd && "+-0123456789.eE".IndexOf(m_Json[m_Pos]) >= 0)
                {
                    m_Pos++;
                }
                string number = m_Json.Substring(start, m_Pos - start);
                long whole;
                if (number.IndexOfAny(new char[] { '.', 'e', 'E' }) < 0 && long.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole))
                {
                    // An integer in int range comes back boxed as int. MiniJSON returns long for
                    // every integer, so an unboxing cast such as (long)value works there but
                    // throws InvalidCastException here.
                    if (whole >= int.MinValue && whole <= int.MaxValue)
                    {
                        return (int)whole;
                    }
                    return whole;
                }
                return double.Parse(number, CultureInfo.InvariantCulture);
            }
        }
    }
}
