/*
 * Builds the MAUI app with App as its application and barcode scanning registered.
 */
using BarcodeScanning;

namespace SyteNix;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder();
		builder
			.UseMauiApp<App>()
			.UseBarcodeScanning();
		return builder.Build();
	}
}
