// Stand-in of BarcodeScanning.Native.Maui on the phone stand-in: a code shown to the camera reaches the app only while
// the camera is enabled.
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace BarcodeScanning;

public class BarcodeResult
{
	public string DisplayValue { get; init; }
}

public class OnDetectionFinishedEventArg : EventArgs
{
	public IReadOnlyCollection<BarcodeResult> BarcodeResults { get; init; }
}

public class CameraView : Element
{
	public bool CameraEnabled { get; set; }
	public event EventHandler<OnDetectionFinishedEventArg> OnDetectionFinished;

	// A QR code shown to the camera
	internal bool Detect(string value)
	{
		var enabled = CameraEnabled;
		if (enabled)
			OnDetectionFinished?.Invoke(this, new OnDetectionFinishedEventArg { BarcodeResults = [new BarcodeResult { DisplayValue = value }] });
		return enabled;
	}
}

public static class Methods
{
	public static async Task<bool> AskForRequiredPermissionAsync() =>
		await Permissions.RequestAsync<Permissions.Camera>() == PermissionStatus.Granted;
}

public static class Registration
{
	/// <summary>
	/// Registers nothing, unlike the library, which adds its camera view handler.
	/// </summary>
	public static MauiAppBuilder UseBarcodeScanning(this MauiAppBuilder builder) => builder;
}
