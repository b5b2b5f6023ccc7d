// Stand-in for the SimpleJSON library: only JSON.Parse and the JSONNode members that
// refineJoints calls ([string], [int], Count, AsFloat). The parsing is LitJson's.
using System;
using System.Globalization;
using LitJson;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            return new JSONNode(JsonMapper.ToObject(text));
        }
    }

    /// <summary>
    /// A view on one LitJson value. A missing key or index, or a JSON null, gives an empty node:
    /// Count 0, AsFloat 0, and indexing it gives another empty node.
    /// </summary>
    public class JSONNode
    {
        readonly JsonData data;

        public JSONNode(JsonData data)
        {
            this.data = data;
        }

        public JSONNode this[string key]
        {
            get
            {
                if (data != null && data.IsObject && data.ContainsKey(key))
                {
                    return new JSONNode(data[key]);
                }
                return new JSONNode(null);
            }
        }

        public JSONNode this[int index]
        {
            get
            {
                if (data != null && data.IsArray && index >= 0 && index < data.Count)
                {
                    return new JSONNode(data[index]);
                }
                return new JSONNode(null);
            }
        }

        /// <summary>
        /// Elements of an array or members of an object; 0 for anything else.
        /// </summary>
        public int Count
        {
            get
            {
                if (data != null && (data.IsArray || data.IsObject))
                {
                    return data.Count;
                }
                return 0;
            }
        }

        /// <summary>
        /// A number as float; a string is parsed (invariant culture), true is 1; otherwise 0.
        /// </summary>
        public float AsFloat
        {
            get
            {
                if (data == null)
                {
                    return 0f;
                }
                switch (data.GetJsonType())
                {
                    case JsonType.Double:
                        return (float)(double)data;
                    case JsonType.Int:
                        return (int)data;
                    case JsonType.Long:
                        return (long)data;
                    case JsonType.Boolean:
                        return (bool)data ? 1f : 0f;
                    case JsonType.String:
                        float f;
                        if (float.TryParse((string)data, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                        {
                            return f;
                        }
                        return 0f;
                    default:
                        return 0f;
                }
            }
        }
    }
}
