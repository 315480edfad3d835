// Stand-in for the SocketIO for Unity plug-in's JSONObject: a JSON value with lookups by key and index.
using System.Collections.Generic;
using MiniJSON;

namespace SocketIO
{
    public class JSONObject
    {
        private readonly object m_Value;

        public JSONObject(Dictionary<string, string> data)
        {
            Dictionary<string, object> copy = new Dictionary<string, object>();
            foreach (KeyValuePair<string, string> pair in data)
            {
                copy[pair.Key] = pair.Value;
            }
            m_Value = copy;
        }

        public JSONObject(object value)
        {
            m_Value = value;
        }

        public object Value
        {
            get { return m_Value; }
        }

        public JSONObject this[string key]
        {
            get
            {
                Dictionary<string, object> dict = m_Value as Dictionary<string, object>;
                object value;
                return dict != null && dict.TryGetValue(key, out value) ? new JSONObject(value) : null;
            }
        }

        /// <summary>
        /// list is rebuilt on every read, so changes made to it are lost. In the plug-in it is a
        /// field holding the elements.
        /// </summary>
        public List<JSONObject> list
        {
            get
            {
                List<JSONObject> result = new List<JSONObject>();
                List<object> items = m_Value as List<object>;
                if (items != null)
                {
                    foreach (object item in items)
                    {
                        result.Add(new JSONObject(item));
                    }
                }
                return result;
            }
        }

        // As the plug-in does, a string value prints with its JSON quotes.
        public override string ToString()
        {
            return Json.Serialize(m_Value);
        }
    }
}
