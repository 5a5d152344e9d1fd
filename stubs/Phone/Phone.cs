// The phone stand-in: an Android phone that hosts SyteNix, as text. It starts the app through MauiProgram.CreateMauiApp(),
// shows the page on top (each visible Label, Entry and Button with its x:Name and text) and each alert, and takes
// typed commands. What the phone holds (preferences, the older version's settings, permissions, location) stays
// until the phone is new; a restart starts the app again.
using System.Globalization;
using System.Reflection;
using BarcodeScanning;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Storage;
using Plugin.NFC;

namespace SyteNix;

public class Phone
{
	const string Help = "commands: type NAME TEXT, tap NAME, scan TEXT, nfc [TEXT], gps LAT LONG, legacy KEY VALUE, restart";
	Application _app;

	// A new phone: nothing stored, no permission given, no location
	public Phone()
	{
		Preferences.Values.Clear();
		Permissions.Granted.Clear();
		Geolocation.Default.Location = null;
		Android.App.Application.Context = new();
	}

	public Page Top => ((NavigationPage)_app.MainPage).CurrentPage;

	// The app starts as in a new process: its static state is new, then the phone calls MauiProgram
	public string Start()
	{
		Page.Alerts.Clear();
		CrossNFC.Current = new();
		foreach (var property in typeof(MauiProgram).Assembly.GetTypes().SelectMany(t => t.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)).Where(p => p.CanWrite))
			property.SetValue(null, property.PropertyType.IsValueType ? Activator.CreateInstance(property.PropertyType) : null);
		_app = MauiProgram.CreateMauiApp().CreateApplication();
		return Screen();
	}

	public string Run(string line)
	{
		var words = line.Trim().Split(' ', 2);
		var rest = words.Length > 1 ? words[1] : null;
		var (name, text) = rest?.Split(' ', 2) is [var first, var second] ? (first, second) : (rest, null);
		switch (words[0])
		{
			case "type" when Find(name) is Entry entry:
				entry.Text = text ?? "";
				break;
			case "tap" when Find(name) is Button button:
				button.SendClicked();
				break;
			case "tap" when Find(name) is Element view && view.GestureRecognizers.Count > 0:
				view.GestureRecognizers.ForEach(g => g.SendTapped(view));
				break;
			case "scan" when rest != null:
				if (!Visible(Top).OfType<CameraView>().Any(camera => camera.Detect(rest)))
					return "(no camera is reading codes)\n" + Screen();
				break;
			case "nfc":
				if (!CrossNFC.Current.Read(rest))
					return "(no app is listening for NFC)\n" + Screen();
				break;
			case "gps" when double.TryParse(name, CultureInfo.InvariantCulture, out var latitude) && double.TryParse(text, CultureInfo.InvariantCulture, out var longitude):
				Geolocation.Default.Location = new Location(latitude, longitude);
				break;
			case "legacy" when text != null:
				((Dictionary<string, string>)Android.App.Application.Context.GetSharedPreferences("legacy_prefs", Android.Content.FileCreationMode.Private))[name] = text;
				break;
			case "restart":
				return Start();
			default:
				return $"(can't do \"{line}\" here; {Help})\n" + Screen();
		}
		return Screen();
	}

	public Element Find(string name) => Visible(Top).FirstOrDefault(e => e.StyleId == name);

	static IEnumerable<Element> Visible(Element element) =>
		element.IsVisible ? element.Children.SelectMany(Visible).Prepend(element) : [];

	string Screen()
	{
		var screen = string.Concat(Page.Alerts.Select(alert => "ALERT " + alert + "\n")) + "[" + Top.GetType().Name + "]\n";
		Page.Alerts.Clear();
		foreach (var element in Visible(Top))
		{
			var text = element switch { Label label => label.Text, Entry entry => entry.Text, Button button => button.Text, _ => null };
			if (element is Label or Entry or Button)
				screen += $"  {element.GetType().Name} {element.StyleId}".TrimEnd() + $": {text?.Replace("\n", " ")}\n";
		}
		return screen;
	}

	public static void Main()
	{
		// The ObvaRex API stand-in on this machine, and the app's settings pointed at it
		using var api = new ObvaRex.ObvaRexApi();
		Environment.SetEnvironmentVariable("OBVAREX_ACCESS_API", api.Url);
		Environment.SetEnvironmentVariable("OBVAREX_MEMBER_API", api.Url);
		var phone = new Phone();
		Console.Write(phone.Start());
		for (string line; (line = Console.ReadLine()) != null;)
			Console.Write(phone.Run(line));
	}
}
