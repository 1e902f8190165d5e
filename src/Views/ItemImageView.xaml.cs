/*
 * Shows an item's image, loaded from a file path, with the item's name above or beside it. Tapping
 * close removes the view from its parent Grid, so the view must sit directly in a Grid.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FusionClientApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ItemImageView : ContentView
	{
		public ItemImageView()
		{
			InitializeComponent();
		}

		public ItemImageView(string orderItemImage,string itemName)
		{
			try
			{
				InitializeComponent();
				lblItemName.Text = itemName;
				// FromFile takes a local file path, not a URL.
				imgOrderItem.Source = ImageSource.FromFile(orderItemImage);
			}

			catch (Exception ex)
			{
				throw ex;
			}
		}

		private void OnTappedClose(object sender, System.EventArgs e)
		{
			try
			{
				CloseGrid();
			}

			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Removing the view from the Grid's Children is what closes it.
		/// </summary>
		private void CloseGrid()
		{
			(this.Parent as Grid).Children.Remove(this);
		}
	}
}
