// Stand-in for the GameSparks SDK's data objects (GameSparks.Core.GSData, GSRequestData): a
// key/value tree that reads and writes JSON for real (through Newtonsoft.Json). The getters return
// null when the key is missing or holds another kind of value.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameSparks.Core
{
    public class GSData
    {
        protected readonly Dictionary<string, object> data;

        public GSData() : this(new Dictionary<string, object>())
        {
        }

        public GSData(IDictionary<string, object> data)
        {
            this.data = new Dictionary<string, object>(data);
        }

        public IDictionary<string, object> BaseData => data;

        public string JSON => JsonConvert.SerializeObject(Plain(data));

        public bool ContainsKey(string name) => data.ContainsKey(name);

        public object GetObject(string name) => data.TryGetValue(name, out var value) ? value : null;

        public string GetString(string name)
        {
            var value = GetObject(name);
            return value == null || value is GSData || value is IList<object> ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public double? GetNumber(string name)
        {
            var value = GetObject(name);
            return IsNumber(value) ? Convert.ToDouble(value, CultureInfo.InvariantCulture) : (double?)null;
        }

        public long? GetLong(string name)
        {
            var number = GetNumber(name);
            return number.HasValue ? (long)number.Value : (long?)null;
        }

        public int? GetInt(string name)
        {
            var number = GetNumber(name);
            return number.HasValue ? (int)number.Value : (int?)null;
        }

        public bool? GetBoolean(string name)
        {
            return GetObject(name) is bool b ? b : (bool?)null;
        }

        /// <summary>Dates travel as ISO 8601 strings or as {"$date": milliseconds since 1970}.</summary>
        public DateTime? GetDate(string name)
        {
            var value = GetObject(name);
            if (value is DateTime date)
                return date;
            if (value is GSData wrapped && IsNumber(wrapped.GetObject("$date")))
                return DateTimeOffset.FromUnixTimeMilliseconds(wrapped.GetLong("$date").Value).UtcDateTime;
            if (value is string text && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out date))
                return date;
            return null;
        }

        public GSData GetGSData(string name) => GetObject(name) as GSData;

        public List<GSData> GetGSDataList(string name) => (GetObject(name) as IList<object>)?.OfType<GSData>().ToList();

        public override string ToString() => JSON;

        static bool IsNumber(object value)
        {
            return value is long || value is int || value is double || value is float || value is decimal;
        }

        internal static Dictionary<string, object> Parse(string json)
        {
            var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
            var token = JsonConvert.DeserializeObject<JToken>(json, settings);
            return token is JObject o ? (Dictionary<string, object>)FromToken(o) : new Dictionary<string, object>();
        }

        internal static object FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    return ((JObject)token).Properties().ToDictionary(p => p.Name, p => Wrap(FromToken(p.Value)));
                case JTokenType.Array:
                    return token.Select(t => Wrap(FromToken(t))).ToList();
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }

        internal static object Wrap(object value)
        {
            return value is Dictionary<string, object> d ? new GSData(d) : value;
        }

        static object Plain(object value)
        {
            switch (value)
            {
                case GSData g:
                    return Plain(g.data);
                case IDictionary<string, object> d:
                    return d.ToDictionary(p => p.Key, p => Plain(p.Value));
                case IList<object> list:
                    return list.Select(Plain).ToList();
                default:
                    return value;
            }
        }
    }

    public class GSRequestData : GSData
    {
        public GSRequestData()
        {
        }

        public GSRequestData(string json) : base(Parse(json))
        {
        }

        public GSRequestData(IDictionary<string, object> data) : base(data)
        {
        }

        public GSRequestData Add(string name, object value)
        {
            data[name] = value is IDictionary<string, object> d ? new GSData(d) : value;
            return this;
        }
    }
}
