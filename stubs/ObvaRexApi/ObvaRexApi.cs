// Stand-in of the ObvaRex API, the facility's server, on a loopback address: the four routes that SyteNix's
// Communications.cs calls. Its members and tiles, and the members that other phones hold, come from members.json;
// which app ID each member is bound to is kept while it runs. Each answer is a KeyValuePair<bool, string> as JSON;
// a request without its token header gets 401.
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ObvaRex;

public record AccessEvent(string Tag, string Member, string AppId, string App, double Latitude, double Longitude);

public sealed class ObvaRexApi : IDisposable
{
	record Data(string[] Members, string[] AccessTiles, string UpdaterTile, Dictionary<string, string> Bound);

	readonly WebApplication _app;
	readonly Dictionary<string, string> _appIdOf;

	// Each access event, with its location
	public List<AccessEvent> Log { get; } = new();
	public string Url => _app.Urls.First();

	public ObvaRexApi()
	{
		var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "members.json")));
		_appIdOf = new(data.Bound);
		var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ApplicationName = "ObvaRexApi" });
		builder.WebHost.UseUrls("http://127.0.0.1:0");
		builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
		builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
		_app = builder.Build();
		_app.Use(async (context, next) =>
		{
			if (context.Request.Headers.ContainsKey("token"))
				await next();
			else
				context.Response.StatusCode = 401;
		});
		var api = _app.MapGroup("/api/syrifen");
		bool BoundElsewhere(string member, string appid) => _appIdOf.TryGetValue(member, out var bound) && bound != appid;
		KeyValuePair<bool, string> Bind(string member, string appid, string message)
		{
			foreach (var old in _appIdOf.Where(b => b.Value == appid).Select(b => b.Key).ToList())
				_appIdOf.Remove(old);
			_appIdOf[member] = appid;
			return new(true, message);
		}

		api.MapGet("BindAppIdtoMember", (string member, string appid) =>
			!data.Members.Contains(member) ? new(false, "Membership not found")
			: BoundElsewhere(member, appid) ? new(false, "Membership registered")
			: Bind(member, appid, "Membership bound to this phone"));

		api.MapGet("UpdateAppIdForNumber", (string member, string appid, string tile) =>
			tile != data.UpdaterTile ? new(false, "Please scan the phone updater tile")
			: !data.Members.Contains(member) ? new(false, "Membership not found")
			: Bind(member, appid, "Membership moved to this phone"));

		api.MapGet("UpdateNumberForAppId", (string member, string appid, string tile) =>
			tile != data.UpdaterTile ? new(false, "Please scan the phone updater tile")
			: !data.Members.Contains(member) ? new(false, "Membership not found")
			: BoundElsewhere(member, appid) ? new(false, "Membership registered")
			: Bind(member, appid, "Membership number changed"));

		api.MapPost("NewAccessFullRequest", (AccessEvent e) =>
		{
			Log.Add(e);
			_app.Logger.LogInformation("Access at {Tag} by {Member} from {Latitude}, {Longitude}", e.Tag, e.Member, e.Latitude, e.Longitude);
			return !data.AccessTiles.Contains(e.Tag) ? new KeyValuePair<bool, string>(false, "Tile not recognised")
				: !data.Members.Contains(e.Member) ? new(false, "Membership not found")
				: _appIdOf.GetValueOrDefault(e.Member) != e.AppId ? new(false, "This phone is not registered for this membership")
				: new(true, "Welcome " + e.Member);
		});
		_app.Start();
	}

	public void Dispose() => _app.StopAsync().Wait();
}
