/*
 * Drives the member home screen. It reads the stored member name and number, sends a member with
 * no number on to setup, and offers two ways to request access: a QR scan and an NFC tag read.
 * Both routes check location permission first. An NFC read takes the first record's message, adds
 * the device position and the stored app id, sends it through Communications.SendEvent and opens
 * ResultPage with the returned flag and text. A static field shared by all instances holds the one
 * page subscribed to NFC events, so a new page detaches the previous one.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Graphics;

namespace SyteNix;

public partial class MainPage : ContentPage
{
    /// <summary>
    /// A new instance is created for each lookup in GetGeoLocation, and its token is passed to the
    /// geolocation call.
    /// </summary>
    private CancellationTokenSource _cancelTokenSource;
    /// <summary>
    /// Shared by every MainPage instance: it holds the page currently subscribed to NFC events, so
    /// SubscribeEvents can detach the older page before attaching this one.
    /// </summary>
    private static MainPage _listeningPage;
    /// <summary>
    /// Both values are read once from Preferences in the constructor; the member number is later
    /// passed to the Scanner page.
    /// </summary>
    private string _membername { get; set; }
    private string _membernumber { get; set; }

    public MainPage()
    {
        InitializeComponent();

        NavigationPage.SetHasBackButton(this, false);
        Shell.SetNavBarIsVisible(this, false);

        _membername = Preferences.Get("membername", "");
        _membernumber = Preferences.Get("membernumber", "");

        // With no stored member number the setup page is pushed on top. The call is not awaited,
        // so the rest of the constructor still runs.
        if (string.IsNullOrEmpty(_membernumber))
        {
            Navigation.PushAsync(new InitPage());
        }

        if (!string.IsNullOrEmpty(_membername))
        {
            greetlabel.Text = "\n" + Preferences.Get("membername", "") + "!";
        }
        memberlabel.Text = Preferences.Get("membernumber", "");

        // NFC listening is set up only when staticvariables records no QR scan and the device
        // reports NFC as available; otherwise the NFC button is hidden.
        if (staticvariables._qrScanned == false && Plugin.NFC.CrossNFC.Current.IsAvailable)
        {
            SubscribeEvents();
        }
        else
        {
            NFCBtn.IsVisible = false;
        }

        // Request location permission on MainThread
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // This runs after the constructor returns. If permission is not granted, the user is
            // alerted and sent to the app's settings, but the page stays open.
            var locationPermission = await CheckAndRequestLocationPermission();
            if (locationPermission != PermissionStatus.Granted)
            {
                await DisplayAlert("Location Permission Required", "Please enable location permission to access the facilities", "OK");
                AppInfo.Current.ShowSettingsUI();
            }
        });
    }

    private void OnQRClicked(object sender, EventArgs e)
    {
        //check the camera permissions first, if not granted then request
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // Request location permission first
            var locationPermission = await CheckAndRequestLocationPermission();
            // Without location permission the scan is not started at all.
            if (locationPermission != PermissionStatus.Granted)
            {
                await DisplayAlert("Location Permission Required", "Please enable location permission to access the facilities", "OK");
                AppInfo.Current.ShowSettingsUI();
                return;
            }

            var cameraPermission = await Permissions.CheckStatusAsync<Permissions.Camera>();
            // Camera permission is requested only when not already granted. A fresh grant and an
            // existing grant both push the same Scanner page with the cached member number.
            if (cameraPermission != PermissionStatus.Granted)
            {
                var result = await Permissions.RequestAsync<Permissions.Camera>();
                if (result != PermissionStatus.Granted)
                {
                    await DisplayAlert("Camera Permission Required", "Please enable camera permission to scan the QR code", "OK");
                    AppInfo.Current.ShowSettingsUI();
                    return;
                }
                await Navigation.PushAsync(new Scanner("Scan", _membernumber));
            }
            else
            {
                await Navigation.PushAsync(new Scanner("Scan", _membernumber));
            }
        });
    }

    private void OnNFCClicked(object sender, EventArgs e)
    {
        // IsEnabled checks that NFC is switched on, unlike IsAvailable in the constructor.
        // Listening starts only when it is on, and the waiting message is shown.
        if (Plugin.NFC.CrossNFC.Current.IsEnabled)
        {
            nfcmessage.IsVisible = true;
            Plugin.NFC.CrossNFC.Current.StartListening();
        }
        else
        {
            DisplayAlert("NFC not enable", "Please enable NFC and try again", "OK");
        }
    }

    /// <summary>
    /// Null, empty or unsupported tags show an alert and keep the subscription, so another tap can
    /// be tried. A usable tag unsubscribes first, so later reads do not start a second request.
    /// </summary>
    private async void Current_OnMessageReceived(Plugin.NFC.ITagInfo tagInfo)
    {
        nfcmessage.Text = "Getting access...";
        if (tagInfo == null)
        {
            await DisplayAlert("NFC Tag Not Found", "Please try again", "OK");
            return;
        }
        if (tagInfo.IsEmpty)
        {
            await DisplayAlert("NFC Tag Empty", "ObvaRex not recognised, if the issue persist please seek assistance or use QR code scanning", "OK");
            return;
        }
        if (!tagInfo.IsSupported)
        {
            await DisplayAlert("NFC Tag Not Supported", "ObvaRex not recognised, if the issue persist please seek assistance or use QR code scanning", "OK");
            return;
        }
        UnsubscribeEvents();
        // Only the first record's message is used as the access identifier.
        var AccessID = tagInfo.Records[0].Message;

        var access = await DoCommunications(AccessID);

        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await Navigation.PushAsync(new ResultPage(access.Key, access.Value, "MainPage"));
        });
    }

    /// <summary>
    /// The position is (0, 0) whenever GetGeoLocation cannot get one. The key/value pair from
    /// SendEvent is returned unchanged, and its bool reaches ResultPage as the access result.
    /// </summary>
    private async Task<KeyValuePair<bool, string>> DoCommunications(string tile)
    {
        var (Lat, Long) = await GetGeoLocation();
        var newAccessEvent = new NewAccessEvent
        {
            Tag = tile, 
            Member = Preferences.Get("membernumber", ""), 
            Latitude = Lat, 
            Longitude = Long,
            AppId = Preferences.Get("appID", ""),
            App = "SyriFen"
        };
        return Communications.SendEvent(newAccessEvent);
    }
    
    /// <summary>
    /// Returns (0.0, 0.0) for every failure: permission not granted, an exception from the lookup,
    /// no location, or a mock-provider location. All but the permission case also show an alert on
    /// the main thread.
    /// </summary>
    private async Task<(double Latitude, double Longitude)> GetGeoLocation()
    {
        if (await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() != PermissionStatus.Granted)
        {
            return (0.0, 0.0);
        }

        var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));

        _cancelTokenSource = new CancellationTokenSource();
        if (request == null)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert("Location Permission Required", "Could not get the geolocation parameters, please check the permission is enabled", "OK");
            });
            return (0.0, 0.0);
        }
        
        Location location;
        try
        {
            location = await Geolocation.Default.GetLocationAsync(request, _cancelTokenSource.Token);
        }
        catch (Exception)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert("Location Services Disabled", "Could not get the geolocation parameters, please check the location services are enabled in Settings", "OK");
            });
            return (0.0, 0.0);
        }

        // A mocked position is treated the same as no position, so this method returns no spoofed
        // coordinates.
        if (location == null || location.IsFromMockProvider)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert("Location Permission Required", "Could not get the geolocation parameters, please check the phone is using the correct geolocation", "OK");
            });
            
            return (0.0, 0.0);
        }
        return (location.Latitude, location.Longitude);
    }

    private void SubscribeEvents()
    {
        // Only the newest main page listens: the one that it replaces stops
        _listeningPage?.UnsubscribeEvents();
        _listeningPage = this;
        Plugin.NFC.CrossNFC.Current.OnMessageReceived += Current_OnMessageReceived;
        if (Device.RuntimePlatform == Device.iOS)
        {
            Plugin.NFC.CrossNFC.Current.OniOSReadingSessionCancelled += Current_OniOSReadingSessionCancelled;
        }
    }

    /// <summary>
    /// Detaches the handlers that SubscribeEvents attached, including the iOS-only cancel handler
    /// on that platform. It does not stop the NFC listener.
    /// </summary>
    private void UnsubscribeEvents()
    {
        Plugin.NFC.CrossNFC.Current.OnMessageReceived -= Current_OnMessageReceived;
        if (Device.RuntimePlatform == Device.iOS)
        {
            Plugin.NFC.CrossNFC.Current.OniOSReadingSessionCancelled -= Current_OniOSReadingSessionCancelled;
        }            
    }

    /// <summary>
    /// Attached only on iOS. It just passes a note to Debug.
    /// </summary>
    private void Current_OniOSReadingSessionCancelled(object sender, EventArgs e)
    {
        // Here we will receive a notification when the user press the 'cancel' button in the native iOS NFC Reading interface
        Debug("User has cancelled NFC Session");
    }

    private void Debug(string message)
    {
    }

    private void OnEditMemberClicked(object sender, TappedEventArgs e)
    {
        Navigation.PushAsync(new EditMembership("Edit", "", ""));
    }
    
    /// <summary>
    /// Returns the current status without prompting when permission is already granted, when it is
    /// denied on iOS, or when the platform says a rationale should be shown. Only in the remaining
    /// cases is the permission requested. Any exception is reported as Denied, so callers treat it
    /// as not granted.
    /// </summary>
    private async Task<PermissionStatus> CheckAndRequestLocationPermission()
    {
        try
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            
            if (status == PermissionStatus.Granted)
            {
                // Already granted
                return status;
            }
            else if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // On iOS, if denied, you cannot request again, direct user to settings
                return status;
            }

            if (Permissions.ShouldShowRationale<Permissions.LocationWhenInUse>())
            {
                return status;
            }

            // Request the permission
            status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            return status;
        }
        catch (Exception)
        {
            return PermissionStatus.Denied;
        }
    }

}
