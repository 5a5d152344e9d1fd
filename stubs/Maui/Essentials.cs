// Stand-in of .NET MAUI Essentials on the phone stand-in: preferences, permissions, main thread, app info, device info
// and location, as SyteNix calls them. What the phone holds (preferences, permissions given, its location) stays
// while the phone runs; the phone (stubs/Phone) sets the location.
namespace Microsoft.Maui.Storage
{
	public static class Preferences
	{
		internal static readonly Dictionary<string, string> Values = new();

		public static string Get(string key, string defaultValue) => Values.GetValueOrDefault(key, defaultValue);

		public static void Set(string key, string value) => Values[key] = value;
	}
}

namespace Microsoft.Maui.ApplicationModel
{
	public enum PermissionStatus { Unknown, Denied, Granted }

	public static class Permissions
	{
		// The permissions that the phone's user has allowed (the user allows each one asked for)
		internal static readonly HashSet<Type> Granted = new();

		public class BasePermission { }
		public class Camera : BasePermission { }
		public class LocationWhenInUse : BasePermission { }

		public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission, new() =>
			Task.FromResult(Granted.Contains(typeof(T)) ? PermissionStatus.Granted : PermissionStatus.Unknown);

		/// <summary>
		/// Always grants, unlike MAUI, where the user may refuse.
		/// </summary>
		public static Task<PermissionStatus> RequestAsync<T>() where T : BasePermission, new()
		{
			Granted.Add(typeof(T));
			return CheckStatusAsync<T>();
		}

		public static bool ShouldShowRationale<T>() where T : BasePermission, new() => false;
	}

	public static class MainThread
	{
		// The phone runs the app on one thread: the action runs at once
		public static void BeginInvokeOnMainThread(Action action) => action();
	}

	public class AppInfo
	{
		public static AppInfo Current { get; } = new();
		public void ShowSettingsUI() { }
	}
}

namespace Microsoft.Maui.Devices
{
	public record struct DevicePlatform(string Name)
	{
		public static DevicePlatform Android { get; } = new("Android");
		public static DevicePlatform iOS { get; } = new("iOS");
	}

	public static class DeviceInfo
	{
		public static DevicePlatform Platform => DevicePlatform.Android;
	}
}

namespace Microsoft.Maui.Devices.Sensors
{
	public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }

	public record GeolocationRequest(GeolocationAccuracy DesiredAccuracy, TimeSpan Timeout);

	public record Location(double Latitude, double Longitude)
	{
		/// <summary>
		/// Always false, unlike MAUI, which reports a mocked location.
		/// </summary>
		public bool IsFromMockProvider => false;
	}

	public class Geolocation
	{
		public static Geolocation Default { get; } = new();

		// The phone's location: none until it has one
		internal Location Location { get; set; }

		/// <summary>
		/// Ignores the request and the token.
		/// </summary>
		public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Location);
	}
}
