using System;
using System.Windows;

namespace ElvaVio.OfficeConnect.Clients
{
	/// <summary>
	/// Lets the user choose, add, remove and edit the stored connections of a log-on provider.
	/// </summary>
	public partial class ManageConnectionsWindow : Window
	{
		private readonly ManageConnectionsViewModel model;

		public ManageConnectionsWindow(ManageConnectionsViewModel model)
		{
			this.model = model ?? throw new ArgumentNullException(nameof(model));

			this.InitializeComponent();

			this.DataContext = model;
		}

		private void AddClick(object sender, RoutedEventArgs e)
		{
			this.model.AddConnection();
		}

		private void RemoveClick(object sender, RoutedEventArgs e)
		{
			this.model.RemoveConnection();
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
