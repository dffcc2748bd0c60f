/*
 * Sets up the application: the constructor loads the resources declared in its XAML, then
 * CreateWindow gives the platform one window hosting a new shell.
 */
using System.Diagnostics.CodeAnalysis;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;

namespace WelvoBex {
	public partial class App : global::Microsoft.Maui.Controls.Application {
		
		public App() { InitializeComponent(); }
		
		protected override global::Microsoft.Maui.Controls.Window CreateWindow(global::Microsoft.Maui.IActivationState activationState)
		{
			return new global::Microsoft.Maui.Controls.Window(new global::WelvoBex.AppShell())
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
