// Stand-in for the VelraNia server: a small ASP.NET Core server that holds its data in memory, loaded from the JSON
// data file named on the command line, and answers the routes the app's Web API clients call.
//   dotnet run --project stubs/Server -- --data stubs/Server/sample-data.json --urls http://127.0.0.1:5080
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using VelraNia.Stubs.Server;

var builder = WebApplication.CreateBuilder(args);
var dataPath = builder.Configuration["data"] ?? throw new ArgumentException("Give the data file: --data <file.json>");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Logging.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);

var server = new Server(new Store(dataPath));
var app = builder.Build();

// Every route under api/ needs the "Email" and "Token" headers of a logged-in employee, except the login routes.
app.Use(async (ctx, next) =>
{
	var path = ctx.Request.Path.Value ?? "";
	Console.WriteLine($"{ctx.Request.Method} {path}{ctx.Request.QueryString}");
	if (path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase) && !Server.Anonymous.Contains(path.TrimEnd('/').ToLowerInvariant()))
	{
		var employee = server.Authenticate(ctx.Request.Headers["Email"], ctx.Request.Headers["Token"]);
		if (employee == null)
		{
			ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
			await ctx.Response.WriteAsJsonAsync(new JsonObject { ["Message"] = "Authorization has been denied for this request." });
			return;
		}
		ctx.Items["employee"] = employee;
	}
	await next();
});

server.MapAuth(app);
server.MapClockEvents(app);
server.MapEntities(app);
server.MapOther(app);
server.MapStorage(app);

app.Run();

namespace VelraNia.Stubs.Server
{
	public partial class Server
	{
		public const string Api = "/api/mobile/v2";
		public static readonly HashSet<string> Anonymous = new HashSet<string>
		{
			Api + "/auth/login", Api + "/auth/link", Api + "/auth/login/link", Api + "/auth/password/link"
		};

		private readonly Store _store;
		private readonly ConcurrentDictionary<string, int> _tokens = new ConcurrentDictionary<string, int>();

		public Server(Store store)
		{
			_store = store;
		}

		public JsonObject Authenticate(string email, string token)
		{
			if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(token) || !_tokens.TryGetValue(token, out var employeeId)) return null;
			lock (_store.Lock)
			{
				var employee = _store.Find("Employees", "EmployeeId", employeeId);
				return employee != null && string.Equals(Json.Str(employee["Email"]), email, StringComparison.OrdinalIgnoreCase)
					&& Json.Date(employee["DateDeleted"]) == null && LoginRefusal(employee) == null ? employee : null;
			}
		}

		private static JsonObject Me(HttpContext ctx) => (JsonObject)ctx.Items["employee"];

		private static int MyId(HttpContext ctx) => Json.Int(Me(ctx)["EmployeeId"]) ?? 0;

		private static async Task<JsonNode> Body(HttpContext ctx)
		{
			using var reader = new StreamReader(ctx.Request.Body);
			var text = await reader.ReadToEndAsync();
			return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
		}

		private static async Task<List<JsonObject>> BodyList(HttpContext ctx) =>
			(await Body(ctx)) switch
			{
				JsonArray a => a.OfType<JsonObject>().Select(o => (JsonObject)o.DeepClone()).ToList(),
				JsonObject o => new List<JsonObject> { (JsonObject)o.DeepClone() },
				_ => new List<JsonObject>()
			};

		private static DateTime Since(HttpContext ctx, string name) =>
			Json.Parse(ctx.Request.Query[name]) ?? DateTime.MinValue;

		private static readonly JsonSerializerOptions Output = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		private static IResult Ok(JsonNode node) => Results.Text(node?.ToJsonString(Output) ?? "null", "application/json");

		// An error the app shows: the message goes in the "Notification" header (raised by the app's web API as a
		// notification) and in the body.
		private static IResult Error(int status, string message) => new NotificationResult(status, message);

		private sealed class NotificationResult : IResult
		{
			private readonly int _status;
			private readonly string _message;

			public NotificationResult(int status, string message)
			{
				_status = status;
				_message = message;
			}

			public Task ExecuteAsync(HttpContext ctx)
			{
				ctx.Response.StatusCode = _status;
				ctx.Response.Headers["Notification"] = _message;
				return ctx.Response.WriteAsJsonAsync(new JsonObject { ["Message"] = _message });
			}
		}

		private static JsonArray Clone(IEnumerable<JsonObject> records, Func<JsonObject, JsonObject> view = null) =>
			new JsonArray(records.Select(r => (view ?? (x => x))(r).DeepClone()).ToArray());
	}
}
