// Stand-in for JsonFx.Json's JsonWriter: writes an object graph as JSON into a StringBuilder.
using System.Text;

namespace JsonFx.Json
{
    public class JsonWriter
    {
        private readonly StringBuilder m_Output;

        public JsonWriter(StringBuilder output)
        {
            m_Output = output;
        }

        public void Write(object value)
        {
            MiniJSON.Json.Write(m_Output, value);
        }
    }
}
