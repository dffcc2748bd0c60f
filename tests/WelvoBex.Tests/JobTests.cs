/*
 * Drives the app through the phone host one input line at a time, as a user would, and checks the
 * printed output and the web view's URL. Each test starts a fresh app at the test position
 * 55.676123456, 12.568337 and taps buttons, picker items, links or alert answers by their text.
 * Printed returns and clears the output, so calling it before a step keeps later checks to that
 * step's lines.
 */
using System.Globalization;
using Phone;

namespace WelvoBex.Tests;

/// <summary>One short test for each job in the jobs list, driven as a user drives the app.</summary>
public class JobTests : PhoneTest
{
	[Fact]
	public void Start_OpensTheShellWindowOnTheRadarPage()
	{
		// Size and corner come from App.CreateWindow, and the radar page is the web view's first
		// page.
		Start();

		Assert.Contains("window: Mit sejlvand, 400x850 at 100,5", Printed());
		Assert.Equal(Dmi, Shown);
	}

	[Fact]
	public void Location_MediumFixGivesRoundedPositionWithDotsUnderCommaCulture()
	{
		var culture = CultureInfo.CurrentCulture;
		// da-DK writes decimals with a comma, so the expected dots show the position text ignores
		// the current culture; the finally block restores it for later tests.
		CultureInfo.CurrentCulture = new CultureInfo("da-DK");
		try
		{
			Start();
			Tap("SOS", "SMS med lokation");
			var printed = Printed();
			Assert.Contains("gps: Medium fix requested", printed);
			// The GPS gives 55.676123456, shown as 55.6761235 after rounding to seven decimals;
			// 12.568337 already fits and stays as is.
			Assert.Contains($"clipboard: Min lokation:\nLatitude: 55.6761235, Longitude: 12.568337\n\n{MapsLink}\n", printed);

			// A request that brings no fix keeps the previous one, unrounded but still with dots.
			Host.Run(() =>
			{
				// Acting inside one Run, not through Input, leaves the GPS continuation queued, so
				// CancelRequest runs before the GPS checks its token and it returns no fix.
				Host.Act("Mere");
				Host.Page.CancelRequest();
			});
			Tap("SMS med lokation");
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}

		// The raw 55.676123456 now reaches both the text and the maps link.
		Assert.Contains("clipboard: Min lokation:\nLatitude: 55.676123456, Longitude: 12.568337\n\nhttps://maps.google.com/?q=55.676123456,12.568337\n", Printed());
	}

	[Theory]
	[InlineData("DMI", Dmi)]
	[InlineData("FCOO", "current_surface%252CNavigation%20and%20Safety.Firing%20Areas")]
	[InlineData("NAU FCOO", "Navigation%20and%20Safety.Navigational%20Warnings")]
	[InlineData("Havne FCOO", "overlays=Harbors%20and%20Bridges")]
	[InlineData("NAUTIC", "https://nautiskinformation.soefartsstyrelsen.dk/")]
	[InlineData("MLP FCOO", "overlays=Medium%20range%20forecasts.wind")]
	[InlineData("YR", "https://www.yr.no/")]
	public void Kort_ChosenMapLoadsAfterALocationRefresh(string map, string link)
	{
		Start();
		Tap("Kort");
		Assert.Contains("Vælg: DMI | FCOO", Host.Screen());
		// Clears the output of opening the panel, so the next check sees only the request that
		// picking a map starts.
		Printed();

		Tap(map);

		Assert.Contains(link, Shown);
		Assert.Contains("gps: Medium fix requested", Printed());
		Assert.DoesNotContain("Vælg", Host.Screen());
	}

	[Fact]
	public void Google_OpensThePositionsMapsLinkOutsideTheApp()
	{
		Start();
		Tap("Kort", "Google");

		Assert.Contains("launcher: opens " + MapsLink, Printed());
	}

	[Fact]
	public void ReloadReloadsTheShownPageAndReturnClosesThePanel()
	{
		Start();
		// The second Kort opens the panel again; Reload only prints the shown URL and adds no
		// history.
		Tap("Kort", "YR", "Kort", "Reload");
		Assert.Contains("web view: reloads https://www.yr.no/", Printed());

		Tap("Kort", "Return");

		Assert.Contains("https://www.yr.no/", Shown);
		Assert.DoesNotContain("Vælg", Host.Screen());
	}

	[Fact]
	public void Links_IntentLinkStepsBackAndGoesToTheLauncher()
	{
		Start();
		// A link line is tapped in the web view; the radar page still shown means its navigation
		// was cancelled before the history changed.
		Tap("intent://open#Intent;end");

		Assert.Contains("launcher: opens intent://open#Intent;end", Printed());
		Assert.Equal(Dmi, Shown);
	}

	[Fact]
	public void Back_StepsTheWebViewBack()
	{
		Start();
		Tap("Mere", "←");

		Assert.Equal(Dmi, Shown);
	}

	[Fact]
	public void Mere_LoadsTheInfoPage()
	{
		Start();
		Tap("Mere");

		Assert.Equal("https://boatweather.example/info", Shown);
	}

	[Fact]
	public void Om_ShowsNameAndVersion_ReturKeepsThePage_MereOmAppenLoadsTheAboutPage()
	{
		Start();
		Tap("Om");
		Assert.Equal("screen: alert Om appen: Navn: WelvoBex Version: 1.0 [Mere om Appen] [Retur]", Host.Screen());

		Tap("Retur");
		Assert.Equal(Dmi, Shown);

		Tap("Om", "Mere om Appen");
		Assert.Equal("https://boatweather.example/about", Shown);
	}

	[Fact]
	public void Sos_OverlayShowsThePositionAndClosesOnReturn()
	{
		Start();
		Tap("SOS");
		Assert.Contains("[Latitude: 55.6761235, Longitude: 12.568337] [Update location] [Retur til kort]", Host.Screen());
		Printed();

		Tap("Update location");
		Assert.Contains("gps: fix", Printed());

		Tap("Retur til kort");
		Assert.DoesNotContain("Retur til kort", Host.Screen());
	}

	[Fact]
	public void SosCalls_DialRescueNumbersThroughTheLauncher()
	{
		Start();
		Tap("SOS", "Ring op til 112 (akut livstruende - MayDay)", "Ring til kystredningen for assistance");

		var printed = Printed();
		Assert.Contains("launcher: opens tel:112", printed);
		Assert.Contains("launcher: opens tel:72840000", printed);
	}

	[Fact]
	public void Dsrs_StationsPageLoads_AppButtonOpensTheStorePageAndCallButtonClosesTheOverlay()
	{
		Start();
		Tap("SOS", "Start / hent DSRS App for let kontakt incl. akkut SOS/MayDay");
		Assert.Equal("https://dsrs.dk/stationer", Shown);
		Assert.Contains("launcher: opens https://play.google.com/store/apps/details?id=dk.dsrs.soassistancen", Printed());
		Assert.Contains("[Retur til kort]", Host.Screen());

		Tap("Kontakt DSRS - Dansk Sørednings Selvskab for assistance");

		Assert.Equal("https://dsrs.dk/stationer", Shown);
		Assert.DoesNotContain("Retur til kort", Host.Screen());
	}

	[Fact]
	public void Sms_CarriesPositionAndMapsLinkAndCopiesThem()
	{
		Start();
		Tap("SOS", "SMS med lokation");

		var printed = Printed();
		Assert.Contains($"launcher: opens sms:?body=\"Min lokation\nLatitude: 55.6761235, Longitude: 12.568337\n\n{MapsLink}\n\"", printed);
		Assert.Contains($"clipboard: Min lokation:\nLatitude: 55.6761235, Longitude: 12.568337\n\n{MapsLink}\n", printed);
	}

	[Fact]
	public void Mail_CarriesThePositionAndCopiesItWithTheMapsLink()
	{
		Start();
		Tap("SOS", "Mail med lokation");

		var printed = Printed();
		// The mail body carries the position but no maps link; only the clipboard copy has it.
		Assert.Contains("launcher: opens mailto:minven?subject=Min lokation er &body=Min lokation\nLatitude: 55.6761235, Longitude: 12.568337\n\n\n", printed);
		Assert.Contains($"clipboard: Min lokation:\nLatitude: 55.6761235, Longitude: 12.568337\n\n{MapsLink}\n", printed);
	}
}
