// Stand-in for the VelraNia server: employees, groups, jobs, tasks, customers and contacts, comments, quotes and
// invoices (api/mobile/v2/...). Reads come from the store, sync packages give what changed since LastSync, posted
// records get server ids (answered as AddedInt(Guid)ResponseModel lists where the app expects them).
using System.Text.Json.Nodes;

namespace VelraNia.Stubs.Server
{
	public partial class Server
	{
		private sealed record Level(string Path, string IdField, int RecordLevel, bool Guid = false);

		private static readonly Level[] CustomerLevels = { new Level("", "CustomerId", 0), new Level("Contacts", "ContactId", 1) };
		private static readonly Level[] QuoteLevels =
		{
			new Level("", "QuoteId", 0, true), new Level("SectionList", "SectionId", 1), new Level("SectionList.LineItemList", "LineItemId", 2),
			new Level("RequestedChangeList", "QuoteRequestedChangeId", 3), new Level("AttachmentList", "Attachment.AttachmentId", 4, true),
			new Level("EmailList", "QuoteEmailId", 5)
		};
		private static readonly Level[] InvoiceLevels =
		{
			new Level("", "InvoiceId", 0, true), new Level("SectionList", "SectionId", 1), new Level("SectionList.LineItemList", "LineItemId", 2),
			new Level("AttachmentList", "Attachment.AttachmentId", 3, true), new Level("EmailList", "InvoiceEmailId", 4)
		};

		private static IEnumerable<JsonObject> At(JsonObject root, string path)
		{
			IEnumerable<JsonObject> current = new[] { root };
			if (path == "") return current;
			foreach (var segment in path.Split('.'))
			{
				current = current.SelectMany(o => (o[segment] as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>()).ToList();
			}
			return current;
		}

		// Gives server ids to the posted records of each level that have none, sets the root's id on the children that
		// carry that field, and answers one {RemoteId, ServerId|ServerGuid, RecordLevel} per record.
		private JsonArray AssignIds(string collection, JsonObject root, Level[] levels)
		{
			var answers = new JsonArray();
			foreach (var level in levels)
			{
				foreach (var item in At(root, level.Path))
				{
					var parts = level.IdField.Split('.');
					var owner = parts.Length == 2 ? item[parts[0]] as JsonObject : item;
					var field = parts.Last();
					if (owner == null) continue;
					if (!Store.HasId(owner, field)) owner[field] = level.Guid ? Guid.NewGuid().ToString() : _store.NextId(collection, field);
					if (level.RecordLevel > 0 && item.ContainsKey(levels[0].IdField)) item[levels[0].IdField] = root[levels[0].IdField]?.DeepClone();
					var answer = new JsonObject { ["RemoteId"] = Json.Int(item["RemoteId"]) ?? 0, ["RecordLevel"] = level.RecordLevel };
					answer[level.Guid ? "ServerGuid" : "ServerId"] = owner[field]?.DeepClone();
					answers.Add(answer);
				}
			}
			return answers;
		}

		private static bool Permitted(HttpContext ctx, params string[] permissions) =>
			Me(ctx)["Permissions"] is JsonObject p && permissions.Any(name => Json.Bool(p[name]));

		private void MapSync(WebApplication app, string route, string collection, Func<JsonObject, JsonObject> view = null, Func<HttpContext, JsonObject, bool> filter = null)
		{
			app.MapGet(route, (HttpContext ctx) =>
			{
				lock (_store.Lock)
				{
					return Ok(Store.SyncPackage(_store.Records(collection).Where(r => filter == null || filter(ctx, r)), Since(ctx, "LastSync"), view));
				}
			});
		}

		private void MapActive(WebApplication app, string route, string collection, Func<JsonObject, JsonObject> view = null)
		{
			app.MapGet(route + "/active", (HttpContext ctx) =>
			{
				var since = Since(ctx, "Since");
				lock (_store.Lock)
				{
					return Ok(Clone(_store.Live(collection).Where(r => !(r["IsActive"] is JsonValue a && !Json.Bool(a)))
						.Where(r => (Json.Date(r["DateUpdated"]) ?? DateTime.MaxValue) > since), view));
				}
			});
		}

		private void MapGetById(WebApplication app, string route, string collection, string idField, Func<JsonObject, JsonObject> view = null)
		{
			app.MapGet(route + "/get/{id:int}", (int id) =>
			{
				lock (_store.Lock)
				{
					var record = _store.Find(collection, idField, id);
					return record == null ? Results.NotFound() : Ok((view ?? (r => r))(record).DeepClone());
				}
			});
		}

		private void MapCheckForChanges(WebApplication app, string route, string collection)
		{
			app.MapGet(route + "/checkforchanges", (HttpContext ctx) =>
			{
				var since = Since(ctx, "LastSync");
				lock (_store.Lock) return Ok(JsonValue.Create(_store.Records(collection).Any(r => (Json.Date(r["DateUpdated"]) ?? DateTime.MaxValue) > since)));
			});
		}

		private static int AssociationType(string value) =>
			int.TryParse(value, out var n) ? n : (value ?? "").ToUpperInvariant() switch { "JOB" => 1, "CUSTOMER" => 2, "QUOTE" => 3, "INVOICE" => 4, "EQUIPMENT" => 5, "NOTE" => 6, _ => 0 };

		private JsonObject FindContact(int contactId, out JsonObject customer)
		{
			foreach (var c in _store.Records("Customers"))
			{
				var contact = (c["Contacts"] as JsonArray)?.OfType<JsonObject>().FirstOrDefault(x => Json.Int(x["ContactId"]) == contactId);
				if (contact != null) { customer = c; return contact; }
			}
			customer = null;
			return null;
		}

		private JsonObject CommentAttachment(string attachmentId) =>
			_store.Records("CommentAttachments").FirstOrDefault(a => Json.Same(a["Attachment"]?["AttachmentId"], attachmentId));

		public void MapEntities(WebApplication app)
		{
			// Employees
			var employee = Api + "/employee";
			// Other employees are sent without password or token.
			MapActive(app, employee, "Employees", e => EmployeeView(e));
			MapSync(app, employee + "/syncpackage", "Employees", e => EmployeeView(e));
			MapGetById(app, employee, "Employees", "EmployeeId", e => EmployeeView(e));
			app.MapPost(employee + "/notificationsettings", async (HttpContext ctx) =>
			{
				var posted = Json.Obj(await Body(ctx)) ?? new JsonObject();
				lock (_store.Lock)
				{
					var me = Me(ctx);
					foreach (var field in new[] { "TaggedOption", "FollowedOption" }) if (posted[field] != null) me[field] = posted[field].DeepClone();
					Store.Touch(me);
					return Ok(EmployeeView(me, (string)ctx.Request.Headers["Token"]));
				}
			});

			// Groups
			MapSync(app, Api + "/group/syncpackage", "Groups");

			// Jobs
			var job = Api + "/job";
			MapActive(app, job, "Jobs");
			MapSync(app, job + "/syncpackage", "Jobs");
			MapCheckForChanges(app, job, "Jobs");
			MapGetById(app, job, "Jobs", "JobId");
			app.MapPost(job + "/create", async (HttpContext ctx) =>
			{
				if (!Permitted(ctx, "MobileJobAdd", "EditJobs")) return Error(400, "You are not authorized to modify job data.");
				var posted = Json.Obj(await Body(ctx));
				if (posted == null || string.IsNullOrWhiteSpace(Json.Str(posted["Name"]))) return Error(400, "Unable to create job.");
				lock (_store.Lock)
				{
					posted.Remove("JobId");
					posted["IsActive"] = true;
					var stored = _store.Insert("Jobs", posted, "JobId");
					if (stored["JobAddress"] is JsonObject address)
					{
						address["JobId"] = stored["JobId"]?.DeepClone();
						if (!Store.HasId(address, "JobAddressId")) address["JobAddressId"] = _store.NextId("Jobs", "JobAddressId");
					}
					return Ok(stored.DeepClone());
				}
			});
			foreach (var path in new[] { "/update", "/update/stage" })
			{
				var stageOnly = path.EndsWith("stage");
				app.MapPost(job + path, async (HttpContext ctx) =>
				{
					if (!stageOnly && !Permitted(ctx, "MobileJobAdd", "EditJobs")) return Error(400, "You are not authorized to modify job data.");
					var posted = Json.Obj(await Body(ctx));
					lock (_store.Lock)
					{
						var stored = posted == null ? null : _store.Find("Jobs", "JobId", Json.Int(posted["JobId"]) ?? 0);
						if (stored == null) return Error(400, "Unable to update job");
						if (stageOnly)
						{
							stored["JobStage"] = posted["JobStage"]?.DeepClone();
							Store.Touch(stored);
						}
						else
						{
							// The app's job editor posts a new JobModel: only what it edits is taken, the rest is kept.
							var addressId = stored["JobAddress"]?["JobAddressId"]?.DeepClone();
							foreach (var field in new[] { "Name", "JobNumber", "JobAddress", "CustomerId", "Description", "JobColor" }) stored[field] = posted[field]?.DeepClone();
							if (stored["JobAddress"] is JsonObject address)
							{
								address["JobId"] = stored["JobId"]?.DeepClone();
								address["JobAddressId"] = addressId ?? _store.NextId("Jobs", "JobAddressId");
							}
							Store.Touch(stored);
						}
						return Ok(stored.DeepClone());
					}
				});
			}

			// Tasks
			var task = Api + "/task";
			MapActive(app, task, "Tasks");
			MapSync(app, task + "/syncpackage", "Tasks");
			MapCheckForChanges(app, task, "Tasks");
			MapGetById(app, task, "Tasks", "TaskId");
			app.MapPost(task + "/create", async (HttpContext ctx) =>
			{
				if (!Permitted(ctx, "MobileTaskAdd")) return Error(400, "You are not authorized to modify task data.");
				var posted = Json.Obj(await Body(ctx));
				if (posted == null || string.IsNullOrWhiteSpace(Json.Str(posted["Name"]))) return Error(400, "Unable to create task.");
				lock (_store.Lock)
				{
					posted.Remove("TaskId");
					posted["IsActive"] = true;
					return Ok(_store.Insert("Tasks", posted, "TaskId").DeepClone());
				}
			});

			// Customers and contacts
			var customer = Api + "/customer";
			MapSync(app, customer + "/syncpackage", "Customers");
			MapGetById(app, customer, "Customers", "CustomerId");
			app.MapPost(customer + "/createList", async (HttpContext ctx) =>
			{
				var posted = await BodyList(ctx);
				var answers = new JsonArray();
				lock (_store.Lock)
				{
					foreach (var c in posted)
					{
						c.Remove("CustomerId");
						foreach (var contact in At(c, "Contacts")) contact.Remove("ContactId");
						var ids = AssignIds("Customers", c, CustomerLevels);
						foreach (var phone in At(c, "Contacts.Phones").Where(p => !Store.HasId(p, "ContactPhoneId"))) phone["ContactPhoneId"] = _store.NextId("Customers", "ContactPhoneId");
						var individual = At(c, "Contacts").FirstOrDefault(x => Json.Int(x["RemoteId"]) is int r && r == Json.Int(c["RemoteIndividualContactId"]));
						if (individual != null) c["IndividualContactId"] = individual["ContactId"]?.DeepClone();
						c.Remove("RemoteIndividualContactId");
						_store.Insert("Customers", c, "CustomerId");
						foreach (var answer in ids) answers.Add(answer.DeepClone());
					}
				}
				return Ok(answers);
			});
			app.MapPost(customer + "/updateList", async (HttpContext ctx) =>
			{
				var posted = await BodyList(ctx);
				var ids = new JsonArray();
				lock (_store.Lock)
				{
					foreach (var c in posted)
					{
						var stored = _store.Find("Customers", "CustomerId", Json.Int(c["CustomerId"]) ?? 0);
						if (stored == null) continue;
						var contacts = c["Contacts"] as JsonArray;
						c.Remove("Contacts");
						c.Remove("RemoteIndividualContactId");
						_store.Update(stored, c, "CustomerId");
						if (contacts != null) MergeContacts(stored, contacts.OfType<JsonObject>());
						ids.Add(stored["CustomerId"]?.DeepClone());
					}
				}
				return Ok(ids);
			});
			app.MapPost(customer + "/contact/createList", async (HttpContext ctx) =>
			{
				var posted = await BodyList(ctx);
				var answers = new JsonArray();
				lock (_store.Lock)
				{
					foreach (var contact in posted)
					{
						var stored = _store.Find("Customers", "CustomerId", Json.Int(contact["CustomerId"]) ?? 0);
						if (stored == null) continue;
						contact.Remove("ContactId");
						MergeContacts(stored, new[] { contact });
						answers.Add(new JsonObject { ["RemoteId"] = Json.Int(contact["RemoteId"]) ?? 0, ["ServerId"] = contact["ContactId"]?.DeepClone(), ["RecordLevel"] = 1 });
					}
				}
				return Ok(answers);
			});
			app.MapPost(customer + "/contact/updateList", async (HttpContext ctx) =>
			{
				var posted = await BodyList(ctx);
				var ids = new JsonArray();
				lock (_store.Lock)
				{
					foreach (var contact in posted)
					{
						if (FindContact(Json.Int(contact["ContactId"]) ?? 0, out var owner) == null) continue;
						MergeContacts(owner, new[] { contact });
						ids.Add(contact["ContactId"]?.DeepClone());
					}
				}
				return Ok(ids);
			});
			app.MapPost(customer + "/jobContact/updateList", async (HttpContext ctx) =>
			{
				var posted = await BodyList(ctx);
				var done = new JsonArray();
				lock (_store.Lock)
				{
					foreach (var link in posted)
					{
						var contact = FindContact(Json.Int(link["ContactId"]) ?? 0, out var owner);
						var jobId = Json.Int(link["JobId"]) ?? 0;
						if (contact == null) continue;
						var jobIds = (contact["JobIds"] as JsonArray)?.Select(Json.Int).Where(i => i != null && i != jobId).Select(i => i.Value).ToList() ?? new List<int>();
						if (Json.Bool(link["IsLinked"])) jobIds.Add(jobId);
						contact["JobIds"] = new JsonArray(jobIds.Select(i => (JsonNode)i).ToArray());
						contact["DateUpdated"] = Json.Now();
						Store.Touch(owner);
						done.Add(link.DeepClone());
					}
				}
				return Ok(done);
			});

			// Comments, comment attachments, following
			var comment = Api + "/comment";
			app.MapGet(comment, (HttpContext ctx) =>
			{
				lock (_store.Lock) return Ok(Store.SyncPackage(_store.Records("Comments"), Since(ctx, "StartDateTime")));
			});
			app.MapGet(comment + "/SubSet", (HttpContext ctx) =>
			{
				var q = ctx.Request.Query;
				var type = AssociationType(q["AssociationType"]);
				var id = Json.Int(JsonValue.Create((string)q["AssociationId"]));
				var start = Json.Parse(q["StartDateTime"]) ?? DateTime.MinValue;
				var end = Json.Parse(q["EndDateTime"]) ?? DateTime.MaxValue;
				lock (_store.Lock)
				{
					return Ok(Clone(_store.Live("Comments").Where(c => Json.Int(c["AssociationType"]) == type && (id == null || Json.Int(c["AssociationId"]) == id)
						&& Json.Date(c["DateCreated"]) is DateTime d && d >= start && d <= end)));
				}
			});
			app.MapPost(comment + "/createList", async (HttpContext ctx) =>
			{
				var posted = await BodyList(ctx);
				var answers = new JsonArray();
				lock (_store.Lock)
				{
					foreach (var c in posted)
					{
						var remoteId = Json.Int(c["CommentId"]) ?? 0;
						c["CommentId"] = _store.NextId("Comments", "CommentId");
						c["EmployeeId"] ??= MyId(ctx);
						foreach (var attachment in At(c, "Attachments"))
						{
							attachment["CommentId"] = c["CommentId"]?.DeepClone();
							if (attachment["Attachment"] is JsonObject a && CommentAttachment(Json.Str(a["AttachmentId"])) == null)
							{
								_store.Insert("CommentAttachments", (JsonObject)attachment.DeepClone(), "CommentId");
							}
						}
						_store.Insert("Comments", c, "CommentId");
						answers.Add(new JsonObject { ["RemoteId"] = remoteId, ["ServerId"] = c["CommentId"]?.DeepClone(), ["RecordLevel"] = 0 });
					}
				}
				return Ok(answers);
			});
			app.MapPost(comment + "/updateList", async (HttpContext ctx) =>
			{
				var posted = await BodyList(ctx);
				var ids = new JsonArray();
				lock (_store.Lock)
				{
					foreach (var c in posted)
					{
						var stored = _store.Find("Comments", "CommentId", Json.Int(c["CommentId"]) ?? 0);
						if (stored == null) continue;
						_store.Update(stored, c, "CommentId", "EmployeeId");
						ids.Add(stored["CommentId"]?.DeepClone());
					}
				}
				return Ok(ids);
			});
			app.MapPost(comment + "/deleteList", async (HttpContext ctx) =>
			{
				var posted = await BodyList(ctx);
				var ids = new JsonArray();
				lock (_store.Lock)
				{
					foreach (var request in posted)
					{
						var stored = _store.Find("Comments", "CommentId", Json.Int(request["CommentId"]) ?? 0);
						if (stored == null) continue;
						Store.MarkDeleted(stored);
						ids.Add(stored["CommentId"]?.DeepClone());
					}
				}
				return Ok(ids);
			});
			app.MapGet(comment + "/attachment", (HttpContext ctx) =>
			{
				lock (_store.Lock) return Ok(Store.SyncPackage(_store.Records("CommentAttachments"), Since(ctx, "StartDateTime")));
			});
			app.MapPost(comment + "/attachment/createList", async (HttpContext ctx) =>
			{
				var posted = await BodyList(ctx);
				var ids = new JsonArray();
				lock (_store.Lock)
				{
					foreach (var attachment in posted)
					{
						if (attachment["Attachment"] is not JsonObject a) continue;
						var id = Json.Str(a["AttachmentId"]);
						var known = _store.Find("Attachments", "AttachmentId", id);
						if (known != null) foreach (var (key, value) in known) if (key != "DateCreated" && key != "DateUpdated") a[key] ??= value?.DeepClone();
						attachment["EmployeeId"] ??= MyId(ctx);
						var stored = CommentAttachment(id);
						if (stored != null) _store.Upsert("CommentAttachments", stored, attachment, "CommentId");
						else _store.Insert("CommentAttachments", attachment, "CommentId");
						ids.Add(id);
					}
				}
				return Ok(ids);
			});
			app.MapPost(comment + "/attachment/deleteList", async (HttpContext ctx) =>
			{
				var posted = await BodyList(ctx);
				var ids = new JsonArray();
				lock (_store.Lock)
				{
					foreach (var attachment in posted)
					{
						var id = Json.Str(attachment["Attachment"]?["AttachmentId"] ?? attachment["AttachmentId"]);
						var stored = CommentAttachment(id);
						if (stored == null) continue;
						Store.MarkDeleted(stored);
						ids.Add(id);
					}
				}
				return Ok(ids);
			});
			app.MapGet(comment + "/follow", (HttpContext ctx) =>
			{
				lock (_store.Lock) return Ok(Store.SyncPackage(_store.Records("CommentFollowers").Where(f => Json.Int(f["EmployeeId"]) == MyId(ctx)), DateTime.MinValue));
			});
			app.MapGet(comment + "/followEntity", (HttpContext ctx) =>
			{
				var q = ctx.Request.Query;
				var type = AssociationType(q["AssociationType"]);
				var id = Json.Int(JsonValue.Create((string)q["AssociationId"])) ?? 0;
				var follow = q["Follow"] == "1";
				lock (_store.Lock)
				{
					var existing = _store.Records("CommentFollowers").FirstOrDefault(f => Json.Int(f["EmployeeId"]) == MyId(ctx)
						&& Json.Int(f["AssociationType"]) == type && Json.Int(f["AssociationId"]) == id);
					if (follow && (existing == null || Json.Date(existing["DateDeleted"]) != null))
					{
						if (existing != null) _store.Collection("CommentFollowers").Remove(existing);
						_store.Insert("CommentFollowers", new JsonObject { ["EmployeeId"] = MyId(ctx), ["AssociationType"] = type, ["AssociationId"] = id }, "CommentFollowerId");
					}
					else if (!follow && existing != null && Json.Date(existing["DateDeleted"]) == null) Store.MarkDeleted(existing);
				}
				return Ok(JsonValue.Create(true));
			});
			app.MapGet(comment + "/NewNotification", (HttpContext ctx) =>
			{
				var since = Since(ctx, "LastDateTime");
				lock (_store.Lock)
				{
					var me = MyId(ctx);
					var followed = _store.Live("CommentFollowers").Where(f => Json.Int(f["EmployeeId"]) == me)
						.Select(f => (Json.Int(f["AssociationType"]), Json.Int(f["AssociationId"]))).ToHashSet();
					var any = _store.Live("Comments").Any(c => Json.Int(c["EmployeeId"]) != me && (Json.Date(c["DateCreated"]) ?? DateTime.MinValue) > since
						&& (followed.Contains((Json.Int(c["AssociationType"]), Json.Int(c["AssociationId"])))
							|| (c["RecipientEmployeeIds"] as JsonArray)?.Any(r => Json.Int(r) == me) == true));
					return Ok(JsonValue.Create(any));
				}
			});

			// Quotes
			var quote = Api + "/quote";
			app.MapGet(quote + "/{quoteId:guid}", (Guid quoteId) =>
			{
				lock (_store.Lock)
				{
					var stored = _store.Find("Quotes", "QuoteId", quoteId.ToString());
					return stored == null ? Results.NotFound() : Ok(stored.DeepClone());
				}
			});
			MapSync(app, quote + "/syncpackage", "Quotes");
			app.MapPost(quote + "/createList", async (HttpContext ctx) =>
			{
				var posted = await BodyList(ctx);
				var answers = new JsonArray();
				lock (_store.Lock)
				{
					foreach (var q in posted)
					{
						var stored = Store.HasId(q, "QuoteId") ? _store.Find("Quotes", "QuoteId", Json.Str(q["QuoteId"])) : null;
						if (stored == null) q["QuoteDisplayId"] ??= NextDisplayId("QuoteDisplayIdAuto");
						foreach (var answer in AssignIds("Quotes", q, QuoteLevels)) answers.Add(answer.DeepClone());
						_store.Upsert("Quotes", stored, q, "QuoteId", true);
					}
				}
				return Ok(answers);
			});
			app.MapPost(quote + "/requestedChangeList", async (HttpContext ctx) =>
			{
				var posted = await BodyList(ctx);
				var answers = new JsonArray();
				lock (_store.Lock)
				{
					foreach (var change in posted)
					{
						var stored = _store.Find("Quotes", "QuoteId", Json.Str(change["QuoteId"]));
						if (stored == null) continue;
						change["QuoteRequestedChangeId"] = _store.NextId("Quotes", "QuoteRequestedChangeId");
						change["EmployeeId"] ??= MyId(ctx);
						var list = stored["RequestedChangeList"] as JsonArray ?? (JsonArray)(stored["RequestedChangeList"] = new JsonArray());
						list.Add(change);
						Store.Touch(stored);
						answers.Add(new JsonObject { ["RemoteId"] = Json.Int(change["RemoteId"]) ?? 0, ["ServerId"] = change["QuoteRequestedChangeId"]?.DeepClone(), ["RecordLevel"] = 0 });
					}
				}
				return Ok(answers);
			});
			app.MapPost(quote + "/statusHistory/createList", async (HttpContext ctx) =>
			{
				var posted = await BodyList(ctx);
				var ids = new JsonArray();
				lock (_store.Lock)
				{
					foreach (var history in posted)
					{
						_store.Insert("QuoteStatusHistory", history, "QuoteStatusHistoryId");
						var q = _store.Find("Quotes", "QuoteId", Json.Str(history["QuoteId"]));
						if (q != null && history["Status"] != null)
						{
							q["Status"] = history["Status"].DeepClone();
							q["StatusChangeDate"] = Json.Now();
							Store.Touch(q);
						}
						ids.Add(history["RemoteId"]?.DeepClone());
					}
				}
				return Ok(ids);
			});
			app.MapPost(quote + "/sendQuote", async (HttpContext ctx) =>
			{
				var posted = await BodyList(ctx);
				var ids = new JsonArray();
				lock (_store.Lock)
				{
					foreach (var send in posted)
					{
						var stored = _store.Insert("SentEmails", send, "SentEmailId");
						Console.WriteLine($"Quote {Json.Str(send["QuoteId"])} sent to {send["Recipients"]?.ToJsonString()} (not mailed)");
						ids.Add(Json.Int(send["RemoteId"]) ?? stored["SentEmailId"]?.DeepClone());
					}
				}
				return Ok(ids);
			});
			app.MapGet(quote + "/QuoteSettings", () =>
			{
				lock (_store.Lock) return Ok(_store.Object("QuoteSettings").DeepClone());
			});

			// Invoices
			var invoice = Api + "/invoice";
			MapSync(app, invoice + "/syncpackage", "Invoices");
			app.MapGet(invoice + "/{invoiceId:guid}", (Guid invoiceId) =>
			{
				lock (_store.Lock)
				{
					var stored = _store.Find("Invoices", "InvoiceId", invoiceId.ToString());
					return stored == null ? Results.NotFound() : Ok(stored.DeepClone());
				}
			});
			app.MapPost(invoice + "/createList", async (HttpContext ctx) =>
			{
				if (!Permitted(ctx, "EditInvoices")) return Error(400, "You do not have write access to invoices.");
				var posted = await BodyList(ctx);
				var answers = new JsonArray();
				lock (_store.Lock)
				{
					foreach (var i in posted)
					{
						var stored = Store.HasId(i, "InvoiceId") ? _store.Find("Invoices", "InvoiceId", Json.Str(i["InvoiceId"])) : null;
						if (stored == null) i["InvoiceDisplayId"] ??= NextDisplayId("InvoiceDisplayIdAuto");
						foreach (var answer in AssignIds("Invoices", i, InvoiceLevels)) answers.Add(answer.DeepClone());
						_store.Upsert("Invoices", stored, i, "InvoiceId", true);
					}
				}
				return Ok(answers);
			});
			app.MapPost(invoice + "/sendInvoice", async (HttpContext ctx) =>
			{
				var posted = await BodyList(ctx);
				var sent = new JsonArray();
				lock (_store.Lock)
				{
					foreach (var send in posted)
					{
						_store.Insert("SentEmails", send, "SentEmailId");
						Console.WriteLine($"Invoice {Json.Str(send["InvoiceId"])} sent to {send["Recipients"]?.ToJsonString()} (not mailed)");
						var stored = _store.Find("Invoices", "InvoiceId", Json.Str(send["InvoiceId"]));
						if (stored != null) sent.Add(stored.DeepClone());
					}
				}
				return Ok(sent);
			});
			app.MapPost(invoice + "/transaction/createList", async (HttpContext ctx) =>
			{
				var posted = await BodyList(ctx);
				var answers = new JsonArray();
				lock (_store.Lock)
				{
					foreach (var transaction in posted)
					{
						var stored = _store.Find("Invoices", "InvoiceId", Json.Str(transaction["InvoiceId"]));
						if (stored == null) continue;
						if (!Store.HasId(transaction, "InvoiceTransactionId")) transaction["InvoiceTransactionId"] = _store.NextId("Invoices", "InvoiceTransactionId");
						transaction["DateCreated"] ??= Json.Now();
						var list = stored["TransactionList"] as JsonArray ?? (JsonArray)(stored["TransactionList"] = new JsonArray());
						list.Add(transaction);
						Store.Touch(stored);
						answers.Add(new JsonObject { ["RemoteId"] = Json.Int(transaction["RemoteId"]) ?? 0, ["ServerId"] = transaction["InvoiceTransactionId"]?.DeepClone(), ["RecordLevel"] = 0 });
					}
				}
				return Ok(answers);
			});
		}

		private void MergeContacts(JsonObject customer, IEnumerable<JsonObject> contacts)
		{
			var list = customer["Contacts"] as JsonArray ?? (JsonArray)(customer["Contacts"] = new JsonArray());
			foreach (var posted in contacts)
			{
				var contact = (JsonObject)posted.DeepClone();
				var existing = Store.HasId(contact, "ContactId") ? list.OfType<JsonObject>().FirstOrDefault(c => Json.Same(c["ContactId"], Json.Int(contact["ContactId"]))) : null;
				if (existing == null) contact["ContactId"] = _store.NextId("Customers", "ContactId");
				contact["CustomerId"] = customer["CustomerId"]?.DeepClone();
				foreach (var phone in At(contact, "Phones").Where(p => !Store.HasId(p, "ContactPhoneId"))) phone["ContactPhoneId"] = _store.NextId("Customers", "ContactPhoneId");
				contact["DateCreated"] = existing?["DateCreated"]?.DeepClone() ?? Json.Now();
				contact["DateUpdated"] = Json.Now();
				if (existing != null) list[list.IndexOf(existing)] = contact;
				else list.Add(contact);
				posted["ContactId"] = contact["ContactId"]?.DeepClone();
			}
			Store.Touch(customer);
		}

		private string NextDisplayId(string counter)
		{
			var settings = _store.Object("QuoteSettings");
			var next = Json.Int(settings[counter]) ?? 1;
			settings[counter] = next + 1;
			return next.ToString();
		}
	}
}
