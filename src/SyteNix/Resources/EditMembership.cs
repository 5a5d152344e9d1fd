/*
 * Form page that collects a member name and number and hands them to the QR scanner page, either
 * for a new registration (type "New", prefilled by the setup page) or for editing stored details
 * (prefilled from preferences). Before scanning, the name is saved to preferences, while the
 * number and mode travel to the scanner as arguments.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace SyteNix;

public partial class EditMembership : ContentPage
{
	/// <summary>
	/// Mode given by the caller; only the exact string "New" is treated specially, and any other
	/// value means editing stored details.
	/// </summary>
	string _type { get; set; }
	public EditMembership(string type, string name = "", string number = "")
	{
		InitializeComponent();
		NavigationPage.SetHasBackButton(this, false);
		Shell.SetNavBarIsVisible(this, false);
		_type = type;
		NavigationPage.SetHasBackButton(this, false);
		if (type == "New")
		{
			membername.Text = name;
			membernumber.Text = number;
		}
		else
		{
			membername.Text = Preferences.Get("membername", "");
			membernumber.Text = Preferences.Get("membernumber", "");
		}
	}
	private async void OnQRClicked(object sender, EventArgs e)
	{
		// Both fields must be filled before scanning; otherwise an alert is shown and no
		// permission check happens.
		if (String.IsNullOrEmpty(membername.Text) || String.IsNullOrEmpty(membernumber.Text))
		{
			DisplayAlert("Membership details not found", "Please enter your membership details", "OK");
			return;
		}
		// Checking first avoids a permission prompt when the camera is already allowed.
		var cameraPermissionStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
		// If not granted, request permission
		if (cameraPermissionStatus != PermissionStatus.Granted)
		{
			// Request permission
			var permissionResult = await Permissions.RequestAsync<Permissions.Camera>();
			if (permissionResult != PermissionStatus.Granted)
			{
				// Display message that permission is required
				await DisplayAlert("Camera Permission Required",
					"Please enable camera permission to scan the QR code", "OK");

				// Open app settings for manual permission enable
				AppInfo.Current.ShowSettingsUI();
				// Leaves without navigating; the user has to grant the permission in system
				// settings and tap again.
				return;
			}
			else
			{
				// Only the name is persisted here; the number goes to the scanner as an argument
				// and this page does not save it.
				Preferences.Set("membername", membername.Text);
				await Navigation.PushAsync(new Scanner(_type, membernumber.Text));
			}
		}
		else
		{
			Preferences.Set("membername", membername.Text);
			Navigation.PushAsync(new Scanner(_type, membernumber.Text));
		}
	}
	/// <summary>
	/// Goes back to the page this mode came from: the setup page for a new registration, the main
	/// page otherwise, by pushing a new page rather than popping.
	/// </summary>
	private void BackLinkClicked(object sender, TappedEventArgs e)
	{
		if (_type == "New")
			Navigation.PushAsync(new InitPage());
		else Navigation.PushAsync(new MainPage());
	}
}
