using FusionClientApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FusionClientApp.Views
{
    public partial class DetailsNoteView : ContentView
	{
        /// <summary>
        /// Static, so every instance shares one value, and accepting an empty note leaves the
        /// previous note in place.
        /// </summary>
        public static string noteToSave { get; set; }
        public DetailsNoteView ()
		{
			InitializeComponent ();
		}

        private void CloseGrid()
        {
            // The view must sit directly inside a Grid; any other parent makes this cast throw.
            Grid grid = (Grid)this.Parent;
            grid.Children.Remove(this);
        }

        private void btnAccept_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(txtNote.Text))
                {
                    noteToSave = txtNote.Text;
                }
                // Unfocus before removal so the keyboard hides.
                txtNote.Unfocus();
                CloseGrid();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        private void btnCancel_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                txtNote.Unfocus();
                CloseGrid();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }
    }
}
