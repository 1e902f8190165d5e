using FusionClientApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FusionClientApp.Views
{
    public partial class DetailsNoteView : ContentView
	{
        /// <summary>
        /// Static, so the page reads it after the view is removed. Each view starts with no note,
        /// so cancelling or accepting an empty note sends nothing.
        /// </summary>
        public static string noteToSave { get; set; }
        public DetailsNoteView ()
		{
			InitializeComponent ();
			noteToSave = null;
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
