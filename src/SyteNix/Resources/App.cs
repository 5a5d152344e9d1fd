/*
 * Picks the start screen: the setup page while no member number is stored in preferences, else the
 * main page, wrapped for navigation.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.UserSecrets;
using Microsoft.Maui.Storage;

namespace SyteNix;

public partial class App : Microsoft.Maui.Controls.Application
{
	public App()
	{
		InitializeComponent();

		if (string.IsNullOrEmpty(Preferences.Get("membernumber", "")))
			MainPage = new NavigationPage(new InitPage());
		else
			MainPage = new NavigationPage(new MainPage());
	}
}
