// Stand-in for the VelraNia server: clock events, breaks, GPS points and clock-event attachments
// (api/mobile/v2/clockevents and api/mobile/v2/sync/clockevents). Posted records are stored with server ids and come
// back in later reads, in-progress lists and timesheets.
using System.Text.Json.Nodes;

namespace VelraNia.Stubs.Server
{
	public partial class Server
	{
		private const string ClockEvents = "ClockEvents";

		private static bool InProgress(JsonObject clockEvent) => (Json.Date(clockEvent["End"]) ?? DateTime.MinValue).Year < 1900;

		private static bool SameInstant(JsonNode a, JsonNode b) => Json.Date(a) is DateTime x && Json.Date(b) is DateTime y && Math.Abs((x - y).TotalSeconds) < 1;

		// Merges a posted child list (breaks, locations, attachments) into the stored one: known children (by id, else by
		// the match field) are replaced, new ones get a server id.
		private void MergeChildren(JsonObject stored, JsonObject posted, string listName, string idField, string matchField, bool guidId = false)
		{
			if (posted[listName] is not JsonArray incoming) return;
			var list = stored[listName] as JsonArray;
			if (list == null || ReferenceEquals(list, incoming)) stored[listName] = list = new JsonArray();
			foreach (var child in incoming.OfType<JsonObject>().Select(c => (JsonObject)c.DeepClone()).ToList())
			{
				var existing = list.OfType<JsonObject>().FirstOrDefault(c =>
					(Store.HasId(child, idField) && Json.Same(c[idField], Json.Str(child[idField])))
					|| (matchField != null && child[matchField] != null && (SameInstant(c[matchField], child[matchField]) || Json.Same(c[matchField], Json.Str(child[matchField])))));
				if (!Store.HasId(child, idField))
				{
					child[idField] = existing?[idField]?.DeepClone() ?? (guidId ? Guid.NewGuid().ToString() : _store.NextId(ClockEvents, idField));
				}
				child["ClockEventId"] = stored["ClockEventId"]?.DeepClone();
				if (existing != null) list[list.IndexOf(existing)] = child;
				else list.Add(child);
			}
		}

		private void FillNames(JsonObject clockEvent)
		{
			var job = _store.Find("Jobs", "JobId", Json.Int(clockEvent["JobId"]) ?? 0);
			var task = _store.Find("Tasks", "TaskId", Json.Int(clockEvent["TaskId"]) ?? 0);
			var employee = _store.Find("Employees", "EmployeeId", Json.Int(clockEvent["EmployeeId"]) ?? 0);
			if (job != null) { clockEvent["JobName"] ??= job["Name"]?.DeepClone(); clockEvent["JobNumber"] ??= job["JobNumber"]?.DeepClone(); }
			if (task != null) clockEvent["TaskName"] ??= task["Name"]?.DeepClone();
			if (employee != null)
			{
				clockEvent["EmployeeName"] ??= $"{Json.Str(employee["FirstName"])} {Json.Str(employee["LastName"])}".Trim();
				clockEvent["EmployeeColor"] ??= employee["Color"]?.DeepClone();
			}
			if (Json.Date(clockEvent["Start"]) is DateTime start && !InProgress(clockEvent))
			{
				var breakMinutes = (clockEvent["Breaks"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()
					.Where(b => Json.Date(b["End"]) is DateTime e && e.Year > 1900)
					.Sum(b => (Json.Date(b["End"]).Value - Json.Date(b["Start"]).Value).TotalMinutes);
				var minutes = (int)Math.Round((Json.Date(clockEvent["End"]).Value - start).TotalMinutes - breakMinutes);
				clockEvent["Minutes"] = minutes;
				clockEvent["MinutesBillable"] = minutes;
			}
		}

		// Stores a posted clock event: an existing one (by server id, else same employee and start) is updated, otherwise
		// it is added with a new ClockEventId.
		private JsonObject SaveClockEvent(JsonObject posted, int actingEmployeeId)
		{
			var stored = Store.HasId(posted, "ClockEventId") ? _store.Find(ClockEvents, "ClockEventId", Json.Int(posted["ClockEventId"]) ?? 0) : null;
			stored ??= _store.Live(ClockEvents).FirstOrDefault(c => Json.Int(c["EmployeeId"]) == Json.Int(posted["EmployeeId"]) && SameInstant(c["Start"], posted["Start"]));
			var children = (JsonObject)posted.DeepClone();
			foreach (var list in new[] { "Breaks", "Locations", "Attachments" }) posted.Remove(list);
			if (stored == null)
			{
				posted["EmployeeId"] ??= actingEmployeeId;
				posted.Remove("ClockEventId");
				stored = _store.Insert(ClockEvents, posted, "ClockEventId");
			}
			else
			{
				_store.Update(stored, posted, "ClockEventId");
			}
			MergeChildren(stored, children, "Breaks", "ClockEventBreakId", "Start");
			MergeChildren(stored, children, "Locations", "ClockEventLocationId", "TimeStamp");
			MergeChildren(stored, children, "Attachments", "AttachmentId", "AttachmentId", true);
			foreach (var list in new[] { "Breaks", "Locations", "Attachments" }) stored[list] ??= new JsonArray();
			FillNames(stored);
			return stored;
		}

		// A timesheet edit is listed in the clock event's Edits and its audit log (GET timesheet/auditlog/{ClockEventEditId})
		// holds the changed values.
		private void RecordEdit(JsonObject clockEvent, JsonObject before, JsonObject editor)
		{
			var editId = _store.NextId("AuditLogs", "AuditLogId");
			var now = Json.Now();
			var changes = new JsonArray();
			foreach (var field in new[] { "Start", "End", "JobId", "TaskId", "Notes" })
			{
				if (JsonNode.DeepEquals(before[field], clockEvent[field]) || SameInstant(before[field], clockEvent[field])) continue;
				changes.Add(new JsonObject { ["AuditLogId"] = editId, ["PropertyName"] = field, ["OldValue"] = before[field]?.DeepClone(), ["NewValue"] = clockEvent[field]?.DeepClone() });
			}
			var edits = clockEvent["Edits"] as JsonArray ?? (JsonArray)(clockEvent["Edits"] = new JsonArray());
			edits.Add(new JsonObject
			{
				["ClockEventEditId"] = editId, ["ClockEventId"] = clockEvent["ClockEventId"]?.DeepClone(), ["EmployeeId"] = editor["EmployeeId"]?.DeepClone(),
				["FirstName"] = editor["FirstName"]?.DeepClone(), ["LastName"] = editor["LastName"]?.DeepClone(), ["DateCreated"] = now
			});
			_store.Insert("AuditLogs", new JsonObject
			{
				["AuditLogId"] = editId,
				["Description"] = $"Time entry edited by {Json.Str(editor["FirstName"])} {Json.Str(editor["LastName"])}",
				["Changes"] = changes
			}, "AuditLogId");
		}

		private IEnumerable<JsonObject> VisibleInProgress(HttpContext ctx)
		{
			var me = Me(ctx);
			var permissions = me["Permissions"] as JsonObject ?? new JsonObject();
			var all = Json.Bool(permissions["ViewWhosWorking"]) || Json.Bool(permissions["MobileCrewManage"]) || Json.Int(permissions["KioskRole"]) is 1 or 2;
			return _store.Live(ClockEvents).Where(InProgress).Where(c => all || Json.Int(c["EmployeeId"]) == MyId(ctx));
		}

		private JsonObject AttachmentRecord(JsonObject posted)
		{
			var attachment = posted["Attachment"] as JsonObject ?? posted;
			var id = Json.Str(attachment["AttachmentId"] ?? posted["AttachmentId"]);
			var known = id == null ? null : _store.Find("Attachments", "AttachmentId", id);
			var result = (JsonObject)(known ?? attachment).DeepClone();
			foreach (var (key, value) in attachment) result[key] ??= value?.DeepClone();
			return result;
		}

		private void AddClockEventAttachments(JsonObject clockEvent, IEnumerable<JsonObject> posted)
		{
			var list = clockEvent["Attachments"] as JsonArray ?? (JsonArray)(clockEvent["Attachments"] = new JsonArray());
			foreach (var attachment in posted.Select(AttachmentRecord))
			{
				var existing = list.OfType<JsonObject>().FirstOrDefault(a => Json.Same(a["AttachmentId"], Json.Str(attachment["AttachmentId"])));
				if (existing != null) list.Remove(existing);
				list.Add(attachment);
			}
			Store.Touch(clockEvent);
		}

		public void MapClockEvents(WebApplication app)
		{
			var route = Api + "/clockevents";

			app.MapGet(route + "/get", (HttpContext ctx) =>
			{
				var from = Json.Parse(ctx.Request.Query["From"]) ?? DateTime.MinValue;
				var to = Json.Parse(ctx.Request.Query["To"]) ?? DateTime.MaxValue;
				lock (_store.Lock)
				{
					return Ok(Clone(_store.Live(ClockEvents).Where(c => Json.Int(c["EmployeeId"]) == MyId(ctx))
						.Where(c => Json.Date(c["Start"]) is DateTime s && s >= from && s <= to)));
				}
			});

			app.MapGet(route + "/get/inprogress", (HttpContext ctx) =>
			{
				var employeeId = Json.Int(JsonValue.Create((string)ctx.Request.Query["employeeId"]));
				lock (_store.Lock)
				{
					return Ok(Clone(VisibleInProgress(ctx).Where(c => employeeId == null || Json.Int(c["EmployeeId"]) == employeeId)));
				}
			});

			app.MapGet(route + "/get/{id:int}/mn2", (int id) =>
			{
				lock (_store.Lock)
				{
					var clockEvent = _store.Find(ClockEvents, "ClockEventId", id);
					return clockEvent == null || Json.Date(clockEvent["DateDeleted"]) != null ? Results.NotFound() : Ok(clockEvent.DeepClone());
				}
			});

			app.MapPost(route + "/create/mn2", async (HttpContext ctx) =>
			{
				var posted = Json.Obj(await Body(ctx));
				if (posted == null) return Results.BadRequest();
				posted.Remove("ClockEventId");
				lock (_store.Lock) return Ok(SaveClockEvent(posted, MyId(ctx)).DeepClone());
			});

			app.MapPut(route + "/update/mn3", async (HttpContext ctx) =>
			{
				var posted = Json.Obj(await Body(ctx));
				lock (_store.Lock)
				{
					var stored = posted == null ? null : _store.Find(ClockEvents, "ClockEventId", Json.Int(posted["ClockEventId"]) ?? 0);
					if (stored == null) return Results.NotFound();
					var before = (JsonObject)stored.DeepClone();
					SaveClockEvent(posted, MyId(ctx));
					RecordEdit(stored, before, Me(ctx));
					return Results.Ok();
				}
			});

			foreach (var (path, withAttachments) in new[] { ("/update/own/timesheet/notes", false), ("/update/own/timesheet/notesandattachments", true) })
			{
				app.MapPut(route + path, async (HttpContext ctx) =>
				{
					var posted = Json.Obj(await Body(ctx));
					lock (_store.Lock)
					{
						var stored = posted == null ? null : _store.Find(ClockEvents, "ClockEventId", Json.Int(posted["ClockEventId"]) ?? 0);
						if (stored == null) return Results.NotFound();
						if (Json.Int(stored["EmployeeId"]) != MyId(ctx)) return Error(400, "Sorry, you are not authorized to make changes to your own timesheet.");
						stored["Notes"] = posted["Notes"]?.DeepClone();
						if (withAttachments && posted["Attachments"] is JsonArray attachments)
						{
							stored["Attachments"] = new JsonArray();
							AddClockEventAttachments(stored, attachments.OfType<JsonObject>());
						}
						Store.Touch(stored);
						return Results.Ok();
					}
				});
			}

			app.MapDelete(route + "/delete/{id:int}", (int id) =>
			{
				lock (_store.Lock)
				{
					var stored = _store.Find(ClockEvents, "ClockEventId", id);
					if (stored == null) return Error(400, "Sorry, could not delete your time. Please try again.");
					Store.MarkDeleted(stored);
					return Results.Ok();
				}
			});

			var sync = Api + "/sync/clockevents";

			app.MapPost(sync + "/post/clockevents", async (HttpContext ctx) =>
			{
				var posted = await BodyList(ctx);
				lock (_store.Lock) return Ok(Clone(posted.Select(p => SaveClockEvent(p, MyId(ctx))).ToList()));
			});

			// Returns the map clock event id -> break id of the stored breaks.
			app.MapPost(sync + "/post/breaks", async (HttpContext ctx) =>
			{
				var posted = await BodyList(ctx);
				var result = new JsonObject();
				lock (_store.Lock)
				{
					foreach (var breakModel in posted)
					{
						var clockEvent = _store.Find(ClockEvents, "ClockEventId", Json.Int(breakModel["ClockEventId"]) ?? 0);
						if (clockEvent == null) continue;
						MergeChildren(clockEvent, new JsonObject { ["Breaks"] = new JsonArray(breakModel) }, "Breaks", "ClockEventBreakId", "Start");
						var stored = ((JsonArray)clockEvent["Breaks"]).OfType<JsonObject>().First(b => SameInstant(b["Start"], breakModel["Start"]) || Json.Same(b["ClockEventBreakId"], Json.Str(breakModel["ClockEventBreakId"])));
						Store.Touch(clockEvent);
						FillNames(clockEvent);
						result[Json.Str(clockEvent["ClockEventId"])] = stored["ClockEventBreakId"]?.DeepClone();
					}
				}
				return Ok(result);
			});

			app.MapPost(sync + "/post/gpstrak/{clockEventId:int}", async (int clockEventId, HttpContext ctx) =>
			{
				var location = Json.Obj(await Body(ctx));
				lock (_store.Lock)
				{
					var clockEvent = _store.Find(ClockEvents, "ClockEventId", clockEventId);
					if (clockEvent == null || location == null) return Ok(null);
					location.Remove("ClockEventLocationId");
					location["EmployeeId"] ??= clockEvent["EmployeeId"]?.DeepClone();
					MergeChildren(clockEvent, new JsonObject { ["Locations"] = new JsonArray(location) }, "Locations", "ClockEventLocationId", null);
					Store.Touch(clockEvent);
					return Ok(((JsonArray)clockEvent["Locations"]).Last()["ClockEventLocationId"]?.DeepClone());
				}
			});

			app.MapPost(sync + "/post/deviceclockchanges", async (HttpContext ctx) =>
			{
				var posted = await BodyList(ctx);
				lock (_store.Lock)
				{
					foreach (var change in posted)
					{
						change["EmployeeId"] ??= MyId(ctx);
						_store.Insert("DeviceClockChanges", change, "DeviceClockChangeId");
					}
				}
				return Results.Ok();
			});

			app.MapPost(sync + "/post/attachment", async (HttpContext ctx) =>
			{
				var posted = Json.Obj(await Body(ctx));
				lock (_store.Lock)
				{
					var clockEvent = posted == null ? null : _store.Find(ClockEvents, "ClockEventId", Json.Int(posted["ClockEventId"]) ?? 0);
					if (clockEvent == null) return Results.NotFound();
					AddClockEventAttachments(clockEvent, new[] { posted });
					return Results.Ok();
				}
			});

			app.MapPost(sync + "/post/attachments/{clockEventId:int}", async (int clockEventId, HttpContext ctx) =>
			{
				var posted = await BodyList(ctx);
				lock (_store.Lock)
				{
					var clockEvent = _store.Find(ClockEvents, "ClockEventId", clockEventId);
					if (clockEvent == null) return Results.NotFound();
					AddClockEventAttachments(clockEvent, posted);
					return Results.Ok();
				}
			});

			app.MapDelete(sync + "/delete/clockevent/{clockEventId:int}/attachment/{attachmentId:guid}", (int clockEventId, Guid attachmentId) =>
			{
				lock (_store.Lock)
				{
					var clockEvent = _store.Find(ClockEvents, "ClockEventId", clockEventId);
					var list = clockEvent?["Attachments"] as JsonArray;
					var attachment = list?.OfType<JsonObject>().FirstOrDefault(a => Json.Same(a["AttachmentId"], attachmentId.ToString()));
					if (attachment == null) return Results.NotFound();
					list.Remove(attachment);
					Store.Touch(clockEvent);
					return Results.Ok();
				}
			});

			app.MapPost(sync + "/post/facecapture", async (HttpContext ctx) =>
			{
				var posted = Json.Obj(await Body(ctx));
				if (posted == null) return Ok(false);
				lock (_store.Lock) _store.Insert("FaceCaptures", posted, "FaceCaptureId");
				return Ok(true);
			});
		}
	}
}
