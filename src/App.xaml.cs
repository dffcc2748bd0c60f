/*
 * Sets up the application: the constructor loads the resources declared in its XAML, then
 * CreateWindow gives the platform one window hosting a new shell.
 */
namespace WelvoBex {
	public partial class App : Application {
		
		public App() { InitializeComponent(); }
		
		protected override Window CreateWindow(IActivationState activationState)
		{
			return new Window(new AppShell())
			{
				// Width and height fix the window's size, and X and Y place its top-left corner on
				// screen.
				Width = 400,
				Height = 850,
				X = 100,
				Y = 5,
			};
		}
	}
}
