namespace SyteNix;

public partial class ResultPage : ContentPage
{
	string _returnPage { get; set; }
	/// <summary>
	/// returnPage must match exactly to get the two-page pop.
	/// </summary>
	public ResultPage(bool result, string message, string returnPage)
	{
		InitializeComponent();
		NavigationPage.SetHasBackButton(this, false);
		Shell.SetNavBarIsVisible(this, false);
		_returnPage = returnPage;
		resultlabel.Text = result ? "Success" : "Failed";
		messagelabel.Text = message;
	}
	private async void BackLinkClicked(object sender, TappedEventArgs e)
	{
		// Any other returnPage, "MainPage" included, starts over with a new main page.
		if (_returnPage == "EditMembership")
		{
			// Back to the membership form under the scanner, as it was
			await Navigation.PopAsync();
			await Navigation.PopAsync();
		}
		// A new main page in place of the pages under it
		else Application.Current.MainPage = new NavigationPage(new MainPage());
	}
}
