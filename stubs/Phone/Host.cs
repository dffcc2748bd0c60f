/*
 * Stand-in for the phone's platform layer: builds the app through MauiProgram as a platform does,
 * gives the window and its pages stand-in handlers, runs every continuation on one UI thread,
 * and turns input lines into taps, picks, link taps and alert answers.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using WelvoBex;

namespace Phone;

public static class Host
{
	static UiThread ui = new();

	public static MainPage Page { get; private set; } = null!;

	public static WebViewStandIn Web { get; private set; } = null!;

	/// <summary>Starts the app as the platform does; without a position, location is off.</summary>
	public static void Start(Location? position, bool locationDenied = false)
	{
		ui = new UiThread();
		SynchronizationContext.SetSynchronizationContext(ui);
		Devices.Plug(position, locationDenied);
		Run(() =>
		{
			var app = MauiProgram.CreateMauiApp();
			var context = new MauiContext(new Services(app.Services));
			var window = (Window)app.Services.GetRequiredService<IApplication>().CreateWindow(new ActivationState(context));
			window.Handler = new ElementStandIn(context);
			var shell = (Shell)window.Page!;
			shell.Handler = new ViewStandIn(context);
			Console.WriteLine($"window: {((ITitledElement)window).Title}, {window.Width}x{window.Height} at {window.X},{window.Y}");
			Page = (MainPage)((IShellContentController)shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
			Page.Handler = new ViewStandIn(context);
			Web = new WebViewStandIn(context);
			Page.GetVisualTreeDescendants().OfType<WebView>().Single().Handler = Web;
			shell.SendAppearing();
		});
		Console.WriteLine(Screen());
	}

	/// <summary>One input line, as a person gives it; then the screen once all has settled.</summary>
	public static void Input(string line)
	{
		Run(() => Act(line));
		Console.WriteLine(Screen());
	}

	/// <summary>Acts on one input line, without waiting for what it starts.</summary>
	public static void Act(string line)
	{
		if (Devices.Alerts.Count > 0)
		{
			Devices.Answer(line);
			return;
		}
		var button = Visible<Button>(Page).FirstOrDefault(b => b.Text == line);
		var picker = Visible<Picker>(Page).FirstOrDefault(p => p.Items.Contains(line));
		if (button != null)
		{
			button.SendClicked();
		}
		else if (picker != null)
		{
			picker.SelectedItem = line;
		}
		else if (Web.Url != null && Uri.TryCreate(line, UriKind.Absolute, out _))
		{
			Web.LoadUrl(line);
		}
		else
		{
			Console.WriteLine("nothing visible matches: " + line);
		}
	}

	public static string Screen()
	{
		if (Devices.Alerts.Count > 0)
		{
			var alert = Devices.Alerts.Peek().Arguments;
			return $"screen: alert {alert.Title}: {alert.Message.ReplaceLineEndings(" ").Trim()} [{alert.Accept}] [{alert.Cancel}]";
		}
		var controls = Visible<View>(Page).Select(v => v switch
		{
			Button b => $"[{b.Text}]",
			Picker p => $"{p.Title}: {string.Join(" | ", p.Items)}",
			_ => null,
		}).OfType<string>();
		return $"screen: {Web.Url}{Environment.NewLine}  {string.Join(" ", controls)}";
	}

	static IEnumerable<T> Visible<T>(Element element) where T : VisualElement
	{
		if (element is VisualElement { IsVisible: false })
		{
			return [];
		}
		var children = ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>().SelectMany(Visible<T>);
		return element is T self ? children.Prepend(self) : children;
	}

	/// <summary>Runs an action on the UI thread, then everything it leaves queued there.</summary>
	public static void Run(Action action)
	{
		ui.Post(_ => action(), null);
		ui.RunUntilIdle();
	}

	/// <summary>The phone's one UI thread: every post is queued and run in order.</summary>
	class UiThread : SynchronizationContext
	{
		readonly Queue<(SendOrPostCallback Callback, object? State)> queue = new();

		public override void Post(SendOrPostCallback d, object? state)
		{
			lock (queue)
			{
				queue.Enqueue((d, state));
			}
		}

		public void RunUntilIdle()
		{
			while (true)
			{
				(SendOrPostCallback Callback, object? State) next;
				lock (queue)
				{
					if (!queue.TryDequeue(out next))
					{
						return;
					}
				}
				next.Callback(next.State);
			}
		}
	}

	/// <summary>The app's services, plus the platform's alert dialog under its key.</summary>
	class Services(IServiceProvider app) : IKeyedServiceProvider
	{
		public object? GetService(Type serviceType) => app.GetService(serviceType);

		public object? GetKeyedService(Type serviceType, object? serviceKey) =>
			serviceKey as string == "Microsoft.Maui.Controls.DisplayAlert" && serviceType == typeof(Func<Page, AlertArguments, Task<bool>>)
				? new Func<Page, AlertArguments, Task<bool>>(Devices.Alert)
				: null;

		public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
			GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No {serviceType} under {serviceKey}");
	}
}
