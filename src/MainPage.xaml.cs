/*
 * Hosts the app's single screen: a WebView showing the chosen map page, a picker that switches
 * maps, and an SOS overlay that dials numbers and shares the position. A picker choice goes to
 * onMapSelect, which refreshes the location and calls one per-map handler; that handler steps the
 * WebView back and sets its Source. Every WebView navigation then passes through
 * MyWebView_Navigating, which refreshes the location again and hands non-web schemes and some
 * hosts to the operating system's launcher. GetCurrentLocation fills the shared strings myLocation
 * and mapLocation. The SMS, mail, clipboard and Google options read those strings, so they show
 * the not-found text until a first fix succeeds.
 */
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using static Microsoft.Maui.ApplicationModel.Permissions;
using System.Threading.Tasks;
using System.Globalization;


namespace WelvoBex;

public partial class MainPage : ContentPage
{

    #region Privat variable
    /// <summary>
    /// Set by an FCOO handler when the user switches from one FCOO map to another; onMapSelect then
    /// reselects the same item, and that second pass loads the new map.
    /// </summary>
    bool igen = false;
    private string infoUri = "https://boatweather.example/info";
    private string aboutUri = "https://boatweather.example/about";
    private string mapwaitUri = "https://boatweather.example/MapWait.html";
    private string dmiRadarUri = "https://www.dmi.dk/#radar";

    private string yrUri = "https://www.yr.no/nb/kart/vind";
    private string nautiskUri = "https://nautiskinformation.soefartsstyrelsen.dk/index.html#/messages/map";
    private string lastUrl = "";
    private string dsrsUrl = "https://dsrs.dk/stationer";
    private string oldMapUrl = "";
    /// <summary>
    /// Name of the last map chosen in the picker; Reload and Return never overwrite it, and the
    /// FCOO handlers compare against it.
    /// </summary>
    private string oldSelectedMap = "";
    /// <summary>
    /// Readable position text shown on the SOS screen and used in the SMS, the mail and the
    /// clipboard; it keeps this not-found text until GetCurrentLocation gets a fix.
    /// </summary>
    private string myLocation = "lokation ikke fundet";
    private string myLatitude = "";
    private string myLongitude = "";
    /// <summary>
    /// Maps query link for the last fix, or the not-found text before one; OnGoogleMaps passes it
    /// straight to the launcher.
    /// </summary>
    private string mapLocation = "lokation ikke fundet";
    private string SpecLocation = "lokation ikke fundet";

    /// <summary>
    /// Shared base for every FCOO link; the properties below each append an overlays list to it, so
    /// a change to the domain or zoom here affects all FCOO choices.
    /// </summary>
    private string FCOOLink { get { return "https://app.fcoo.dk/ifm-maps/index.html#domain=denmark&zoom=7"; } }
    private string FcooLinkVindStrømBølger { get { return FCOOLink + "&overlays=Short%20range%20forecasts.wind%252CShort%20range%20forecasts.waveheight%252CShort%20range%20forecasts.wavedirection%252CShort%20range%20forecasts.current_surface%252CNavigation%20and%20Safety.Firing%20Areas%20and%20Warnings"; } }
    /// <summary>
    /// Same overlays as the wind, current and wave link, plus navigational warnings.
    /// </summary>
    private string FcooLinkVejrSkydAdvarsler { get { return FCOOLink + "&overlays=Short%20range%20forecasts.wind%252CShort%20range%20forecasts.waveheight%252CShort%20range%20forecasts.wavedirection%252CShort%20range%20forecasts.current_surface%252CNavigation%20and%20Safety.Navigational%20Warnings%252CNavigation%20and%20Safety.Firing%20Areas%20and%20Warnings"; } }
    private string FcooLinkVejrMLP { get { return FCOOLink + "&overlays=Medium%20range%20forecasts.wind%252CMedium%20range%20forecasts.waveheight%252CMedium%20range%20forecasts.wavedirection"; } }
    private string FcooLinkHavne { get { return FCOOLink + "&overlays=Harbors%20and%20Bridges.Commertial%20Ports%20and%20Marinas"; } }
    #endregion

    #region Konstruktør
    /// <summary>
    /// Setting SelectedItem to DMI moves the picker's index away from -1, which raises
    /// SelectedIndexChanged and runs onMapSelect, so the first map load comes from that handler.
    /// </summary>
    public MainPage()
    {
        InitializeComponent();
        MyWebView.IsVisible = false;
        Splasch.IsVisible = true;

        // The handlers are attached before the picker is set, so the first map navigation already
        // passes through MyWebView_Navigating.
        MyWebView.Navigated += MyWebView_Navigated;
        MyWebView.Navigating += MyWebView_Navigating;
        mapPicker.SelectedItem = "DMI";
        Splasch.IsVisible = false;
        MyWebView.IsVisible = true;
        
    }
    #endregion
     #region NavigationPage

    private async void OnBackButtonClicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    #endregion

    #region Location
    /// <summary>
    /// When location is reported as off, asks the user: Afbryd pops this page, Fortsæt just
    /// returns, and in both cases no position is fetched here. Otherwise the first fix is fetched
    /// so the shared location strings fill early.
    /// </summary>
    async protected override void OnAppearing()
    {
        base.OnAppearing();

        if (!Geolocation.IsEnabled)
        {
            bool answer = await DisplayAlertAsync("Location problem", "Du skal give lov til Location" + Environment.NewLine
                                        + "mens appen kører" + Environment.NewLine, "Fortsæt", "Afbryd");
            if (!answer)
            {
                await Navigation.PopAsync(); // avslutter hvis man ikke siger OK
            }
            return; // kan ikke fungere kun fordi "Location" ikke er tændt eller IOS/Android version er for gammel

        }

        await GetCurrentLocation();

    }

    #region Test af url
    private async void MyWebView_Navigating(object sender, WebNavigatingEventArgs e)
    {
        // Empty URLs and any URL containing appdir/ return before the location refresh and before
        // the visibility reset at the end.
        if (e.Url == "" || -1 < e.Url.IndexOf("appdir/"))
        {
            return;
        }

        // The routing below runs only after this refresh finishes, which can take up to the
        // ten-second timeout set in GetCurrentLocation.
        await GetCurrentLocation();

        // Intent and market links: the WebView steps back one page, or loads the DMI radar page
        // when it has no history, and the link goes to the launcher; launcher failures are
        // ignored.
        if (e.Url.StartsWith("intent://"))
        {
            if (MyWebView.CanGoBack)
            {
                MyWebView.GoBack();
            }
            else
            {
                MyWebView.Source = dmiRadarUri;
            }
            try
                { 
                await Launcher.OpenAsync(e.Url);
            }
            catch
            {
            }

        }
        else if (e.Url.StartsWith("market://"))
        {
            if (MyWebView.CanGoBack)
            {
                MyWebView.GoBack();
            }
            else
            {
                MyWebView.Source = dmiRadarUri;
            }
            try
            { 
                await Launcher.OpenAsync(e.Url);
            }
            catch
            {
            }

        }

        else if (e.Url.StartsWith("https://www.dmi.dk")) //ok
        {
        }
        else if (e.Url.StartsWith("https://nautiskinformation.soefartsstyrelsen.dk")) //ok
        {
        }
        else if (e.Url.StartsWith("https://maps.google.com/?q=")) // Fra SOS - ok men lidt naiv
        {
        }
        else if (e.Url.StartsWith("https://www.google.com/maps"))
        {
        }
        else if (e.Url.StartsWith("https://app.fcoo.dk/"))
        {
        }
        else if (e.Url.StartsWith("https://boatweather.example")) //ok
        {
        }
        else if (e.Url.StartsWith("https://www.danskehavnelods.dk/")) //ok
        {
            // This host keeps loading in the WebView and is also opened by the launcher; the call
            // has no try, so an exception here skips the visibility reset below.
            await Launcher.OpenAsync(e.Url);
        }
        else if (e.Url.StartsWith("https://dsrs.dk"))
        {
        }
        else if (e.Url.StartsWith("https://onelink.to/"))
        {
        }
        else if (e.Url.StartsWith("https://play.google.com/"))
        {
            // App store pages step back when there is history, but load nothing else when there is
            // none, then open in the launcher.
            if (MyWebView.CanGoBack)
            {
                MyWebView.GoBack();
            }
            try
            { 
                await Launcher.OpenAsync(e.Url);
            }
            catch
            {
            }

        }
        else if (e.Url.StartsWith("https://apps.apple.com/"))
        {
            if (MyWebView.CanGoBack)
            {
                MyWebView.GoBack();
            }
            try
            { 
                await Launcher.OpenAsync(e.Url);
            }
            catch
            {
            }

        }
        else if (!e.Url.StartsWith("http://") && !e.Url.StartsWith("https://"))
        {
            // Any other scheme that is not http or https, for example tel: or mailto:, is handled
            // like an intent link: step back or load the radar page, then launch.
            if (MyWebView.CanGoBack)
            {
                MyWebView.GoBack();
            }
            else
            {
                MyWebView.Source = dmiRadarUri;
            }

            try
            {
                await Launcher.OpenAsync(e.Url);
            }
            catch
            {
                Splasch.IsVisible = false;
                MyWebView.IsVisible = true;
            }
        }
        else
        {
            Splasch.IsVisible = false;
            MyWebView.IsVisible = true;
        }
        // Every URL that gets past the early return reaches this point, so the splash is hidden
        // and the WebView is shown whichever branch ran.
        Splasch.IsVisible = false;
        MyWebView.IsVisible = true;
    }

    #endregion

    private async void MyWebView_Navigated(object sender, WebNavigatedEventArgs e)
    {
    }

    /// <summary>
    /// Asks for when-in-use permission, refreshes the fix and writes myLocation onto the
    /// LocationText button. The method is async void, so callers that don't await it, such as the
    /// dial handlers, open the dialer while this still runs.
    /// </summary>
    private async void ShowLocationText()
    {
        await Permissions.RequestAsync<LocationWhenInUse>();
        await GetCurrentLocation();
        LocationText.Text = myLocation;
    }

    private async void OnCall112(object sender, EventArgs e)
    {
        ShowLocationText();
        await Launcher.OpenAsync("tel:112");
    }

    private async void OnCallKystredningen(object sender, EventArgs e)
    {
        ShowLocationText();
        await Launcher.OpenAsync("tel:72840000");
    }

    /// <summary>
    /// Loads the stations page into the WebView and closes the SOS overlay.
    /// </summary>
    private async void OnCallDSRS(object sender, EventArgs e)
    {
        ShowLocationText();
        MyWebView.Source = dsrsUrl;
        SOSscreen.IsVisible = false;
        OnReturn2Map(sender, e);
    }

    /// <summary>
    /// Loads the stations page behind the overlay and opens the app's store page in the launcher;
    /// the overlay stays visible.
    /// </summary>
    private async void OnDSRSapp(object sender, EventArgs e)
    {
        ShowLocationText();
        MyWebView.Source = dsrsUrl;
        try
        {
            await Launcher.OpenAsync("https://play.google.com/store/apps/details?id=dk.dsrs.soassistancen");
        }
        catch
        {
        }
    }

    #endregion

    #region OnCommands events (som fx i en WebView eller som menu)

    private async void OnSendSMS(object sender, EventArgs e)
    {
        // Opens the messaging app with the position text and the map link as the body; the same
        // text also goes to the clipboard so it can be pasted elsewhere.
        await Launcher.OpenAsync("sms:?body=\"Min lokation\n" + myLocation + "\n\n" + mapLocation + "\n\"");
        // kopiere til udklipsholder
        await Clipboard.Default.SetTextAsync("Min lokation:\n" + myLocation + "\n\n" + mapLocation + "\n");
    }

    /// <summary>
    /// The mail body carries only myLocation, while the clipboard copy below also carries the map
    /// link.
    /// </summary>
    private async void OnSendMail(object sender, EventArgs e)
    {
        string mailtxt = "Min lokation\n" + myLocation + "\n\n";
        await Launcher.OpenAsync("mailto:minven?subject=Min lokation er &body=" + mailtxt);
        // kopiere til udklipsholder
        await Clipboard.Default.SetTextAsync("Min lokation:\n" + myLocation + "\n\n" + mapLocation + "\n");
    }

    private async void OnLocationText(object sender, EventArgs e)
    {
        ShowLocationText();
    }

    private async void OnReturn2Map(object sender, EventArgs e)
    {
        SOSscreen.IsVisible = false;
    }

    /// <summary>
    /// Gets a fresh fix before showing the overlay; ShowLocationText then asks for permission again
    /// and fetches a second fix for the button text.
    /// </summary>
    private async void OnSOS(object sender, EventArgs e)
    {
        await Permissions.RequestAsync<LocationWhenInUse>();
        await GetCurrentLocation();
        mapOptions.IsVisible = false;
        SOSscreen.IsVisible = true;
        ShowLocationText();
    }

    private async void OnINFO(object sender, EventArgs e)
    {
        MyWebView.Source = infoUri;
    }

    /// <summary>
    /// Shows the app's name and version; Mere om Appen loads the about page, while Retur leaves the
    /// current page as it is.
    /// </summary>
    private async void OnAbout(object sender, EventArgs e)
    {
        string name = AppInfo.Current.Name;
        string version = AppInfo.Current.VersionString;

        bool answer = await DisplayAlertAsync("Om appen", "Navn: " + name + Environment.NewLine
                                    + "Version: " + version + Environment.NewLine
                                    , "Mere om Appen", "Retur");
        if (!answer)
        {
            return;
        }
        MyWebView.Source = aboutUri;
    }

    #endregion

    #region OnClick events
    /// <summary>
    /// Steps the WebView back one page when it has history; the map handlers also reach this
    /// through backButton.SendClicked.
    /// </summary>
    private async void OnBack(object sender, EventArgs e)
    {
        if (MyWebView.CanGoBack)
        {
            MyWebView.GoBack();
        }
    }


    /// <summary>
    /// Steps back up to three times and checks CanGoBack before each step, so with one page of
    /// history only one step is taken.
    /// </summary>
    private void goBack()
    {
        for (int i = 3; 0 < i; i--)
        {
            if (MyWebView.CanGoBack)
            {
                MyWebView.GoBack();
            }
        }
    }

    /// <summary>
    /// goBack plus the simulated back click give up to four back steps before the radar page is
    /// set.
    /// </summary>
    private void OnDMI(object sender, EventArgs e)
    {
        goBack();
        backButton.SendClicked();
        MyWebView.Source = dmiRadarUri;
    }

    /// <summary>
    /// When switching from another FCOO map, nothing loads here; the handler sets igen and steps
    /// back, and onMapSelect's reselect then finds FCOO in oldSelectedMap and sets the wind,
    /// current and wave link.
    /// </summary>
    private async void OnFCOO(object sender, EventArgs e)
    {
        goBack();
        if ((oldSelectedMap == "NAU FCOO") || (oldSelectedMap == "Havne FCOO") || (oldSelectedMap == "MLP FCOO"))
        {
            igen = true;
            backButton.SendClicked();
        }
        else
        {
            MyWebView.Source = FcooLinkVindStrømBølger;
        }
    }

    /// <summary>
    /// Same two-pass rule as OnFCOO, using this map's link and the other three FCOO names.
    /// </summary>
    private async void OnFCOOnau(object sender, EventArgs e)
    {
        goBack();
        if ((oldSelectedMap == "FCOO") || (oldSelectedMap == "Havne FCOO") || (oldSelectedMap == "MLP FCOO"))
        {
            igen = true;
            backButton.SendClicked();
        }
        else
        {
            MyWebView.Source = FcooLinkVejrSkydAdvarsler;
        }
    }

    private async void OnFCOOmlp(object sender, EventArgs e)
    {
        goBack();
        if ((oldSelectedMap == "FCOO") || (oldSelectedMap == "Havne FCOO") || (oldSelectedMap == "NAU FCOO"))
        {
            igen = true;
            backButton.SendClicked();
        }
        else
        {
            MyWebView.Source = FcooLinkVejrMLP;
        }
    }

    private async void OnFCOOhavne(object sender, EventArgs e)
    {
        goBack();
        if ((oldSelectedMap == "FCOO") || (oldSelectedMap == "NAU FCOO") || (oldSelectedMap == "MLP FCOO"))
        {
            igen = true;
            backButton.SendClicked();
        }
        else
        {
            MyWebView.Source = FcooLinkHavne;
        }
    }

    private async void OnNAU(object sender, EventArgs e)
    {
        goBack();
        backButton.SendClicked();
        MyWebView.Source = nautiskUri;
    }

    private async void OnYR(object sender, EventArgs e)
    {
        goBack();
        backButton.SendClicked();
        MyWebView.Source = yrUri;
    }

    /// <summary>
    /// Opens mapLocation outside the app, with no back click; before the first fix it passes the
    /// not-found text, which the launcher refuses, and that failure is ignored.
    /// </summary>
    private async void OnGoogleMaps(object sender, EventArgs e)
    {
        goBack();
        try
        {
            await Launcher.OpenAsync(mapLocation);
        }
        catch
        {
        }
    }

    private async void OnMapReload(object sender, EventArgs e)
    {
        MyWebView.Reload();
    }

    #region Map Picker
    /// <summary>
    /// Shows the picker panel and focuses the picker; onMapSelect hides the panel again, and so
    /// does losing focus.
    /// </summary>
    private async void onShowMapSelect(object? sender, EventArgs e)
    {
        mapOptions.IsVisible = true;
        mapPicker.Focus();
        Splasch.IsVisible = false;
        MyWebView.IsVisible = true;
    }



    private async void onMapSelect(object sender, EventArgs e)
    {
        // Setting SelectedIndex to -1 at the end of this handler raises the event again, and this
        // guard ends that second call.
        if (mapPicker.SelectedIndex < 0)
        {
            return;
        }

        await Permissions.RequestAsync<LocationWhenInUse>();
        await GetCurrentLocation();



        // Dispatch goes by item text, so these strings must match the picker items exactly; Return
        // matches none of them and only closes the panel.
        if (mapPicker.SelectedItem.ToString() == "DMI")
        {
            OnDMI(sender, e);
        }
        else if (mapPicker.SelectedItem.ToString() == "FCOO")
        {
            OnFCOO(sender, e);
        }
        else if (mapPicker.SelectedItem.ToString() == "NAU FCOO")
        {
            OnFCOOnau(sender, e);
        }
        else if (mapPicker.SelectedItem.ToString() == "Havne FCOO")
        {
            OnFCOOhavne(sender, e);
        }
        else if (mapPicker.SelectedItem.ToString() == "NAUTIC")
        {
            OnNAU(sender, e);
        }
        else if (mapPicker.SelectedItem.ToString() == "MLP FCOO")
        {
            OnFCOOmlp(sender, e);
        }
        else if (mapPicker.SelectedItem.ToString() == "YR")
        {
            OnYR(sender, e);
        }
        else if (mapPicker.SelectedItem.ToString() == "Google")
        {
            OnGoogleMaps(sender, e);
        }
        else if (mapPicker.SelectedItem.ToString() == "Reload")
        {
            OnMapReload(sender, e);
        }



        // Reload and Return keep the previous name, so a later FCOO switch still compares against
        // the last real map.
        if ((mapPicker.SelectedItem.ToString() != "Reload") && (mapPicker.SelectedItem.ToString() != "Return"))
        {
            oldSelectedMap = mapPicker.SelectedItem.ToString();
        }

        // Clearing the index lets the same item be picked again, because the event fires only when
        // the index changes.
        mapPicker.SelectedIndex = -1;

        // Example: FCOO is shown and the user picks NAU FCOO. OnFCOOnau sees FCOO, sets igen and
        // steps back, and oldSelectedMap becomes NAU FCOO. Here the item is reselected, and the
        // nested call finds NAU FCOO and loads its link. That call awaits the location refresh
        // before dispatching, so igen is already false when it runs.
        if (igen)
        {
            mapPicker.SelectedItem = oldSelectedMap;
            igen = false;
        }

        mapOptions.IsVisible = false;
    }

    private async void onMapPickerFocus(object? sender, EventArgs e)
    {
    }


    /// <summary>
    /// Hides the panel whenever it loses focus, even when nothing was chosen.
    /// </summary>
    private async void onMapPickerUnfocus(object? sender, EventArgs e)
    {
        mapOptions.IsVisible = false;
    }

    #endregion
    #endregion


    /* Location */

    #region Location

    CancellationTokenSource _cancelTokenSource;
    /// <summary>
    /// True only while the try block of GetCurrentLocation runs; CancelRequest uses it to act only
    /// on an active request.
    /// </summary>
    bool _isCheckingLocation;
    Location lastLocation;
    Location location;

    /// <summary>
    /// With location off, repeats OnAppearing's prompt and returns without a fix. Otherwise
    /// requests a medium-accuracy fix with a ten-second timeout. A failed request (permission
    /// denied, no location service) is ignored and keeps the previous fix; finally resets the flag.
    /// </summary>
    public async Task GetCurrentLocation()
    {
        if (!Geolocation.IsEnabled)
        {
            bool answer = await DisplayAlertAsync("Location problem", "Du skal give lov til Location" + Environment.NewLine
                                        + "mens appen kører" + Environment.NewLine, "Fortsæt", "Afbryd");
            if (!answer)
            {
                await Navigation.PopAsync(); // avslutter hvis man ikke siger OK
            }
            return; // kan ikke fungere kun fordi "Location" ikke er tændt eller IOS/Android version er for gammel

        }
        try
        {
            _isCheckingLocation = true;
            GeolocationRequest request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));
            // A new token source is made for each call, so CancelRequest affects only the latest
            // request.
            _cancelTokenSource = new CancellationTokenSource();

            // ændring til IOS
            if (location != null)
            {
                // Before the new request, the previous fix is written into the strings unrounded,
                // with dots as decimal separators; the block below overwrites them once the new fix
                // arrives.
                mapLocation = "https://maps.google.com/?q=" + location.Latitude.ToString(CultureInfo.InvariantCulture) + "," + location.Longitude.ToString(CultureInfo.InvariantCulture);
                myLocation = FormattableString.Invariant($"Latitude: {location.Latitude}, Longitude: {location.Longitude}");
            }



            lastLocation = location;
            location = await Geolocation.Default.GetLocationAsync(request, _cancelTokenSource.Token);
            if (location != null)
            {
                // Rounds to seven decimals and turns a decimal comma into a dot. Example: under a
                // comma culture, 55.676123456 formats as 55,6761235, which would clash with the
                // comma between latitude and longitude in the link; the result here is 55.6761235.
                var l1 = Math.Round(location.Latitude, 7).ToString().Replace(",", ".");
                var l2 = Math.Round(location.Longitude, 7).ToString().Replace(",", ".");
                myLocation = "Latitude: " + l1 + ", Longitude: " + l2;
                myLatitude = "Lat:" + l1;
                myLongitude = "Lon:" + l2;
                mapLocation = "https://maps.google.com/?q=" + l1 + "," + l2;
                // Puts the same rounded coordinates into a maps link with a fixed zoom of 13.
                SpecLocation = "https://www.google.com/maps/@" + l1 + "," + l2 + ",13z/data=!4m2!6m1!1s1_g-62OxKV4HdvmR9J0dQyh06kWb950c!5m1!1e4?entry=ttu&g_ep=EgoyMDI2MDMxOC4xIKXMDSoASAFQAw%3D%3D";
            }


        }
        catch
        {
        }
        finally
        {
            _isCheckingLocation = false;
        }
    }
    #endregion


    /// <summary>
    /// Cancels only while a request is running and has not already been cancelled; the pending
    /// GetLocationAsync receives the cancellation through its token.
    /// </summary>
    public void CancelRequest()
    {
        if (_isCheckingLocation && _cancelTokenSource != null && !_cancelTokenSource.IsCancellationRequested)
        {
            _cancelTokenSource.Cancel();
        }
    }
}
