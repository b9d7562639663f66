// Stand-in for the VelraNia server: attestation surveys, recommended reminders, announcements, schedule, timesheets,
// time off, app versions, feedback, device registration and the weather forecast (darksky-shaped, from the data file).
using System.Globalization;
using System.Text.Json.Nodes;

namespace VelraNia.Stubs.Server
{
	public partial class Server
	{
		// Week 0 is the current week (starting on the company's WeekStartDay, 0 = Sunday, default Monday), -1 the one before.
		private (DateTime Start, DateTime End) Week(int weekIndex)
		{
			var startDay = Json.Int(_store.Object("Company")["WeekStartDay"]) ?? 1;
			var today = DateTime.UtcNow.Date;
			var start = today.AddDays(-(((int)today.DayOfWeek - startDay + 7) % 7)).AddDays(7 * weekIndex);
			return (DateTime.SpecifyKind(start, DateTimeKind.Utc), DateTime.SpecifyKind(start.AddDays(7).AddTicks(-1), DateTimeKind.Utc));
		}

		private static bool Within(JsonNode date, DateTime from, DateTime to) => Json.Date(date) is DateTime d && d >= from && d <= to;

		private JsonObject TimeSheet(int employeeId, DateTime from, DateTime to)
		{
			var events = _store.Live(ClockEvents).Where(c => Json.Int(c["EmployeeId"]) == employeeId && Within(c["Start"], from, to))
				.OrderBy(c => Json.Date(c["Start"])).ToList();
			foreach (var e in events) FillNames(e);
			var timeOff = _store.Live("TimeOffRequests").Where(r => Json.Int(r["EmployeeId"]) == employeeId && Within(r["Start"], from, to)
				&& Json.Int(r["Status"]) is 1 or 3).ToList();
			var breakMinutes = events.SelectMany(e => (e["Breaks"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
				.Where(b => Json.Date(b["End"]) is DateTime end && end.Year > 1900).Sum(b => (Json.Date(b["End"]).Value - Json.Date(b["Start"]).Value).TotalMinutes);
			var worked = events.Sum(e => Json.Int(e["Minutes"]) ?? 0);
			var regular = Math.Min(worked, 40 * 60);
			return new JsonObject
			{
				["Start"] = from.ToString("o", CultureInfo.InvariantCulture),
				["End"] = to.ToString("o", CultureInfo.InvariantCulture),
				["TotalMinutesBillable"] = events.Sum(e => Json.Int(e["MinutesBillable"]) ?? 0),
				["TotalMinutesBreak"] = (int)breakMinutes,
				["TotalMinutesRegular"] = regular,
				["TotalMinutesOvertime"] = worked - regular,
				["TotalMinutesDoubletime"] = 0,
				["TotalMinutesTimeOff"] = (int)timeOff.Sum(r => Json.Num(r["HoursTotal"]) * 60),
				["ClockEvents"] = Clone(events),
				["TimeOffRequests"] = Clone(timeOff)
			};
		}

		private JsonObject ScheduleWeek(Func<JsonObject, bool> filter, int weekIndex)
		{
			var (from, to) = Week(weekIndex);
			var schedules = _store.Live("ScheduleEvents").Where(s => filter(s) && Within(s["Start"], from, to)).OrderBy(s => Json.Date(s["Start"])).ToList();
			foreach (var s in schedules) FillSchedule(s);
			var hours = schedules.Sum(s => (Json.Date(s["End"]) - Json.Date(s["Start"]))?.TotalHours ?? 0);
			return new JsonObject
			{
				["WeekStart"] = from.ToString("o", CultureInfo.InvariantCulture),
				["WeekEnd"] = to.ToString("o", CultureInfo.InvariantCulture),
				["ScheduledHours"] = Math.Round(hours, 2),
				["Schedules"] = Clone(schedules),
				["TimeOffRequests"] = Clone(_store.Live("TimeOffRequests").Where(r => filter(r) && Within(r["Start"], from, to)))
			};
		}

		// Job, task and employee details shown with a schedule (ScheduleModel) are filled from the store.
		private void FillSchedule(JsonObject schedule)
		{
			var job = _store.Find("Jobs", "JobId", Json.Int(schedule["JobId"]) ?? 0);
			if (job != null)
			{
				schedule["JobName"] = job["Name"]?.DeepClone();
				schedule["JobNumber"] = job["JobNumber"]?.DeepClone();
				schedule["JobColor"] = job["JobColor"]?.DeepClone();
				schedule["JobDescription"] = job["Description"]?.DeepClone();
				if (job["JobAddress"] is JsonObject a)
				{
					schedule["Street1"] = a["Street"]?.DeepClone();
					schedule["StreetCombined"] = a["Street"]?.DeepClone();
					schedule["City"] = a["City"]?.DeepClone();
					schedule["StateProv"] = a["StateProv"]?.DeepClone();
					schedule["Country"] = a["Country"]?.DeepClone();
					schedule["PostalCode"] = a["PostalCode"]?.DeepClone();
				}
			}
			var task = _store.Find("Tasks", "TaskId", Json.Int(schedule["TaskId"]) ?? 0);
			schedule["Task"] = task?.DeepClone();
			var employee = _store.Find("Employees", "EmployeeId", Json.Int(schedule["EmployeeId"]) ?? 0);
			if (employee != null)
			{
				schedule["EmployeeName"] = $"{Json.Str(employee["FirstName"])} {Json.Str(employee["LastName"])}".Trim();
				schedule["EmployeeColor"] = employee["Color"]?.DeepClone();
			}
		}

		// A posted ScheduleEventPostModel becomes one ScheduleModel per employee on its first day and, when DoesRepeat, on
		// each day of its Recurrence up to EndsOn: Cycle (RepeatCycle) 1 every day, 4 the same day of each month, 64 the
		// Days (flags, 1 Sunday to 64 Saturday) of every other week (from Sunday), else (weekly, weekdays) the Days of each
		// week. An update changes the one shift, or when it still
		// repeats the shifts of its series (from this one on when UpdateFutureOnly).
		private List<JsonObject> SaveSchedule(JsonObject posted, bool update, bool futureOnly)
		{
			var employees = (posted["EmployeeIds"] as JsonArray)?.Select(Json.Int).Where(i => i != null).Select(i => i.Value).ToList() ?? new List<int>();
			var start = Json.Date(posted["Start"]) ?? DateTime.UtcNow;
			var end = Json.Date(posted["End"]) ?? start.AddHours(8);
			if (update)
			{
				var stored = _store.Find("ScheduleEvents", "ScheduleEventId", Json.Int(posted["ScheduleEventId"]) ?? 0);
				var recurrenceId = stored == null ? null : Json.Int(stored["ScheduleEventRecurrenceId"]);
				var affected = recurrenceId == null || !Json.Bool(posted["DoesRepeat"]) ? new[] { stored }.Where(s => s != null).ToList()
					: _store.Live("ScheduleEvents").Where(s => Json.Int(s["ScheduleEventRecurrenceId"]) == recurrenceId && (!futureOnly || Json.Date(s["Start"]) >= Json.Date(stored["Start"]))).ToList();
				var shift = start - (Json.Date(stored?["Start"]) ?? start);
				var length = end - start;
				foreach (var s in affected)
				{
					var newStart = Json.Date(s["Start"]).Value + shift;
					foreach (var field in new[] { "JobId", "TaskId", "Notes", "IsAllDay" }) s[field] = posted[field]?.DeepClone();
					s["Start"] = newStart.ToString("o", CultureInfo.InvariantCulture);
					s["End"] = (newStart + length).ToString("o", CultureInfo.InvariantCulture);
					if (employees.Count > 0) s["EmployeeId"] = employees[0];
					Store.Touch(s);
					FillSchedule(s);
				}
				return affected;
			}
			var recurrence = posted["Recurrence"] as JsonObject;
			var repeat = Json.Bool(posted["DoesRepeat"]) && recurrence != null;
			var cycle = repeat ? Json.Int(recurrence["Cycle"]) : null;
			var days = repeat && Json.Int(recurrence["Days"]) is int flags && flags > 0 ? flags : 1 << (int)start.DayOfWeek;
			var endsOn = repeat ? Json.Date(recurrence["EndsOn"]) ?? start : start;
			DateTime WeekOf(DateTime day) => day.Date.AddDays(-(int)day.DayOfWeek);
			bool Repeats(DateTime day) => cycle switch
			{
				1 => true,
				4 => day.Day == start.Day,
				64 => (days & 1 << (int)day.DayOfWeek) != 0 && (WeekOf(day) - WeekOf(start)).Days / 7 % 2 == 0,
				_ => (days & 1 << (int)day.DayOfWeek) != 0,
			};
			var shiftStarts = Enumerable.Range(0, Math.Max(0, (endsOn.Date - start.Date).Days) + 1).Select(i => start.AddDays(i)).Where(s => s == start || Repeats(s)).ToList();
			int? seriesId = repeat ? _store.NextId("ScheduleEvents", "ScheduleEventRecurrenceId") : null;
			var created = new List<JsonObject>();
			foreach (var employeeId in employees)
			{
				foreach (var s in shiftStarts)
				{
					var schedule = new JsonObject
					{
						["ScheduleEventRecurrenceId"] = seriesId,
						["EmployeeId"] = employeeId,
						["JobId"] = posted["JobId"]?.DeepClone(),
						["TaskId"] = posted["TaskId"]?.DeepClone(),
						["Notes"] = posted["Notes"]?.DeepClone(),
						["IsAllDay"] = posted["IsAllDay"]?.DeepClone(),
						["Start"] = s.ToString("o", CultureInfo.InvariantCulture),
						["End"] = (s + (end - start)).ToString("o", CultureInfo.InvariantCulture),
						["DoesRepeat"] = repeat,
						["Recurrence"] = recurrence?.DeepClone()
					};
					_store.Insert("ScheduleEvents", schedule, "ScheduleEventId");
					FillSchedule(schedule);
					created.Add(schedule);
				}
			}
			return created;
		}

		private JsonObject EmployeePolicy(JsonObject policy, int employeeId)
		{
			var view = (JsonObject)policy.DeepClone();
			var requests = _store.Live("TimeOffRequests").Where(r => Json.Int(r["EmployeeId"]) == employeeId && Json.Int(r["TimeOffPolicyId"]) == Json.Int(policy["TimeOffPolicyId"])).ToList();
			double Hours(int status) => requests.Where(r => Json.Int(r["Status"]) == status).Sum(r => Json.Num(r["HoursTotal"]));
			var available = Json.Num(policy["HoursAvailable"]);
			view["RequestedHours"] = Hours(0);
			view["HoursRemaining"] = available - Hours(1) - Hours(0);
			view["EmployeeId"] = employeeId;
			return view;
		}

		private IEnumerable<JsonObject> PoliciesOf(int employeeId) =>
			_store.Live("TimeOffPolicies").Where(p => p["EmployeeIds"] is not JsonArray ids || ids.Any(i => Json.Int(i) == employeeId));

		public void MapOther(WebApplication app)
		{
			// Attestation surveys and questions, recommended reminders
			MapSync(app, Api + "/attestation/surveys/syncpackage", "Surveys");
			MapSync(app, Api + "/attestation/questions/syncpackage", "Questions");
			MapSync(app, Api + "/reminders/syncpackage", "Reminders");

			app.MapGet(Api + "/announcements/getAnnouncements", () =>
			{
				lock (_store.Lock)
				{
					var now = DateTime.UtcNow;
					return Ok(new JsonObject
					{
						["Announcements"] = Clone(_store.Live("Announcements").Where(a => (Json.Date(a["StartDate"]) ?? DateTime.MinValue) <= now && (Json.Date(a["EndDate"]) ?? DateTime.MaxValue) >= now))
					});
				}
			});

			// Schedule
			var schedule = Api + "/schedule";
			app.MapGet(schedule + "/employee/{employeeId:int}", (int employeeId, int? weekIndex) =>
			{
				lock (_store.Lock) return Ok(ScheduleWeek(s => Json.Int(s["EmployeeId"]) == employeeId, weekIndex ?? 0));
			});
			app.MapGet(schedule + "/job/{jobId:int}", (int jobId, int? weekIndex) =>
			{
				lock (_store.Lock) return Ok(ScheduleWeek(s => Json.Int(s["JobId"]) == jobId, weekIndex ?? 0));
			});
			app.MapGet(schedule + "/get", (HttpContext ctx) =>
			{
				lock (_store.Lock)
				{
					var mine = _store.Live("ScheduleEvents").Where(s => Json.Int(s["EmployeeId"]) == MyId(ctx) && (Json.Date(s["End"]) ?? DateTime.MaxValue) >= DateTime.UtcNow.Date).ToList();
					foreach (var s in mine) FillSchedule(s);
					return Ok(Clone(mine));
				}
			});
			MapCheckForChanges(app, schedule, "ScheduleEvents");
			app.MapPost(schedule + "/create", async (HttpContext ctx) =>
			{
				if (!Permitted(ctx, "EditSchedules")) return Error(400, "You do not have permission to edit these employee's schedules.");
				var posted = Json.Obj(await Body(ctx));
				if (posted == null) return Results.BadRequest();
				lock (_store.Lock) return Ok(Clone(SaveSchedule(posted, false, false)));
			});
			app.MapPut(schedule + "/update", async (HttpContext ctx) =>
			{
				if (!Permitted(ctx, "EditSchedules")) return Error(400, "You do not have permission to edit these employee's schedules.");
				var posted = Json.Obj(await Body(ctx));
				if (posted == null) return Results.BadRequest();
				var futureOnly = string.Equals(ctx.Request.Query["UpdateFutureOnly"], "true", StringComparison.OrdinalIgnoreCase);
				lock (_store.Lock) return Ok(Clone(SaveSchedule(posted, true, futureOnly)));
			});
			app.MapPost(schedule + "/notifications", (HttpContext ctx) =>
			{
				var q = ctx.Request.Query;
				Console.WriteLine($"Schedule change notifications for the last {q["SinceDays"]} days (email {q["SendEmail"]}, push {q["SendPushNotification"]}) not sent: no mail or push here");
				return Results.Ok();
			});
			foreach (var (path, field, following) in new[] { ("/delete/{id:int}", "ScheduleEventId", false), ("/delete/{id:int}/following", "ScheduleEventId", true), ("/delete/series/{id:int}", "ScheduleEventRecurrenceId", false) })
			{
				app.MapDelete(schedule + path, (int id, HttpContext ctx) =>
				{
					if (!Permitted(ctx, "EditSchedules")) return Error(400, "You do not have permission to remove this schedule.");
					lock (_store.Lock)
					{
						var targets = _store.Live("ScheduleEvents").Where(s => Json.Int(s[field]) == id).ToList();
						if (following && targets.Count == 1 && Json.Int(targets[0]["ScheduleEventRecurrenceId"]) is int series)
						{
							var from = Json.Date(targets[0]["Start"]);
							targets = _store.Live("ScheduleEvents").Where(s => Json.Int(s["ScheduleEventRecurrenceId"]) == series && Json.Date(s["Start"]) >= from).ToList();
						}
						foreach (var s in targets) Store.MarkDeleted(s);
						return targets.Count == 0 ? Results.NotFound() : Results.Ok();
					}
				});
			}

			// Timesheets
			var timesheet = Api + "/timesheet";
			app.MapGet(timesheet + "/get/{employeeId:int}", (int employeeId, int? weekIndex, HttpContext ctx) =>
			{
				var (weekStart, weekEnd) = Week(weekIndex ?? 0);
				var from = Json.Parse(ctx.Request.Query["From"]) ?? weekStart;
				var to = Json.Parse(ctx.Request.Query["To"]) ?? weekEnd;
				lock (_store.Lock) return Ok(TimeSheet(employeeId, from, to));
			});
			app.MapGet(timesheet + "/auditlog/{id:int}", (int id) =>
			{
				lock (_store.Lock)
				{
					var log = _store.Find("AuditLogs", "AuditLogId", id);
					return log == null ? Results.NotFound() : Ok(log.DeepClone());
				}
			});

			// Time off
			var timeoff = Api + "/timeoff";
			app.MapGet(timeoff + "/policies/{employeeId:int}", (int employeeId) =>
			{
				lock (_store.Lock) return Ok(Clone(PoliciesOf(employeeId).Select(p => EmployeePolicy(p, employeeId))));
			});
			app.MapGet(timeoff + "/policies/{employeeId:int}/{policyId:int}", (int employeeId, int policyId) =>
			{
				lock (_store.Lock)
				{
					var policy = PoliciesOf(employeeId).FirstOrDefault(p => Json.Int(p["TimeOffPolicyId"]) == policyId);
					return policy == null ? Results.NotFound() : Ok(EmployeePolicy(policy, employeeId));
				}
			});
			app.MapGet(timeoff + "/requests", (HttpContext ctx) =>
			{
				var q = ctx.Request.Query;
				int Q(string name, int fallback) => int.TryParse(q[name], out var v) ? v : fallback;
				var policyId = Q("PolicyId", 0);
				var type = Q("Type", -1);
				var employeeId = Q("EmployeeId", MyId(ctx));
				var page = Math.Max(Q("PageNumber", 1), 1);
				var count = Q("Count", 20);
				lock (_store.Lock)
				{
					var requests = _store.Live("TimeOffRequests").Where(r => Json.Int(r["EmployeeId"]) == employeeId
						&& (policyId == 0 || Json.Int(r["TimeOffPolicyId"]) == policyId) && (type < 0 || Json.Int(r["Status"]) == type))
						.OrderByDescending(r => Json.Date(r["Start"])).Skip((page - 1) * count).Take(count);
					return Ok(Clone(requests));
				}
			});
			app.MapGet(timeoff + "/requests/{id:int}", (int id) =>
			{
				lock (_store.Lock)
				{
					var request = _store.Find("TimeOffRequests", "TimeOffRequestId", id);
					return request == null ? Results.NotFound() : Ok(request.DeepClone());
				}
			});
			app.MapPost(timeoff + "/requests/create", async (HttpContext ctx) =>
			{
				var posted = Json.Obj(await Body(ctx));
				lock (_store.Lock)
				{
					var policy = posted == null ? null : _store.Find("TimeOffPolicies", "TimeOffPolicyId", Json.Int(posted["TimeOffPolicyId"]) ?? 0);
					if (policy == null) return Ok(new JsonObject { ["Status"] = 1, ["Payload"] = "Unknown time off policy." });
					posted.Remove("TimeOffRequestId");
					posted["EmployeeId"] = MyId(ctx);
					posted["CompanyId"] = _store.Object("Company")["CompanyId"]?.DeepClone();
					posted["Status"] = 0;
					posted["Policy"] = (policy["Policy"] ?? policy).DeepClone();
					var stored = _store.Insert("TimeOffRequests", posted, "TimeOffRequestId");
					return Ok(new JsonObject { ["Status"] = 0, ["Payload"] = Json.Str(stored["TimeOffRequestId"]) });
				}
			});
			app.MapPost(timeoff + "/requests/{id:int}/cancel", (int id, HttpContext ctx) =>
			{
				lock (_store.Lock)
				{
					var request = _store.Find("TimeOffRequests", "TimeOffRequestId", id);
					if (request == null || Json.Int(request["EmployeeId"]) != MyId(ctx)) return Ok(new JsonObject { ["Status"] = 1, ["Payload"] = "Time off request not found." });
					Store.MarkDeleted(request);
					return Ok(new JsonObject { ["Status"] = 0, ["Payload"] = id.ToString() });
				}
			});

			// App versions, feedback, device registration
			app.MapGet(Api + "/version/get", () =>
			{
				lock (_store.Lock) return Ok(_store.Object("AppVersions").DeepClone());
			});
			app.MapPost(Api + "/feedback/post", async (HttpContext ctx) => Keep(ctx, "Feedback", await Body(ctx)));
			app.MapPost(Api + "/feedback/score", async (HttpContext ctx) => Keep(ctx, "FeedbackScores", await Body(ctx)));

			var registration = Api + "/registration";
			app.MapPut(registration + "/installation", async (HttpContext ctx) =>
			{
				var posted = Json.Obj(await Body(ctx));
				if (posted == null || string.IsNullOrEmpty(Json.Str(posted["InstallationId"]))) return Results.BadRequest();
				lock (_store.Lock)
				{
					posted["EmployeeId"] = MyId(ctx);
					var stored = _store.Find("DeviceInstallations", "InstallationId", Json.Str(posted["InstallationId"]));
					_store.Upsert("DeviceInstallations", stored, posted, "InstallationId", true);
				}
				return Results.Ok();
			});
			app.MapDelete(registration + "/installation/{id}", (string id) =>
			{
				lock (_store.Lock)
				{
					var stored = _store.Find("DeviceInstallations", "InstallationId", id);
					if (stored == null) return Results.NotFound();
					Store.MarkDeleted(stored);
					return Results.Ok();
				}
			});
			app.MapGet(registration + "/devices/employee", (HttpContext ctx) =>
			{
				lock (_store.Lock) return Ok(Clone(_store.Live("DeviceInstallations").Where(d => Json.Int(d["EmployeeId"]) == MyId(ctx))));
			});
			app.MapGet(registration + "/devices/company", () =>
			{
				lock (_store.Lock) return Ok(Clone(_store.Live("DeviceInstallations")));
			});
			// Test pushes (notification, sync, clock event, ...): there is no push service here, so they are only printed.
			app.MapPost(registration + "/test/{**kind}", (string kind) =>
			{
				Console.WriteLine($"Test push {kind} not sent: no push service here");
				return Results.Ok();
			});

			// The web pages the app's configuration links to (sign-up, forgot password, GPS help, support chat) are plain notes here.
			foreach (var (page, text) in new[] { ("/account/signup", "Sign-up is done by the company administrator."), ("/account/forgotpassword", "Use \"e-mail me a link\" in the app, or ask your administrator."), ("/help/gps", "Your location is recorded when you clock in and out, and while you are clocked in if your company asks for it."), ("/support/chat", "Live help: a support agent answers here during live help hours.") })
			{
				app.MapGet(page, () => Results.Content($"<html><body><p>{text}</p></body></html>", "text/html"));
			}

			// Weather forecast, darksky-shaped: {route}{key}/{lat},{lon}?exclude=... The hours and days in the data file are
			// laid out from the current hour and today.
			foreach (var prefix in new[] { "/forecast", "/weather" })
			{
				app.MapGet(prefix + "/{key}/{position}", (string key, string position) =>
				{
					lock (_store.Lock)
					{
						var weather = _store.Object("Weather");
						var now = DateTimeOffset.UtcNow;
						var hour = new DateTimeOffset(now.Year, now.Month, now.Day, now.Hour, 0, 0, TimeSpan.Zero).ToUnixTimeSeconds();
						var day = new DateTimeOffset(now.UtcDateTime.Date, TimeSpan.Zero).ToUnixTimeSeconds();
						var parts = position.Split(',');
						JsonArray Laid(string name, long from, long step) => new JsonArray((weather[name] as JsonArray ?? new JsonArray()).OfType<JsonObject>()
							.Select((entry, i) => { var e = (JsonObject)entry.DeepClone(); e["time"] = from + i * step; return (JsonNode)e; }).ToArray());
						return Ok(new JsonObject
						{
							["latitude"] = double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat) ? lat : 0,
							["longitude"] = parts.Length > 1 && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon) ? lon : 0,
							["timezone"] = weather["timezone"]?.DeepClone() ?? "UTC",
							["offset"] = weather["offset"]?.DeepClone() ?? 0,
							["hourly"] = new JsonObject { ["data"] = Laid("hourly", hour, 3600) },
							["daily"] = new JsonObject { ["data"] = Laid("daily", day, 86400) }
						});
					}
				});
			}
		}

		private IResult Keep(HttpContext ctx, string collection, JsonNode body)
		{
			var record = body as JsonObject ?? new JsonObject { ["Value"] = body?.DeepClone() };
			record["EmployeeId"] = MyId(ctx);
			lock (_store.Lock) _store.Insert(collection, record, collection + "Id");
			Console.WriteLine($"{collection}: {record.ToJsonString()}");
			return Results.Ok();
		}
	}
}
