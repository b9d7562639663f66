// Stand-in for the VelraNia server: sign-in routes (api/mobile/v2/auth). A login checks the e-mail and password held
// for the employee and returns the employee with a new token in EmployeeModel.Password; later calls send it back in
// the "Token" header with the "Email" header. E-mailed links are not mailed: they are printed here, the sign-in link as
// an address under the app's site (this server's own address, the appSiteUrl of the app's local configuration) ending in
// the link's token, "/signin/{token}", which the app takes; the password change link as its token.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace VelraNia.Stubs.Server
{
	public partial class Server
	{
		public const string BadLogin = "The email or password provided is incorrect. Please try again.";
		public const string Deactivated = "Sorry, your account has been deactivated. Please contact your administrator if you've received this message in error.";
		public const string CompanyInactive = "Sorry, your company account is not active. Please contact your account administrator for details.";
		public const string LinkLoginFailed = "Unable to login. Please try again.";

		private readonly ConcurrentDictionary<string, (int EmployeeId, DateTime Expires)> _linkTokens = new ConcurrentDictionary<string, (int, DateTime)>();

		private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

		private JsonObject EmployeeByEmail(string email) =>
			_store.Live("Employees").FirstOrDefault(e => string.Equals(Json.Str(e["Email"]), email?.Trim(), StringComparison.OrdinalIgnoreCase));

		// The e-mailed links (sign-in, password change): a one-hour token for the employee, printed since no mail is sent.
		private async Task<IResult> SendLinkToken(HttpContext ctx, string what, string sitePath = null)
		{
			var body = Json.Obj(await Body(ctx)) ?? new JsonObject();
			lock (_store.Lock)
			{
				var employee = EmployeeByEmail(Json.Str(body["Email"]));
				if (employee != null)
				{
					var token = NewToken();
					_linkTokens[token] = (Json.Int(employee["EmployeeId"]) ?? 0, DateTime.UtcNow.AddHours(1));
					Console.WriteLine($"{what} for {Json.Str(employee["Email"])}: "
						+ (sitePath == null ? $"token {token}" : $"{ctx.Request.Scheme}://{ctx.Request.Host}{sitePath}{token}"));
				}
			}
			return Results.Ok();
		}

		// The employee as the app receives it: password replaced by the token (or removed), company name and ids filled in.
		private JsonObject EmployeeView(JsonObject employee, string token = null)
		{
			var view = (JsonObject)employee.DeepClone();
			var company = _store.Object("Company");
			view["Password"] = token;
			view["CompanyId"] ??= company["CompanyId"]?.DeepClone();
			view["CompanyName"] ??= company["Name"]?.DeepClone();
			if (view["Permissions"] is JsonObject permissions) permissions["EmployeeId"] = view["EmployeeId"]?.DeepClone();
			return view;
		}

		private string LoginRefusal(JsonObject employee)
		{
			if (employee["IsActive"] is JsonValue active && !Json.Bool(active)) return Deactivated;
			var company = _store.Object("Company");
			if (company["IsActive"] is JsonValue companyActive && !Json.Bool(companyActive)) return CompanyInactive;
			return null;
		}

		private string IssueToken(JsonObject employee)
		{
			var token = NewToken();
			_tokens[token] = Json.Int(employee["EmployeeId"]) ?? 0;
			return token;
		}

		public void MapAuth(WebApplication app)
		{
			var auth = Api + "/auth";

			app.MapPost(auth + "/login", async (HttpContext ctx) =>
			{
				var body = Json.Obj(await Body(ctx)) ?? new JsonObject();
				lock (_store.Lock)
				{
					var employee = EmployeeByEmail(Json.Str(body["Email"]));
					if (employee == null || Json.Str(employee["Password"]) != Json.Str(body["Password"])) return Error(400, BadLogin);
					var refusal = LoginRefusal(employee);
					if (refusal != null) return Error(400, refusal);
					return Ok(EmployeeView(employee, IssueToken(employee)));
				}
			});

			app.MapPost(auth + "/link", (HttpContext ctx) => SendLinkToken(ctx, "Login link", "/signin/"));

			app.MapPost(auth + "/login/link", async (HttpContext ctx) =>
			{
				var body = Json.Obj(await Body(ctx)) ?? new JsonObject();
				var linkToken = Json.Str(body["Password"]) ?? "";
				lock (_store.Lock)
				{
					JsonObject employee = null;
					if (_linkTokens.TryRemove(linkToken, out var link) && link.Expires > DateTime.UtcNow)
					{
						employee = _store.Find("Employees", "EmployeeId", link.EmployeeId);
					}
					var refusal = employee == null ? LinkLoginFailed : LoginRefusal(employee);
					return Ok(new JsonObject
					{
						["ErrorMessage"] = refusal,
						["AuthenticatedEmployee"] = refusal == null ? EmployeeView(employee, IssueToken(employee)) : null
					});
				}
			});

			app.MapGet(auth + "/get/permissions", (HttpContext ctx) =>
			{
				lock (_store.Lock) return Ok(EmployeeView(Me(ctx))["Permissions"]);
			});

			app.MapGet(auth + "/get/companysetings", () =>
			{
				lock (_store.Lock) return Ok(_store.Object("Company").DeepClone());
			});

			app.MapPost(auth + "/password/link", (HttpContext ctx) => SendLinkToken(ctx, "Password change link"));

			app.MapGet(auth + "/password/token", (HttpContext ctx) =>
			{
				var token = NewToken();
				_linkTokens[token] = (MyId(ctx), DateTime.UtcNow.AddHours(1));
				return Ok(new JsonObject { ["Token"] = token });
			});

			app.MapPost(auth + "/password/change", async (HttpContext ctx) =>
			{
				var body = Json.Obj(await Body(ctx)) ?? new JsonObject();
				var password = Json.Str(body["NewPassword"]) ?? "";
				if (password.Length < 8)
				{
					return Ok(new JsonObject { ["ErrorCode"] = 3, ["ErrorMessage"] = "New password must be at least 8 characters long." });
				}
				lock (_store.Lock)
				{
					var me = Me(ctx);
					me["Password"] = password;
					Store.Touch(me);
					return Ok(new JsonObject { ["ErrorCode"] = 0, ["ErrorMessage"] = "Success", ["Token"] = (string)ctx.Request.Headers["Token"] });
				}
			});
		}
	}
}
