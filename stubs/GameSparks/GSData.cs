// Stand-in for the GameSparks SDK (GameSparks.Core): GSData / GSRequestData, a JSON document over a Dictionary<string, object>.
// Values kept: string, bool, numbers (int/long/float/double; parsed JSON gives long or double), GSData for
// objects, List<object> for arrays, null. Dates are kept as ISO-8601 UTC strings ("yyyy-MM-ddTHH:mm:ss.fffZ").
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace GameSparks.Core
{
	public class GSData
	{
		internal const string DATE_FORMAT = "yyyy-MM-ddTHH:mm:ss.fffZ";

		protected readonly IDictionary<string, object> m_data;

		public GSData()
		{
			m_data = new Dictionary<string, object>();
		}

		public GSData(IDictionary<string, object> data)
		{
			m_data = data ?? new Dictionary<string, object>();
		}

		public IDictionary<string, object> BaseData { get { return m_data; } }

		public string JSON { get { return ToJson(this); } }

		public override string ToString() { return JSON; }

		public bool ContainsKey(string key) { return m_data.ContainsKey(key); }

		private object Value(string key)
		{
			object value;
			return key != null && m_data.TryGetValue(key, out value) ? value : null;
		}

		private static bool IsNumber(object v)
		{
			return v is int || v is long || v is float || v is double || v is short || v is byte || v is uint || v is ulong || v is decimal;
		}

		public string GetString(string key)
		{
			object v = Value(key);
			if (v == null || v is string) return (string)v;
			if (v is bool) return (bool)v ? "true" : "false";
			if (IsNumber(v)) return Convert.ToString(v, CultureInfo.InvariantCulture);
			return null;
		}

		public int? GetInt(string key)
		{
			object v = Value(key);
			return IsNumber(v) ? Convert.ToInt32(v, CultureInfo.InvariantCulture) : (int?)null;
		}

		public long? GetLong(string key)
		{
			object v = Value(key);
			return IsNumber(v) ? Convert.ToInt64(v, CultureInfo.InvariantCulture) : (long?)null;
		}

		public float? GetFloat(string key)
		{
			object v = Value(key);
			return IsNumber(v) ? Convert.ToSingle(v, CultureInfo.InvariantCulture) : (float?)null;
		}

		public bool? GetBoolean(string key)
		{
			object v = Value(key);
			return v is bool ? (bool)v : (bool?)null;
		}

		/// <summary>A date string (as AddDate writes it) or a number of milliseconds since the epoch; the result is UTC.</summary>
		public DateTime? GetDate(string key)
		{
			object v = Value(key);
			if (v is string)
				return DateTime.Parse((string)v, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
			if (IsNumber(v))
				return DateTimeOffset.FromUnixTimeMilliseconds(Convert.ToInt64(v, CultureInfo.InvariantCulture)).UtcDateTime;
			return null;
		}

		public GSData GetGSData(string key)
		{
			object v = Value(key);
			if (v is GSData) return (GSData)v;
			if (v is IDictionary<string, object>) return new GSData((IDictionary<string, object>)v);
			return null;
		}

		public List<GSData> GetGSDataList(string key)
		{
			IList list = Value(key) as IList;
			if (list == null) return null;
			List<GSData> ret = new List<GSData>(list.Count);
			foreach (object item in list)
				ret.Add(item as GSData ?? (item is IDictionary<string, object> ? new GSData((IDictionary<string, object>)item) : null));
			return ret;
		}

		public List<string> GetStringList(string key)
		{
			IList list = Value(key) as IList;
			if (list == null) return null;
			List<string> ret = new List<string>(list.Count);
			foreach (object item in list)
				ret.Add(item == null ? null : item as string ?? Convert.ToString(item, CultureInfo.InvariantCulture));
			return ret;
		}

		public List<int> GetIntList(string key)
		{
			IList list = Value(key) as IList;
			if (list == null) return null;
			List<int> ret = new List<int>(list.Count);
			foreach (object item in list)
				ret.Add(Convert.ToInt32(item, CultureInfo.InvariantCulture));
			return ret;
		}

		//=====================================================================
		// JSON
		//=====================================================================

		internal static object Normalize(object value)
		{
			if (value == null || value is string || value is bool || value is GSData || IsNumber(value)) return value;
			if (value is DateTime) return ((DateTime)value).ToUniversalTime().ToString(DATE_FORMAT, CultureInfo.InvariantCulture);
			if (value is Enum) return Convert.ToInt64(value, CultureInfo.InvariantCulture);
			if (value is IDictionary<string, object>) return new GSData((IDictionary<string, object>)value);
			if (value is IEnumerable)
			{
				List<object> list = new List<object>();
				foreach (object item in (IEnumerable)value) list.Add(Normalize(item));
				return list;
			}
			return value.ToString();
		}

		internal static GSData FromJson(string json)
		{
			using (JsonDocument doc = JsonDocument.Parse(string.IsNullOrEmpty(json) ? "{}" : json))
			{
				return FromElement(doc.RootElement) as GSData ?? new GSData();
			}
		}

		private static object FromElement(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					GSData data = new GSData();
					foreach (JsonProperty p in e.EnumerateObject()) data.m_data[p.Name] = FromElement(p.Value);
					return data;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in e.EnumerateArray()) list.Add(FromElement(item));
					return list;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number:
					long l;
					return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		internal static string ToJson(GSData data)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream))
				{
					Write(writer, data);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		private static void Write(Utf8JsonWriter w, object v)
		{
			v = Normalize(v);
			if (v == null) { w.WriteNullValue(); return; }
			if (v is string) { w.WriteStringValue((string)v); return; }
			if (v is bool) { w.WriteBooleanValue((bool)v); return; }
			if (v is GSData)
			{
				w.WriteStartObject();
				foreach (KeyValuePair<string, object> kvp in ((GSData)v).m_data)
				{
					w.WritePropertyName(kvp.Key);
					Write(w, kvp.Value);
				}
				w.WriteEndObject();
				return;
			}
			if (v is IList)
			{
				w.WriteStartArray();
				foreach (object item in (IList)v) Write(w, item);
				w.WriteEndArray();
				return;
			}
			if (v is float || v is double || v is decimal)
			{
				double d = Convert.ToDouble(v, CultureInfo.InvariantCulture);
				if (double.IsNaN(d) || double.IsInfinity(d)) w.WriteNullValue();
				else if (v is float) w.WriteNumberValue((float)v);
				else w.WriteNumberValue(d);
				return;
			}
			if (v is ulong) { w.WriteNumberValue((ulong)v); return; }
			w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture));
		}
	}

	public class GSRequestData : GSData
	{
		public GSRequestData() { }

		/// <summary>Parses a JSON object.</summary>
		public GSRequestData(string json) : base(FromJson(json).BaseData) { }

		public GSRequestData Add(string key, object value) { m_data[key] = Normalize(value); return this; }

		public GSRequestData AddString(string key, string value) { m_data[key] = value; return this; }

		public GSRequestData AddNumber(string key, int value) { m_data[key] = value; return this; }

		public GSRequestData AddNumber(string key, long value) { m_data[key] = value; return this; }

		public GSRequestData AddNumber(string key, float value) { m_data[key] = value; return this; }

		public GSRequestData AddNumber(string key, double value) { m_data[key] = value; return this; }

		public GSRequestData AddBoolean(string key, bool value) { m_data[key] = value; return this; }

		public GSRequestData AddDate(string key, DateTime value) { m_data[key] = Normalize(value); return this; }

		public GSRequestData AddObject(string key, GSData value) { m_data[key] = value; return this; }

		public GSRequestData AddObjectList(string key, List<GSData> value) { m_data[key] = Normalize(value); return this; }

		public GSRequestData AddStringList(string key, List<string> value) { m_data[key] = Normalize(value); return this; }

		public GSRequestData AddNumberList(string key, List<int> value) { m_data[key] = Normalize(value); return this; }
	}
}
