/*
 * The constructor loads the shell's XAML, which gives it its title and creates the main page on
 * demand under the route MainPage.
 */
namespace WelvoBex {
	public partial class AppShell : Shell {
		
		public AppShell() { InitializeComponent(); }
	}
}
