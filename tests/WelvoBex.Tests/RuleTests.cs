/*
 * Checks the rules behind the jobs by driving the app through the phone host: map switches and
 * link taps by the web view's history, location off and denied by prompts, GPS output and the text
 * kept in place of a fix, cancelling by which fix reaches the clipboard.
 */
using Phone;

namespace WelvoBex.Tests;

/// <summary>The rules that the jobs rest on: map switching, location off, cancelling, link routing.</summary>
public class RuleTests : PhoneTest
{
	[Theory]
	[InlineData(null)]
	[InlineData("Reload")]
	[InlineData("Return")]
	public void FcooToFcooSwitch_TakesTwoPassesEvenAfterReloadOrReturn(string? between)
	{
		Start();
		Tap("Kort", "FCOO");
		if (between != null)
		{
			Tap("Kort", between);
		}
		// These links stay, so before the switch the history holds five pages: radar, the map and
		// three links; ← reaching radar afterwards shows the new map sits right above it.
		Tap("https://app.fcoo.dk/1", "https://app.fcoo.dk/2", "https://app.fcoo.dk/3");

		Tap("Kort", "NAU FCOO");

		// Only the second pass steps back past the four pages that one pass can step.
		Assert.Contains("Navigation%20and%20Safety.Navigational%20Warnings", Shown);
		Tap("←");
		Assert.Equal(Dmi, Shown);
	}

	[Fact]
	public void LocationOff_PromptsOnStartAndBeforeAMap_AnswersGoOnWithoutAFix()
	{
		Start(locationOn: false);
		Assert.StartsWith("screen: alert Location problem: Du skal give lov til Location mens appen kører [Fortsæt] [Afbryd]", Host.Screen());

		// Each line answers only the alert at the front of the queue, with its accept or cancel
		// text.
		Tap("Fortsæt", "Afbryd", "Fortsæt");
		Assert.Equal(Dmi, Shown);

		Tap("Kort", "YR");
		Assert.Contains("alert Location problem", Host.Screen());
		Tap("Fortsæt", "Fortsæt");

		Assert.Equal("https://www.yr.no/nb/kart/vind", Shown);
		// No GPS line was printed since start, so with location off no fix is requested.
		Assert.DoesNotContain("gps:", Printed());

		// Google has no position to open yet; the launcher refuses the not-found text.
		Tap("Kort", "Google", "Fortsæt");
		Assert.DoesNotContain("launcher:", Printed());
	}

	[Fact]
	public void LocationDenied_FailedRequestsKeepTheNotFoundTextAndTheAppGoesOn()
	{
		Start(locationDenied: true);

		Tap("Kort", "YR", "SOS");

		Assert.Equal("https://www.yr.no/nb/kart/vind", Shown);
		Assert.Contains("gps: permission denied, request fails", Printed());
		Assert.Contains("lokation ikke fundet", Host.Screen());
	}

	[Fact]
	public void CancelRequest_CancelsOnlyARunningRequest()
	{
		Start();
		Tap("SOS");
		// Start and SOS have settled, so no request is running and this cancel does nothing: the
		// next fix is still rounded.
		Host.Page.CancelRequest();
		Tap("Mere", "SMS med lokation");
		Assert.Contains("clipboard: Min lokation:\nLatitude: 55.6761235, Longitude: 12.568337\n", Printed());

		// A cancelled request leaves the previous fix unrounded.
		Host.Run(() =>
		{
			Host.Act("Mere");
			Host.Page.CancelRequest();
		});
		Tap("SMS med lokation");
		Assert.Contains("clipboard: Min lokation:\nLatitude: 55.676123456, Longitude: 12.568337\n", Printed());
	}

	[Theory]
	[InlineData("intent://open#Intent;end", false, true)]
	[InlineData("market://details?id=x", false, true)]
	[InlineData("tel:112", false, true)]
	[InlineData("https://play.google.com/store/apps/x", false, true)]
	[InlineData("https://apps.apple.com/app/x", false, true)]
	[InlineData("https://www.danskehavnelods.dk/havn", true, true)]
	[InlineData("https://app.fcoo.dk/x", true, false)]
	[InlineData("https://example.org/x", true, false)]
	public void TappedLinks_StepBackOrStay_AndSomeGoToTheLauncher(string link, bool stays, bool launches)
	{
		Start();
		Tap("Mere");

		Tap(link);

		Assert.Equal(stays ? link : "https://boatweather.example/info", Shown);
		Assert.Equal(launches, Printed().Contains("launcher: opens " + link));
	}

	[Fact]
	public void Back_WithNoHistoryDoesNothing()
	{
		Start();
		// Clears the start output, which includes the web view's first page, so a web view line
		// would have to come from ←.
		Printed();

		Tap("←");

		Assert.Equal(Dmi, Shown);
		Assert.DoesNotContain("web view:", Printed());
	}
}
