using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using ObvaRex;
using Xunit;

// The app and the phone stand-in keep static state, as one phone does
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyteNix;

// Each job, run from the start on a new phone with the ObvaRex API stand-in, through the pages' named controls
public sealed class JobTests : IDisposable
{
	/// <summary>
	/// Field initializers run before the constructor body, so the server is already listening and
	/// Phone's constructor has already cleared preferences, permissions, location and legacy
	/// settings before the URLs are set below.
	/// </summary>
	readonly ObvaRexApi api = new();
	readonly Phone phone = new();

	public JobTests()
	{
		// Both variables must be set before Start, which creates the app.
		Environment.SetEnvironmentVariable("OBVAREX_ACCESS_API", api.Url);
		Environment.SetEnvironmentVariable("OBVAREX_MEMBER_API", api.Url);
		phone.Start();
	}

	public void Dispose() => api.Dispose();

	/// <summary>
	/// Reads Text through dynamic, so the same helper works for a Label, Entry or Button. If the
	/// name is not visible on the top page, Find returns null and the access throws, which fails
	/// the test.
	/// </summary>
	string Text(string name) => ((dynamic)phone.Find(name)).Text;

	/// <summary>
	/// Returns the screen after the save tap, so the caller can check its alerts. With an empty
	/// number, the command "type membernumber " is trimmed to one name with no text, and the entry
	/// is set to "".
	/// </summary>
	string Register(string name, string number)
	{
		phone.Run("type membername " + name);
		phone.Run("type membernumber " + number);
		return phone.Run("tap savebtn");
	}

	// From MainPage, with the phone at 51.5, -0.12
	void ScanTheMainDoorWithALocation()
	{
		// This stays set for the rest of the test, so later scans can reach the API.
		phone.Run("gps 51.5 -0.12");
		phone.Run("tap QRBtn");
		phone.Run("scan OBX-DOOR-MAIN");
	}

	[Fact]
	public void StartOpensInitPageOnANewPhoneAndMainPageOnceRegistered()
	{
		Assert.IsType<InitPage>(phone.Top);

		// Preferences survive a restart, so the restarted app finds a registration that the UI
		// never made.
		Preferences.Set("membername", "Ann");
		Preferences.Set("membernumber", "Member00012");
		phone.Run("restart");
		Assert.IsType<MainPage>(phone.Top);
		Assert.Equal("\nAnn!", Text("greetlabel"));
		Assert.Equal("Member00012", Text("memberlabel"));
	}

	[Fact]
	public void RegisterBindsThisPhoneAndOpensMainPage()
	{
		Assert.Contains("ALERT Success:", Register("Ann", "Member00012"));
		Assert.IsType<MainPage>(phone.Top);
		Assert.Equal("Ann", Preferences.Get("membername", ""));
		Assert.Equal("Member00012", Preferences.Get("membernumber", ""));
		Assert.NotEqual("", Preferences.Get("appID", ""));
	}

	[Fact]
	public void RegisterNeedsANameAndANumberTheApiKnows()
	{
		Assert.Contains("ALERT Name is required:", phone.Run("tap savebtn"));
		Assert.Contains("ALERT Membership number is required:", Register("Ann", ""));
		// An unknown number raises no alert at all, and it leaves the phone on InitPage with
		// nothing saved.
		Assert.DoesNotContain("ALERT", Register("Ann", "Member99999"));
		Assert.IsType<InitPage>(phone.Top);
		Assert.Equal("", Preferences.Get("membernumber", ""));
	}

	[Fact]
	public void QrAccessSendsTheTileAndThePhonesLocation()
	{
		Register("Ann", "Member00012");
		ScanTheMainDoorWithALocation();
		Assert.IsType<ResultPage>(phone.Top);
		Assert.Equal(("Success", "Welcome Member00012"), (Text("resultlabel"), Text("messagelabel")));
		// Record equality compares all six values. Single also proves that exactly one request was
		// sent.
		Assert.Equal(new AccessEvent("OBX-DOOR-MAIN", "Member00012", Preferences.Get("appID", ""), "GymEtc", 51.5, -0.12), api.Log.Single());

		phone.Run("tap backlink");
		// A back link tapped after a scan started from MainPage replaces the whole stack with a
		// new MainPage, so no ResultPage or scanner page stays under it.
		Assert.IsType<MainPage>(Assert.Single(((NavigationPage)phone.Top.Navigation).NavigationStack));
		phone.Run("tap QRBtn");
		phone.Run("scan OBX-UNKNOWN");
		Assert.Equal(("Failed", "Tile not recognised"), (Text("resultlabel"), Text("messagelabel")));
	}

	[Fact]
	public void QrAccessWithoutALocationGoesBackToMainPage()
	{
		Register("Ann", "Member00012");
		phone.Run("tap QRBtn");
		Assert.Contains("ALERT Location Permission Required:", phone.Run("scan OBX-DOOR-MAIN"));
		Assert.IsType<MainPage>(phone.Top);
		Assert.Empty(api.Log);
	}

	[Fact]
	public void NfcAccessSendsTheTagAndThePhonesLocation()
	{
		Register("Ann", "Member00012");
		// A second main page, from the updater form's back link: still one request a tag
		phone.Run("tap editMember");
		phone.Run("tap backlink");
		phone.Run("gps 51.5 -0.12");
		phone.Run("tap NFCBtn");
		phone.Run("nfc OBX-DOOR-GYM");
		Assert.Equal(("Success", "Welcome Member00012"), (Text("resultlabel"), Text("messagelabel")));
		Assert.Equal((51.5, -0.12), (api.Log.Single().Latitude, api.Log.Single().Longitude));
	}

	[Fact]
	public void NfcAccessWithAnEmptyTagSaysSoAndTheNextTagIsRead()
	{
		Register("Ann", "Member00012");
		phone.Run("tap NFCBtn");
		// A bare "nfc" reads a tag with a null message, which makes IsEmpty true and Records
		// empty. The app keeps listening, so the next tag still gets through.
		Assert.Contains("ALERT NFC Tag Empty:", phone.Run("nfc"));
		Assert.IsType<MainPage>(phone.Top);
		phone.Run("nfc OBX-DOOR-GYM");
		Assert.IsType<ResultPage>(phone.Top);
	}

	[Fact]
	public void ChangeTheNumberAtTheUpdaterTile()
	{
		Register("Ann", "Member00012");
		// Saved now to show that the number change keeps the phone's original app ID.
		var appId = Preferences.Get("appID", "");
		phone.Run("tap editMember");
		phone.Run("type membernumber Member00034");
		phone.Run("tap QRBtn");
		phone.Run("scan OBX-PHONE-UPDATER");
		Assert.Equal(("Success", "Member00034"), (Text("resultlabel"), Preferences.Get("membernumber", "")));
		phone.Run("tap backlink");
		Assert.Equal("Member00034", Text("memberlabel"));

		ScanTheMainDoorWithALocation();
		Assert.Equal(("Success", appId), (Text("resultlabel"), api.Log.Single().AppId));
	}

	[Fact]
	public void ChangeTheNumberAtAnotherTileIsRefusedAndBackReturnsToTheForm()
	{
		Register("Ann", "Member00012");
		phone.Run("tap editMember");
		// With no text the entry becomes "", and the QR button refuses before any scan.
		phone.Run("type membernumber");
		Assert.Contains("ALERT Membership details not found:", phone.Run("tap QRBtn"));
		phone.Run("type membernumber Member00034");
		phone.Run("tap QRBtn");
		phone.Run("scan OBX-DOOR-MAIN");
		Assert.Equal(("Failed", "Please scan the phone updater tile"), (Text("resultlabel"), Text("messagelabel")));
		// A return page of EditMembership pops twice, past the ResultPage and the scanner, so the
		// typed number is still there. The saved number has not changed.
		phone.Run("tap backlink");
		Assert.IsType<EditMembership>(phone.Top);
		Assert.Equal("Member00034", Text("membernumber"));
		Assert.Equal("Member00012", Preferences.Get("membernumber", ""));
	}

	[Fact]
	public void MoveAMembershipFromAnotherPhone()
	{
		// Member00056 is already bound to another phone in members.json, so saving fails. The app
		// then offers the updater form, prefilled with Bea's details.
		Assert.Contains("ALERT Error:", Register("Bea", "Member00056"));
		Assert.IsType<EditMembership>(phone.Top);
		Assert.Equal(("Bea", "Member00056"), (Text("membername"), Text("membernumber")));
		phone.Run("tap QRBtn");
		phone.Run("scan OBX-PHONE-UPDATER");
		Assert.Equal(("Success", "Membership moved to this phone"), (Text("resultlabel"), Text("messagelabel")));
		Assert.Equal("Member00056", Preferences.Get("membernumber", ""));

		phone.Run("tap backlink");
		ScanTheMainDoorWithALocation();
		Assert.Equal(("Success", "Welcome Member00056"), (Text("resultlabel"), Text("messagelabel")));
	}

	[Fact]
	public void InitPageCarriesOverTheOlderVersionsNumberAndAppId()
	{
		// Writes the older version's keys into its "legacy_prefs" store, which stays across the
		// restart below.
		phone.Run("legacy membershipNumber Member00056");
		phone.Run("legacy uniqueAppIdentifier app-id-of-an-older-phone");
		phone.Run("restart");
		Assert.Equal("Member00056", Text("membernumber"));
		phone.Run("type membername Bea");
		Assert.Contains("ALERT Success:", phone.Run("tap savebtn"));
		Assert.Equal("app-id-of-an-older-phone", Preferences.Get("appID", ""));
	}
}
