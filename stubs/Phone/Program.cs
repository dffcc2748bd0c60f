/*
 * Stand-in for the phone itself: starts the app the way the platform does, then reads one input
 * line at a time (a button's text, a picker item, a link, an alert answer) and prints the screen.
 * Usage: dotnet run --project stubs/Phone -- [--position LAT,LON] [--deny-location]
 */
using System.Globalization;

var at = Array.IndexOf(args, "--position");
Location? position = null;
if (at >= 0)
{
	var parts = args[at + 1].Split(',');
	position = new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
}

try
{
	Phone.Host.Start(position, args.Contains("--deny-location"));
	for (var line = Console.ReadLine(); line != null; line = Console.ReadLine())
	{
		Phone.Host.Input(line);
	}
	return 0;
}
catch (Exception ex)
{
	Console.WriteLine("crash: " + ex);
	return 1;
}
