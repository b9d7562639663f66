// Stand-in for the VelraNia server: the in-memory store. It holds the data file's JSON as it was written (property
// names kept as the app sends them) and keeps per-record DateCreated/DateUpdated/DateDeleted so that sync packages
// can return what changed since a given time.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace VelraNia.Stubs.Server
{
	public sealed class Store
	{
		public readonly object Lock = new object();
		public JsonObject Root { get; }
		private readonly Dictionary<string, int> _nextIds = new Dictionary<string, int>();

		public Store(string path)
		{
			Root = JsonNode.Parse(File.ReadAllText(path), documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }).AsObject();
			var loaded = Json.Now();
			foreach (var (name, node) in Root.ToList())
			{
				if (node is not JsonArray array) continue;
				foreach (var record in array.OfType<JsonObject>())
				{
					PlaceInTime(record);
					record["DateCreated"] ??= loaded;
					record["DateUpdated"] ??= record["DateCreated"].DeepClone();
				}
			}
		}

		// A record (or a record inside it) written with "DayOffset" (days from today, UTC) and "StartTime"/"EndTime"
		// ("hh:mm") gets its Start/End on that day, so that the sample week, schedule and timesheets stay current.
		private static void PlaceInTime(JsonNode node)
		{
			if (node is JsonArray array)
			{
				foreach (var item in array) PlaceInTime(item);
				return;
			}
			if (node is not JsonObject record) return;
			foreach (var (_, value) in record.ToList()) PlaceInTime(value);
			if (Json.Int(record["DayOffset"]) is not int days) return;
			var day = DateTime.UtcNow.Date.AddDays(days);
			foreach (var (field, time) in new[] { ("Start", "StartTime"), ("End", "EndTime") })
			{
				if (TimeSpan.TryParse(Json.Str(record[time]), CultureInfo.InvariantCulture, out var t))
				{
					record[field] = new DateTimeOffset(day + t, TimeSpan.Zero).ToString("o", CultureInfo.InvariantCulture);
				}
				record.Remove(time);
			}
			record.Remove("DayOffset");
		}

		public JsonObject Object(string name) => Root[name] as JsonObject ?? (JsonObject)(Root[name] = new JsonObject());

		public JsonArray Collection(string name) => Root[name] as JsonArray ?? (JsonArray)(Root[name] = new JsonArray());

		public IEnumerable<JsonObject> Records(string name) => Collection(name).OfType<JsonObject>();

		public IEnumerable<JsonObject> Live(string name) => Records(name).Where(r => Json.Date(r["DateDeleted"]) == null);

		public JsonObject Find(string name, string idField, object id) => Records(name).FirstOrDefault(r => Json.Same(r[idField], id));

		// A new server id for the collection: one more than the highest id held (ids below 1 count as "not yet assigned").
		public int NextId(string name, string idField)
		{
			var key = name + "." + idField;
			if (!_nextIds.TryGetValue(key, out var next))
			{
				next = Math.Max(1000, Ids(Collection(name), idField).DefaultIfEmpty(0).Max() + 1);
			}
			_nextIds[key] = next + 1;
			return next;
		}

		private static IEnumerable<int> Ids(JsonNode node, string idField)
		{
			if (node is JsonArray array)
			{
				foreach (var id in array.SelectMany(n => Ids(n, idField))) yield return id;
			}
			else if (node is JsonObject obj)
			{
				foreach (var (key, value) in obj)
				{
					if (key == idField && Json.Int(value) is int id) yield return id;
					else if (value is JsonArray || value is JsonObject) foreach (var inner in Ids(value, idField)) yield return inner;
				}
			}
		}

		public static bool HasId(JsonObject record, string idField) =>
			record[idField] is JsonValue v && (Json.Int(v) is int i ? i > 0 : v.TryGetValue<string>(out var s) && s.Length > 0 && s != Guid.Empty.ToString());

		// Adds a record, giving it a server id if it has none, and stamps it as created now.
		public JsonObject Insert(string name, JsonObject record, string idField, bool guidId = false)
		{
			if (!HasId(record, idField))
			{
				record[idField] = guidId ? Guid.NewGuid().ToString() : NextId(name, idField);
			}
			var now = Json.Now();
			record["DateCreated"] = now;
			record["DateUpdated"] = now;
			record.Remove("DateDeleted");
			Collection(name).Add(record);
			return record;
		}

		// Replaces the properties given in the update on the stored record and stamps it as updated now.
		public JsonObject Update(JsonObject stored, JsonObject changes, params string[] keep)
		{
			foreach (var (key, value) in changes.ToList())
			{
				if (key == "DateCreated" || key == "DateUpdated" || key == "DateDeleted" || keep.Contains(key)) continue;
				stored[key] = value?.DeepClone();
			}
			Touch(stored);
			return stored;
		}

		// Puts the posted record in place of the stored one (same ids), or adds it when there is none.
		public JsonObject Upsert(string name, JsonObject stored, JsonObject posted, string idField, bool guidId = false)
		{
			if (stored == null) return Insert(name, posted, idField, guidId);
			posted[idField] = stored[idField]?.DeepClone();
			posted["DateCreated"] = stored["DateCreated"]?.DeepClone();
			posted["DateUpdated"] = Json.Now();
			if (Json.Date(posted["DateDeleted"]) != null) posted["DateDeleted"] = posted["DateUpdated"].DeepClone();
			else posted.Remove("DateDeleted");
			var list = Collection(name);
			list[list.IndexOf(stored)] = posted;
			return posted;
		}

		public static void Touch(JsonObject record) => record["DateUpdated"] = Json.Now();

		public static void MarkDeleted(JsonObject record)
		{
			var now = Json.Now();
			record["DateDeleted"] = now;
			record["DateUpdated"] = now;
		}

		// SyncPackage<T>: SyncDate, Inserts (created since), Updates (created before, changed since), Deletes (deleted since).
		public static JsonObject SyncPackage(IEnumerable<JsonObject> records, DateTime since, Func<JsonObject, JsonObject> view = null)
		{
			view ??= r => r;
			var inserts = new JsonArray();
			var updates = new JsonArray();
			var deletes = new JsonArray();
			foreach (var record in records)
			{
				var deleted = Json.Date(record["DateDeleted"]);
				var created = Json.Date(record["DateCreated"]) ?? DateTime.MinValue;
				var updated = Json.Date(record["DateUpdated"]) ?? created;
				if (deleted != null)
				{
					if (deleted > since && created <= since) deletes.Add(view(record).DeepClone());
				}
				else if (created > since) inserts.Add(view(record).DeepClone());
				else if (updated > since) updates.Add(view(record).DeepClone());
			}
			return new JsonObject
			{
				["SyncDate"] = Json.Now(),
				["Inserts"] = inserts,
				["Updates"] = updates,
				["Deletes"] = deletes
			};
		}
	}

	public static class Json
	{
		public static string Now() => DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);

		public static JsonArray Array(IEnumerable<JsonNode> nodes) => new JsonArray(nodes.Select(n => n?.DeepClone()).ToArray());

		public static int? Int(JsonNode node)
		{
			if (node is not JsonValue v) return null;
			if (v.TryGetValue<int>(out var i)) return i;
			if (v.TryGetValue<long>(out var l)) return (int)l;
			if (v.TryGetValue<double>(out var d) && d == Math.Floor(d)) return (int)d;
			if (v.TryGetValue<JsonElement>(out var e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out var ei)) return ei;
			if (v.TryGetValue<string>(out var s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var si)) return si;
			return null;
		}

		public static double Num(JsonNode node)
		{
			if (node is not JsonValue v) return 0;
			if (v.TryGetValue<double>(out var d)) return d;
			return v.TryGetValue<JsonElement>(out var e) && e.ValueKind == JsonValueKind.Number ? e.GetDouble() : 0;
		}

		public static string Str(JsonNode node) => node is JsonValue v ? (v.TryGetValue<string>(out var s) ? s : v.ToJsonString()) : null;

		public static bool Bool(JsonNode node) => node is JsonValue v && (v.TryGetValue<bool>(out var b) ? b : Int(v) is int i && i != 0);

		public static DateTime? Date(JsonNode node) => node is JsonValue v && v.TryGetValue<string>(out var s) ? Parse(s) : null;

		// Dates come as ISO 8601 in bodies and as DateTime.ToString(InvariantCulture) in query strings; both are read as UTC
		// unless they carry an offset.
		public static DateTime? Parse(string s)
		{
			if (string.IsNullOrWhiteSpace(s)) return null;
			return DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var d) ? d.UtcDateTime : null;
		}

		public static bool Same(JsonNode node, object id)
		{
			if (node == null || id == null) return false;
			if (id is int i) return Int(node) == i;
			return string.Equals(Str(node), id.ToString(), StringComparison.OrdinalIgnoreCase);
		}

		public static JsonObject Obj(JsonNode node) => node as JsonObject;
	}
}
