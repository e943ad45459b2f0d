using System;
using System.Windows;

namespace ElvaVio.OfficeConnect.Clients
{
	/// <summary>
	/// Lets the user edit the connection properties that a log-on provider shares between all connections.
	/// </summary>
	public partial class ManageCommonConnectionPropertiesWindow : Window
	{
		private readonly ManageCommonConnectionPropertiesViewModel model;

		public ManageCommonConnectionPropertiesWindow(ManageCommonConnectionPropertiesViewModel model)
		{
			this.model = model ?? throw new ArgumentNullException(nameof(model));

			this.InitializeComponent();

			this.DataContext = model;
		}

		private void OkClick(object sender, RoutedEventArgs e)
		{
			if (this.model.Save())
			{
				this.DialogResult = true;
			}
		}
	}
}
