// Stand-in for the IDS JSON parser (JSON.Parse, JSONNode, JSONArray): the text is parsed by LitJson
// and its JsonData read through the parser's nodes. A key that isn't there reads as an empty node
// (Value "", AsInt 0, AsArray an empty array); AsArray of a node that holds no array is null.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using LitJson;

namespace IDS
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Wrap(JsonMapper.ToObject(aJSON));
        }
    }

    public class JSONNode
    {
        internal readonly JsonData data;

        internal JSONNode(JsonData data)
        {
            this.data = data;
        }

        internal static JSONNode Wrap(JsonData data)
        {
            return data != null && data.IsArray ? new JSONArray(data) : new JSONNode(data);
        }

        public JSONNode this[string aKey]
        {
            get { return Wrap(data != null && data.IsObject && data.ContainsKey(aKey) ? data[aKey] : null); }
        }

        public JSONArray AsArray
        {
            get { return data == null ? new JSONArray(null) : this as JSONArray; }
        }

        public string Value
        {
            get
            {
                if (data == null || data.IsObject || data.IsArray) return string.Empty;
                if (data.IsString) return (string)data;
                if (data.IsDouble) return ((double)data).ToString(CultureInfo.InvariantCulture);
                if (data.IsBoolean) return (bool)data ? "true" : "false";
                return data.ToString();
            }
        }

        public int AsInt
        {
            get
            {
                double v;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? (int)v : 0;
            }
        }
    }

    public class JSONArray : JSONNode, IEnumerable<JSONNode>
    {
        internal JSONArray(JsonData data) : base(data) { }

        public IEnumerator<JSONNode> GetEnumerator()
        {
            for (int i = 0; data != null && i < data.Count; i++)
            {
                yield return Wrap(data[i]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
