using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace PdbSyncClientLib
{
    /************************************************************************
     * This class hosts a hidden window that we can interact with when      *
     * calling into API libraries.  Since the caller may be a command line  *
     * utility with no forms, we supply this class to host that instance.   *
     ************************************************************************/
    class ServerParentWPF : Window
	{
		/// <summary>
		/// The window is fully transparent but still a real window, so library calls needing an
		/// owner can use it.
		/// </summary>
		public ServerParentWPF()
		{
			InitializeComponent();
			
			// Opacity 0 only takes effect because AllowsTransparency is set, which also requires
			// WindowStyle None.
			this.Opacity = 0;
		}

		private void InitializeComponent()
		{
            // Start the settings of this window.
            this.AllowsTransparency = true;
            this.ResizeMode = ResizeMode.NoResize;
            this.ShowInTaskbar = false;
            this.SizeToContent = SizeToContent.WidthAndHeight;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.WindowStyle = WindowStyle.None;

            // Hook up all the necessary events.
            this.Loaded += this.Window_Loaded;
            this.Closed += this.Window_Closed;

            // Set up the provisional rendering of the content of this control...
            StackPanel lyContent = new StackPanel();
			((IAddChild)lyContent).AddChild(new TextBlock() { Text = "Server-side processing", Padding = new Thickness(10) } );

            this.AddChild(lyContent);
        }

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
		}

		private void Window_Closed(object sender, EventArgs e)
		{
		}
	}
}
