/*
 * The constructor loads the shell's XAML, which gives it its title and creates the main page on
 * demand under the route MainPage.
 */
using System.Diagnostics.CodeAnalysis;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;

namespace WelvoBex {
	public partial class AppShell : global::Microsoft.Maui.Controls.Shell {
		
		public AppShell() { InitializeComponent(); }
	}
}
