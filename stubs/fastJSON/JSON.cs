// Stand-in for fastJSON (fastJSON.JSON), which no registry here serves: JSON text to Hashtable,
// ArrayList and plain values and back, handed on to Newtonsoft.Json.
using System.Collections;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace fastJSON
{
	public static class JSON
	{
		/// <summary>
		/// Objects become Hashtables, arrays ArrayLists; numbers are long (or double when they have
		/// a fraction), text stays text (dates are not read as dates).
		/// </summary>
		public static object Parse(string json)
		{
			using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
				return ToPlain(JToken.ReadFrom(reader));
		}

		public static string ToJSON(object obj)
		{
			return JsonConvert.SerializeObject(obj);
		}

		private static object ToPlain(JToken token)
		{
			var obj = token as JObject;
			if (obj != null)
			{
				var table = new Hashtable();
				foreach (var property in obj.Properties())
					table[property.Name] = ToPlain(property.Value);
				return table;
			}
			var array = token as JArray;
			if (array != null)
			{
				var list = new ArrayList();
				foreach (var item in array)
					list.Add(ToPlain(item));
				return list;
			}
			return ((JValue)token).Value;
		}
	}
}
