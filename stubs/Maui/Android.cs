// Stand-in of the Android calls of SyteNix's InitPage: the application context and its shared preferences, where the
// app's older version left its settings. Also the base class of the (empty) Android resource designer.
namespace Android.App
{
	public static class Application
	{
		public static Android.Content.Context Context { get; internal set; } = new();
	}
}

namespace Android.Content
{
	public enum FileCreationMode { Private }

	public interface ISharedPreferences
	{
		string GetString(string key, string defValue);
	}

	internal class SharedPreferences : Dictionary<string, string>, ISharedPreferences
	{
		public string GetString(string key, string defValue) => this.GetValueOrDefault(key, defValue);
	}

	public class Context
	{
		readonly Dictionary<string, SharedPreferences> _files = new();

		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) =>
			_files.TryGetValue(name, out var file) ? file : _files[name] = new SharedPreferences();
	}
}

namespace Android.Preferences
{
	public static class PreferenceManager
	{
		/// <summary>
		/// Android names this file after the package; here the name is fixed.
		/// </summary>
		public static Android.Content.ISharedPreferences GetDefaultSharedPreferences(Android.Content.Context context) =>
			context.GetSharedPreferences("default_preferences", Android.Content.FileCreationMode.Private);
	}
}

namespace _Microsoft.Android.Resource.Designer
{
	public class ResourceConstant { }
}
