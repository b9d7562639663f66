// Stand-in for the VelraNia server: attachment records (api/mobile/v2/storage) and, in place of Azure Blob storage,
// a blob endpoint on this server (/blobs/<container>/<blob name>?<sas>) that answers the calls the app's
// Microsoft.WindowsAzure.Storage CloudBlockBlob makes: Put Blob, Put Block / Put Block List, Get Blob (with ranges),
// Get Blob Properties and Delete Blob. Blobs are kept in memory.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace VelraNia.Stubs.Server
{
	public partial class Server
	{
		private const string Container = "attachments";
		private sealed record Blob(byte[] Data, string ContentType, DateTimeOffset Modified, string ETag);

		private readonly ConcurrentDictionary<string, Blob> _blobs = new ConcurrentDictionary<string, Blob>();
		private readonly ConcurrentDictionary<string, byte[]> _blocks = new ConcurrentDictionary<string, byte[]>();
		private readonly string _signature = Convert.ToBase64String(RandomNumberGenerator.GetBytes(24));

		private static string BaseUrl(HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}";

		private string Sas(DateTime expires) =>
			$"?sv=2018-03-28&sr=c&sp=racwdl&se={Uri.EscapeDataString(expires.ToString("yyyy-MM-ddTHH:mm:ssZ"))}&sig={Uri.EscapeDataString(_signature)}";

		private string BlobUrl(HttpContext ctx, string blobName, DateTime expires) =>
			$"{BaseUrl(ctx)}/blobs/{Container}/{Uri.EscapeDataString(blobName)}{Sas(expires)}";

		private static string ThumbnailName(string blobName)
		{
			var dot = blobName.LastIndexOf('.');
			return "thumb_" + (dot > 0 ? blobName.Substring(0, dot) : blobName) + ".jpg";
		}

		public void MapStorage(WebApplication app)
		{
			var storage = Api + "/storage";

			// CloudStorageInfoModel: the blob endpoint, the container and a SAS token for it (valid 7 days).
			app.MapGet(storage + "/info", (HttpContext ctx) => Ok(new JsonObject
			{
				["Endpoint"] = BaseUrl(ctx) + "/blobs",
				["SASToken"] = Sas(DateTime.UtcNow.AddDays(7)),
				["ContainerName"] = Container,
				["RetrivalDate"] = Json.Now()
			}));

			// AttachmentModel for a file about to be uploaded: a new id and the blob name the app uploads to.
			app.MapPost(storage + "/attachment", async (HttpContext ctx) =>
			{
				var posted = Json.Obj(await Body(ctx)) ?? new JsonObject();
				var fileName = Json.Str(posted["FileName"]) ?? "file";
				var id = Guid.NewGuid();
				var blobName = $"{id:N}-{fileName}";
				var expires = DateTime.UtcNow.AddDays(7);
				var attachment = new JsonObject
				{
					["AttachmentId"] = id.ToString(),
					["FileName"] = fileName,
					["BlobName"] = blobName,
					["BlobUrl"] = BlobUrl(ctx, blobName, expires),
					["ThumbnailUrl"] = BlobUrl(ctx, ThumbnailName(blobName), expires),
					["SizeBytes"] = Json.Int(posted["SizeBytes"]) ?? 0,
					["EmployeeId"] = MyId(ctx)
				};
				lock (_store.Lock) _store.Insert("Attachments", attachment, "AttachmentId", true);
				return Ok(attachment.DeepClone());
			});

			// AttachmentRefreshModel list: fresh read URLs for the attachments asked for.
			app.MapPost(storage + "/refresh", async (HttpContext ctx) =>
			{
				var ids = (await Body(ctx)) as JsonArray ?? new JsonArray();
				var expires = DateTime.UtcNow.AddDays(7);
				var answers = new JsonArray();
				lock (_store.Lock)
				{
					foreach (var id in ids.Select(Json.Str))
					{
						var attachment = _store.Find("Attachments", "AttachmentId", id);
						if (attachment == null) continue;
						var blobName = Json.Str(attachment["BlobName"]);
						answers.Add(new JsonObject
						{
							["AttachmentId"] = id,
							["BlobUrl"] = BlobUrl(ctx, blobName, expires),
							["ThumbnailBlobUrl"] = BlobUrl(ctx, ThumbnailName(blobName), expires),
							["DateExpire"] = expires.ToString("o")
						});
					}
				}
				return Ok(answers);
			});

			app.MapMethods("/blobs/{**path}", new[] { "GET", "HEAD", "PUT", "DELETE" }, async (string path, HttpContext ctx) =>
			{
				var request = ctx.Request;
				var response = ctx.Response;
				if (request.Query["sig"] != _signature)
				{
					response.StatusCode = 403;
					response.Headers["x-ms-error-code"] = "AuthenticationFailed";
					return;
				}
				var key = Uri.UnescapeDataString(path);
				var comp = (string)request.Query["comp"];
				response.Headers["x-ms-version"] = "2018-03-28";
				response.Headers["x-ms-request-id"] = Guid.NewGuid().ToString();

				if (request.Method == "PUT")
				{
					using var buffer = new MemoryStream();
					await request.Body.CopyToAsync(buffer);
					var bytes = buffer.ToArray();
					if (comp == "block")
					{
						_blocks[key + "\n" + request.Query["blockid"]] = bytes;
						response.StatusCode = 201;
						return;
					}
					if (comp == "blocklist")
					{
						var ids = XDocument.Load(new MemoryStream(bytes)).Root.Elements().Select(e => e.Value).ToList();
						bytes = ids.SelectMany(id => _blocks.TryRemove(key + "\n" + id, out var block) ? block : Array.Empty<byte>()).ToArray();
					}
					else if (comp != null)
					{
						response.StatusCode = 200;
						return;
					}
					var contentType = (string)request.Headers["x-ms-blob-content-type"] ?? request.ContentType ?? "application/octet-stream";
					var blob = new Blob(bytes, contentType, DateTimeOffset.UtcNow, $"\"0x{DateTime.UtcNow.Ticks:X}\"");
					_blobs[key] = blob;
					response.StatusCode = 201;
					response.Headers.ETag = blob.ETag;
					response.Headers.LastModified = blob.Modified.ToString("R");
					response.Headers["Content-MD5"] = Convert.ToBase64String(MD5.HashData(bytes));
					response.Headers["x-ms-request-server-encrypted"] = "false";
					return;
				}

				if (!_blobs.TryGetValue(key, out var found))
				{
					response.StatusCode = 404;
					response.Headers["x-ms-error-code"] = "BlobNotFound";
					return;
				}
				if (request.Method == "DELETE")
				{
					_blobs.TryRemove(key, out _);
					response.StatusCode = 202;
					return;
				}

				var data = found.Data;
				var range = (string)request.Headers["x-ms-range"] ?? (string)request.Headers.Range;
				long from = 0, to = data.Length - 1;
				if (range != null && range.StartsWith("bytes=") && data.Length > 0)
				{
					var bounds = range.Substring(6).Split('-');
					from = long.Parse(bounds[0]);
					to = bounds.Length > 1 && bounds[1] != "" ? Math.Min(long.Parse(bounds[1]), data.Length - 1) : data.Length - 1;
					response.StatusCode = 206;
					response.Headers.ContentRange = $"bytes {from}-{to}/{data.Length}";
				}
				response.Headers.ETag = found.ETag;
				response.Headers.LastModified = found.Modified.ToString("R");
				response.Headers["x-ms-blob-type"] = "BlockBlob";
				response.Headers.AcceptRanges = "bytes";
				response.ContentType = found.ContentType;
				response.ContentLength = data.Length == 0 ? 0 : to - from + 1;
				if (request.Method == "GET" && data.Length > 0) await response.Body.WriteAsync(data.AsMemory((int)from, (int)(to - from + 1)));
			});
		}
	}
}
