using Phone;

// The phone stand-in holds static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelvoBex.Tests;

/// <summary>Starts the app on the phone stand-in, as its start command does, and reads what it prints.</summary>
public abstract class PhoneTest : IDisposable
{
	protected const string Dmi = "https://www.dmi.dk/#radar";
	protected const string MapsLink = "https://maps.google.com/?q=55.6761235,12.568337";

	readonly TextWriter console = Console.Out;
	readonly StringWriter printed = new();

	protected PhoneTest() => Console.SetOut(printed);

	public void Dispose() => Console.SetOut(console);

	protected static void Start(bool locationOn = true, bool locationDenied = false) =>
		Host.Start(locationOn ? new Location(55.676123456, 12.568337) : null, locationDenied);

	protected static void Tap(params string[] lines)
	{
		foreach (var line in lines)
		{
			Host.Input(line);
		}
	}

	protected static string Shown => Host.Web.Url!;

	/// <summary>What the phone printed since the last call.</summary>
	protected string Printed()
	{
		var text = printed.ToString();
		printed.GetStringBuilder().Clear();
		return text;
	}
}
