// Stand-in of .NET MAUI's hosting (Microsoft.Maui.Hosting): the builder that MauiProgram uses, and the app it makes for the phone.
namespace Microsoft.Maui.Hosting;

public class MauiAppBuilder
{
	Func<Microsoft.Maui.Controls.Application> _createApplication;

	public MauiAppBuilder UseMauiApp<TApp>() where TApp : Microsoft.Maui.Controls.Application, new()
	{
		_createApplication = () => new TApp();
		return this;
	}

	public MauiApp Build() => new(_createApplication);
}

public class MauiApp
{
	internal MauiApp(Func<Microsoft.Maui.Controls.Application> createApplication) => CreateApplication = createApplication;

	// What the phone calls to start the app's Application
	internal Func<Microsoft.Maui.Controls.Application> CreateApplication { get; }

	public static MauiAppBuilder CreateBuilder() => new();
}
