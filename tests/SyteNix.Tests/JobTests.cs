using Microsoft.Maui.Storage;
using Xunit;

// The app and the phone stand-in keep static state, as one phone does
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyteNix;

// Each job, run from the start on a new phone, through the pages' named controls
public class JobTests
{
	readonly Phone phone = new();

	string Text(string name) => ((dynamic)phone.Find(name)).Text;

	[Fact]
	public void StartOpensInitPageOnANewPhoneAndMainPageOnceRegistered()
	{
		phone.Start();
		Assert.IsType<InitPage>(phone.Top);

		Preferences.Set("membername", "Ann");
		Preferences.Set("membernumber", "Member00012");
		phone.Run("restart");
		Assert.IsType<MainPage>(phone.Top);
		Assert.Equal("\nAnn!", Text("greetlabel"));
		Assert.Equal("Member00012", Text("memberlabel"));
	}
}
