// Stand-in of .NET MAUI's controls (Microsoft.Maui.Controls) on the phone stand-in: only what SyteNix's pages call
// or their XAML sets. Nothing is drawn: the phone (stubs/Phone) shows the page on top as text.
namespace Microsoft.Maui.Controls;

public class Element
{
	readonly Dictionary<string, object> _values = new();
	public string StyleId { get; set; }
	public bool IsVisible { get; set; } = true;
	public bool IsEnabled { get; set; } = true;
	public List<Element> Children { get; } = new();
	public List<TapGestureRecognizer> GestureRecognizers { get; } = new();

	// A property set in XAML: the control's own where it has one, else kept as a plain value (layout, style, semantics)
	public void Set(string property, object value)
	{
		var own = GetType().GetProperty(property);
		if (own == null)
			_values[property] = value;
		else
			own.SetValue(this, own.PropertyType == typeof(bool) ? bool.Parse((string)value) : value);
	}
}

public class Label : Element
{
	public string Text { get; set; }
}

public class Entry : Element
{
	public string Text { get; set; }
}

public class Button : Element
{
	public string Text { get; set; }
	public event EventHandler Clicked;
	public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
}

public class Image : Element { }

public class ScrollView : Element { }

public class VerticalStackLayout : Element { }

public class ActivityIndicator : Element { }

public class TappedEventArgs : EventArgs { }

public class TapGestureRecognizer : Element
{
	public event EventHandler<TappedEventArgs> Tapped;
	public void SendTapped(Element view) => Tapped?.Invoke(view, new TappedEventArgs());
}

// A style's setters, by property name
public class Style : Dictionary<string, object> { }

public class Application : Element
{
	public static Application Current { get; private set; }
	public Application() => Current = this;
	public Page MainPage { get; set; }
	public Dictionary<string, object> Resources { get; } = new();
}

public interface INavigation
{
	Task PushAsync(Page page);
	Task<Page> PopAsync();
}

public class Page : Element
{
	// Alerts shown since the phone last looked
	internal static readonly List<string> Alerts = new();

	// The app's one navigation stack
	public INavigation Navigation => Application.Current.MainPage as NavigationPage;

	/// <summary>
	/// Completes at once, unlike MAUI, where it completes when the alert is dismissed.
	/// </summary>
	public Task DisplayAlert(string title, string message, string cancel)
	{
		Alerts.Add($"{title}: {message} [{cancel}]");
		return Task.CompletedTask;
	}
}

public class ContentPage : Page { }

public class NavigationPage : Page, INavigation
{
	readonly List<Page> _stack = new();
	public NavigationPage(Page root) => _stack.Add(root);
	public Page CurrentPage => _stack[^1];
	public IReadOnlyList<Page> NavigationStack => _stack;

	public Task PushAsync(Page page)
	{
		_stack.Add(page);
		return Task.CompletedTask;
	}

	public Task<Page> PopAsync()
	{
		var page = CurrentPage;
		_stack.Remove(page);
		return Task.FromResult(page);
	}

	public static void SetHasBackButton(Page page, bool value) { }
}

public static class Shell
{
	public static void SetNavBarIsVisible(Page page, bool value) { }
}

public static class Device
{
	public const string iOS = "iOS";
	/// <summary>
	/// Always Android, unlike MAUI, which gives the running platform.
	/// </summary>
	public static string RuntimePlatform => "Android";
}
