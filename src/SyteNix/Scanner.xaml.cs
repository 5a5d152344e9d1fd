using BarcodeScanning;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Storage;

namespace SyteNix;

public partial class Scanner : ContentPage
{
	private CancellationTokenSource _cancelTokenSource;
	private string _type { get; set; }
	private string _membernumber { get; set; }

    public Scanner(string type, string membernumber)
	{
		InitializeComponent();
		// Hide back button and nav bar for the QR scanning page
		NavigationPage.SetHasBackButton(this, false);
		Shell.SetNavBarIsVisible(this, false);
		_type = type;
		_membernumber = membernumber;
		// Set as soon as a scanner page is created, before any code is read.
		staticvariables._qrScanned = true;
        // This is not awaited, so the constructor returns while the permission prompt runs on the
        // main thread.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await BarcodeScanning.Methods.AskForRequiredPermissionAsync();
        });
    }

	private async Task<KeyValuePair<bool, string>> DoCommunications(string tile)
	{
		// _type picks the request: "Edit" and "New" send membership or app ID changes, and any
		// other value sends an access event for the scanned tag.
		if (_type == "Edit")
        {
			string appIDStored = Preferences.Get("appID", "");
			if (string.IsNullOrEmpty(appIDStored))
			{
				// somehow they got here without a appID so create one in-case it wasn't made at app start
				appIDStored = Guid.NewGuid().ToString();
				Preferences.Set("appID", appIDStored);
			}
			// The appID is saved before this call, so a newly created one is kept even if the edit
			// fails; membernumber is saved only on success.
			KeyValuePair<bool, string> result = Communications.EditMembership(_membernumber, appIDStored, tile);

            if (result.Key)
            {
				Preferences.Set("membernumber", _membernumber);
            }

			return result;
    }
		else if (_type == "New")
        {
            string appIDStored = Preferences.Get("appID", "");
            if (string.IsNullOrEmpty(appIDStored))
            {
                // somehow they got here without a appID so create one in-case it wasn't made at app start
                appIDStored = Guid.NewGuid().ToString();
            }
            // Unlike Edit, a newly created appID is saved only when the call succeeds, so a failed
            // attempt leaves none stored.
            KeyValuePair<bool, string> result = Communications.EditAppId(_membernumber, appIDStored, tile);

            if (result.Key)
            {
                Preferences.Set("membernumber", _membernumber);
                Preferences.Set("appID", appIDStored);
            }

            return result;
        }
		// Access
        var geolocation = await GetGeoLocation();

		// GetGeoLocation returns (0, 0) on every failure, so this pair means no location rather
		// than a coordinate.
		if (geolocation.latitude == 0 && geolocation.longitude == 0)
		{
			return new KeyValuePair<bool, string> (false, "Location");
		}

		// Member and AppId come from stored preferences, not from the constructor arguments, and
		// are empty if never saved.
		var accessEvent = new NewAccessEvent
		{
			Tag = tile,
			Member = Preferences.Get("membernumber", ""),
			Latitude = geolocation.latitude,
			Longitude = geolocation.longitude,
			AppId = Preferences.Get("appID", ""),
			App = "GymEtc"
		};

		return Communications.SendEvent(accessEvent);
    }

    private async Task<PermissionStatus> CheckAndRequestLocationPermission()
    {

        PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
        if (status == PermissionStatus.Granted)
            return status;

        if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
        {
            // Prompt the user to turn on in settings
            // On iOS once a permission has been denied it may not be requested again from the application
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert("Location Permission Required", "Please enable location permission to access the facilities", "OK");
            });
            return status;
        }

        // When a rationale is due, the method returns the checked status without requesting
        // permission.
        if (Permissions.ShouldShowRationale<Permissions.LocationWhenInUse>())
        {
            // Prompt the user with additional information as to why the permission is needed
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert("Location Permission Required", "Please enable location permission to access the facilities", "OK");
            });
            return status;
        }

        status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
        return status;
    }
    private async Task<(double latitude, double longitude)> GetGeoLocation()
    {
        var locationPermission = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
        if (locationPermission != PermissionStatus.Granted)
        {
            return (0, 0);
        }

        try
        {
            var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));
            // A new source is made on each call, so CancelRequest only cancels the latest request.
            _cancelTokenSource = new CancellationTokenSource();
            if (request == null)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Location Permission Required", "Could not get the geolocation parameters, please check the permission is enabled", "OK");
                });
                return (0, 0);
            }

            var location = await Geolocation.Default.GetLocationAsync(request, _cancelTokenSource.Token);

            // A position from a mock provider is rejected the same way as a missing one.
            if (location == null || location.IsFromMockProvider)
            {
                // The alert is queued without being awaited, so (0, 0) is returned at once.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Location Permission Required", "Could not get the geolocation parameters, please check the phone is using the correct geolocation", "OK");
                });
                return (0, 0);
            }

            return (location.Latitude, location.Longitude);
        }
        catch (Exception)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert("Location Services Disabled", "Could not get the geolocation parameters, please check the location services are enabled in Settings", "OK");
            });
            return (0, 0);
        }
    }

    public void CancelRequest()
    {
        if (_cancelTokenSource != null && !_cancelTokenSource.IsCancellationRequested)
            _cancelTokenSource.Cancel();
    }

	void BackLinkClicked(object sender, TappedEventArgs e)
	{
        // Go back to main page
		if (_type == "Scan")
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				Navigation.PushAsync(new MainPage());
			});
		}
        else
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Any _type other than "Scan" reopens EditMembership with the same _type and empty
                // strings for the other arguments.
                Navigation.PushAsync(new EditMembership(_type, "", ""));
            }
            );
        }
    }
    void BarcodesDetected(object sender, OnDetectionFinishedEventArg e)
	{
        // Runs on the main thread, so the CameraEnabled check and the reset below happen before
        // the first await and no other detection can get in between.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // Detections queued before the first one disabled the camera: that code is already sent
            if (!cameraBarcodeReaderView.CameraEnabled)
                return;
            if (e.BarcodeResults.Count > 0)
            {
                var value = e.BarcodeResults.FirstOrDefault();
                if (value != null)
                {
                    var scannedQR = value.DisplayValue;

                    // disable camera and show activity indicator...
                    cameraBarcodeReaderView.CameraEnabled = false;
                    cameraBarcodeReaderView.IsEnabled = false;
                    activityIndicator.IsVisible = true;

                    // send the info to API...
                    KeyValuePair<bool, string> results = await DoCommunications(scannedQR);

					// A "Location" value means no usable position was found; it is tested before
					// Key because that result also has Key false.
					if (results.Value == "Location")
					{
						// not given location permission so go back to the home page
						await Navigation.PushAsync(new MainPage());
					}
					else if (!results.Key && _type != "Scan")
					{
						// not logged in so go to back to log in page with failure message ('Incorrect member number')
						await Navigation.PushAsync(new ResultPage(results.Key, results.Value, "EditMembership"));
					}
					else
					{
						await Navigation.PushAsync(new ResultPage(results.Key, results.Value, "MainPage"));
					}
                }
            }
        });
    }

}

public static class staticvariables
{
    // Flag to prevent another barcode being sent if one has already been sent
    public static bool _qrScanned { get; set; }
}
