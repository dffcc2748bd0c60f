/*
 * Stand-ins for the phone's devices and dialogs: GPS, launcher (dialer, SMS, mail, browser, store),
 * clipboard, app info, the permission prompt, named font sizes and alert dialogs. Each prints what
 * it does. They are plugged into Essentials through its internal SetDefault/SetCurrent hooks.
 */
using System.Reflection;
using HarmonyLib;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls.Internals;

namespace Phone;

static class Devices
{
	internal static Queue<(AlertArguments Arguments, TaskCompletionSource<bool> Answer)> Alerts { get; } = new();

	static Devices()
	{
		DependencyService.RegisterSingleton<IFontNamedSizeService>(new FontSizes());
		new Harmony("phone.permissions").Patch(
			typeof(Permissions.BasePlatformPermission).GetMethod(nameof(Permissions.BasePlatformPermission.RequestAsync)),
			prefix: new HarmonyMethod(typeof(Devices).GetMethod(nameof(PermissionPrompt), BindingFlags.Static | BindingFlags.NonPublic)));
	}

	static bool denied;

	public static void Plug(Location? position, bool locationDenied)
	{
		Alerts.Clear();
		denied = locationDenied;
		SetDefault(typeof(Geolocation), new Gps(position));
		SetDefault(typeof(Launcher), new LauncherStandIn());
		SetDefault(typeof(Clipboard), new ClipboardStandIn());
		typeof(AppInfo).GetMethod("SetCurrent", BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, [new AppInfoStandIn()]);
	}

	static void SetDefault(Type type, object device) =>
		type.GetMethod("SetDefault", BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, [device]);

	/// <summary>The permission prompt: prints what is asked, and the user allows it unless the phone started with location denied.</summary>
	static bool PermissionPrompt(Permissions.BasePermission __instance, ref Task<PermissionStatus> __result)
	{
		Console.WriteLine($"permission: {__instance.GetType().Name} asked, {(denied ? "denied" : "granted")}");
		__result = Answered();
		return false;
	}

	/// <summary>Answered after the prompt, on a later turn of the UI thread, as on a phone.</summary>
	static async Task<PermissionStatus> Answered()
	{
		await Task.Yield();
		return denied ? PermissionStatus.Denied : PermissionStatus.Granted;
	}

	/// <summary>An alert dialog: it stays up until an input line gives its accept or cancel text.</summary>
	internal static Task<bool> Alert(Page page, AlertArguments arguments)
	{
		var answer = new TaskCompletionSource<bool>();
		Alerts.Enqueue((arguments, answer));
		return answer.Task;
	}

	internal static void Answer(string line)
	{
		var (arguments, answer) = Alerts.Peek();
		if (line != arguments.Accept && line != arguments.Cancel)
		{
			Console.WriteLine("nothing visible matches: " + line);
			return;
		}
		Alerts.Dequeue();
		answer.SetResult(line == arguments.Accept);
	}

	/// <summary>The GPS: location is on when the phone has a position, and a fix arrives later; without the permission a request fails.</summary>
	class Gps(Location? position) : IGeolocation
	{
		public bool IsEnabled => position != null;

		public async Task<Location?> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
		{
			Console.WriteLine($"gps: {request.DesiredAccuracy} fix requested");
			await Task.Yield();
			if (denied)
			{
				Console.WriteLine("gps: permission denied, request fails");
				throw new PermissionException("LocationWhenInUse permission was not granted: Denied");
			}
			if (cancelToken.IsCancellationRequested)
			{
				Console.WriteLine("gps: request cancelled, no fix");
				return null;
			}
			Console.WriteLine($"gps: fix {position!.Latitude}, {position.Longitude}");
			return new Location(position.Latitude, position.Longitude);
		}

		public bool IsListeningForeground => false;
		public event EventHandler<GeolocationLocationChangedEventArgs>? LocationChanged { add { } remove { } }
		public event EventHandler<GeolocationListeningFailedEventArgs>? ListeningFailed { add { } remove { } }
		public Task<Location?> GetLastKnownLocationAsync() => throw new NotImplementedException();
		public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => throw new NotImplementedException();
		public void StopListeningForeground() => throw new NotImplementedException();
	}

	/// <summary>The launcher: hands a URI to the dialer, messages, mail, maps or store app.</summary>
	class LauncherStandIn : ILauncher
	{
		public Task<bool> OpenAsync(Uri uri)
		{
			Console.WriteLine("launcher: opens " + uri.OriginalString);
			return Task.FromResult(true);
		}

		public Task<bool> CanOpenAsync(Uri uri) => throw new NotImplementedException();
		public Task<bool> OpenAsync(OpenFileRequest request) => throw new NotImplementedException();
		public Task<bool> TryOpenAsync(Uri uri) => throw new NotImplementedException();
	}

	/// <summary>The clipboard: keeps the text it is given.</summary>
	class ClipboardStandIn : IClipboard
	{
		string? text;

		public Task SetTextAsync(string? text)
		{
			Console.WriteLine("clipboard: " + text);
			this.text = text;
			return Task.CompletedTask;
		}

		public bool HasText => text != null;
		public event EventHandler<EventArgs> ClipboardContentChanged { add { } remove { } }
		public Task<string?> GetTextAsync() => Task.FromResult(text);
	}

	/// <summary>The installed app's name and version, as its project file declares them.</summary>
	class AppInfoStandIn : IAppInfo
	{
		static string Declared(string key) =>
			typeof(WelvoBex.App).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == key).Value!;

		public string Name => Declared("ApplicationTitle");
		public string PackageName => Declared("ApplicationId");
		public string VersionString => Declared("ApplicationDisplayVersion");
		public string BuildString => Declared("ApplicationVersion");
		public Version Version => throw new NotImplementedException();
		public AppTheme RequestedTheme => AppTheme.Unspecified;
		public AppPackagingModel PackagingModel => throw new NotImplementedException();
		public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
		public void ShowSettingsUI() => throw new NotImplementedException();
	}

	/// <summary>Named font sizes; the stand-in draws nothing, so one size serves all.</summary>
	class FontSizes : IFontNamedSizeService
	{
		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
	}
}
