/*
 * First-run page that binds this install to a membership. On construction it reads the member
 * number and app identifier from MAUI preferences, falling back to Android shared preferences (the
 * default store, then a file named legacy_prefs). On save it validates the fields, makes an
 * identifier if none exists and asks the server to bind it. On success it stores name, number and
 * identifier and opens the main page; a number already bound elsewhere sends the user to
 * EditMembership in "New" mode.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using System.Net.Http.Json;
using Android.Content;
using Android.Preferences;
using System;

namespace SyteNix;

public partial class InitPage : ContentPage
{
	/// <summary>
	/// App identifier sent to the server; empty until loaded from storage or generated at the first
	/// save.
	/// </summary>
	string _appID = "";
	public InitPage()
	{
		InitializeComponent();
		NavigationPage.SetHasBackButton(this, false);
		Shell.SetNavBarIsVisible(this, false);

        // Check for membership data
        string membershipNumber = Microsoft.Maui.Storage.Preferences.Get("membernumber", string.Empty);
        string uniqueAppIdentifierPref = Microsoft.Maui.Storage.Preferences.Get("appID", string.Empty);

        // If no preferences data, read legacy Android settings
        if (string.IsNullOrWhiteSpace(membershipNumber))
        {
            // Any failure while reading Android storage is swallowed, keeping whatever was read
            // before it.
            try
            {
                var context = Android.App.Application.Context;
                var prefs = PreferenceManager.GetDefaultSharedPreferences(context);
                string legacyNum = prefs.GetString("membershipNumber", string.Empty) ?? string.Empty;
                // Default shared preferences are checked first, then the legacy_prefs file, and
                // the first non-blank value wins.
                if (string.IsNullOrWhiteSpace(legacyNum))
                {
                    var legacyPrefs = context.GetSharedPreferences("legacy_prefs", FileCreationMode.Private);
                    legacyNum = legacyPrefs.GetString("membershipNumber", string.Empty) ?? string.Empty;
                }
                membershipNumber = legacyNum;

                // The identifier is looked up the same way, but only when the preference value is
                // blank.
                if (string.IsNullOrWhiteSpace(uniqueAppIdentifierPref))
                {
                    string legacyId = prefs.GetString("uniqueAppIdentifier", string.Empty) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(legacyId))
                    {
                        var legacyPrefs = context.GetSharedPreferences("legacy_prefs", FileCreationMode.Private);
                        legacyId = legacyPrefs.GetString("uniqueAppIdentifier", string.Empty) ?? string.Empty;
                    }
                    uniqueAppIdentifierPref = legacyId;
                }
            }
            catch { }
        }
        _appID = uniqueAppIdentifierPref;
        // Only the number is prefilled; the user types the name.
        membernumber.Text = membershipNumber;
    }

	private void savebtn_Clicked(object sender, EventArgs e)
	{
        if (String.IsNullOrEmpty(membername.Text))
        {
            DisplayAlert("Name is required", "Please enter your first name", "OK");
            return;
        }
        if (String.IsNullOrEmpty(membernumber.Text))
        {
            DisplayAlert("Membership number is required", "Please enter your membership number", "OK");
            return;
        }
        // A new GUID is made only when none was found, so an existing identifier is reused; it is
        // stored only after the server accepts the binding.
        if (String.IsNullOrEmpty(_appID))
        {
            _appID = Guid.NewGuid().ToString();
        }
        // Synchronous call, so the handler waits for the server's answer before going on.
        var results= Communications.BindAppToMember(membernumber.Text, _appID);
		if (results.Key)
		{
			// Storing membernumber is what makes App open MainPage instead of this page on the
			// next launch.
			Microsoft.Maui.Storage.Preferences.Set("membername", membername.Text);
			Microsoft.Maui.Storage.Preferences.Set("membernumber", membernumber.Text);
            Microsoft.Maui.Storage.Preferences.Set("appID", _appID);
            DisplayAlert("Success", "Your membership details have been saved", "OK");
			Navigation.PushAsync(new MainPage());
		}
		else
		{
			// Exact match on the server's message; any other failure returns without showing
			// anything.
			if (results.Value == "Membership registered")
			{
				DisplayAlert("Error", "Membership already registered in another device. Click OK, fullfil the following form and scan the phone updater tile at reception.", "OK");
				// Passes the typed name and number so EditMembership prefills them in "New" mode.
				Navigation.PushAsync(new EditMembership("New",membername.Text, membernumber.Text));

			}
			else return;
		}

    }
}
