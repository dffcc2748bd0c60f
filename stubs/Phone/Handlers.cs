/*
 * Stand-in for the phone's native views: handlers whose platform view is a plain object, and a
 * web view engine with a history and no network, which prints the URL that it shows.
 */
using Microsoft.Maui.Handlers;

namespace Phone;

/// <summary>The native window.</summary>
class ElementStandIn : ElementHandler<IElement, object>
{
	public ElementStandIn(IMauiContext context) : base(new PropertyMapper<IElement>()) => SetMauiContext(context);

	protected override object CreatePlatformElement() => new();
}

/// <summary>A native page.</summary>
class ViewStandIn : ViewHandler<IView, object>
{
	public ViewStandIn(IMauiContext context) : base(new PropertyMapper<IView>()) => SetMauiContext(context);

	protected override object CreatePlatformView() => new();
}

/// <summary>The phone's web view: every new page goes through IWebView.Navigating first.</summary>
public class WebViewStandIn : ViewHandler<IWebView, object>, IWebViewDelegate
{
	readonly List<string> history = [];
	int current = -1;

	public WebViewStandIn(IMauiContext context) : base(
		new PropertyMapper<IWebView> { ["Source"] = (handler, view) => view.Source?.Load((WebViewStandIn)handler) },
		new CommandMapper<IWebView> { ["GoBack"] = (handler, _, _) => ((WebViewStandIn)handler).GoBack(), ["Reload"] = (handler, _, _) => ((WebViewStandIn)handler).Reload() })
		=> SetMauiContext(context);

	public string? Url => current < 0 ? null : history[current];

	protected override object CreatePlatformView() => new();

	/// <summary>A new Source, or a link tapped in the shown page.</summary>
	public void LoadUrl(string? url)
	{
		if (VirtualView.Navigating(WebNavigationEvent.NewPage, url!))
		{
			return;
		}
		history.RemoveRange(current + 1, history.Count - current - 1);
		history.Add(url!);
		Show(history.Count - 1, "shows");
		VirtualView.Navigated(WebNavigationEvent.NewPage, url!, WebNavigationResult.Success);
	}

	public void LoadHtml(string? html, string? baseUrl) => throw new NotImplementedException();

	void GoBack()
	{
		if (current > 0)
		{
			Show(current - 1, "steps back to");
		}
	}

	void Reload() => Console.WriteLine("web view: reloads " + Url);

	void Show(int page, string what)
	{
		current = page;
		VirtualView.CanGoBack = current > 0;
		Console.WriteLine($"web view: {what} {Url}");
	}
}
