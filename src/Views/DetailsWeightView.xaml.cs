using DeliveryBusiness;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FusionClientApp.Views
{
    public partial class DetailsWeightView : ContentView
    {
        /// <summary>
        /// Static, so the value outlives the view and is read by the page after the view is
        /// removed. Each view starts with none.
        /// </summary>
        public static decimal weightToSave {get;set;}

        public DetailsWeightView()
        {
            InitializeComponent();
            weightToSave = 0;
        }

        public DetailsWeightView(string itemType)
        {
            InitializeComponent();
            weightToSave = 0;
            // "D" gives the outbound wording; any other type, including null, gives inbound.
            lblText.Text = string.Format("Please enter the {0} weight:", itemType == "D" ? "outbound" : "inbound");
        }

        void CloseGrid()
        {
            ((Grid)Parent).Children.Remove(this);
        }

        void stackDoneTapped(object sender, EventArgs e)
        {
            try
            {
                decimal weight;
                // Text that is not a number, or is zero or negative, leaves weightToSave at
                // none; the view still closes.
                if (decimal.TryParse(txtWeight.Text,out weight) && weight > 0)
                {
                    weightToSave = weight;                    
                }

                txtWeight.Unfocus();
                // Removal must come after saving, because it raises the page's ChildRemoved
                // handler that reads weightToSave.
                CloseGrid();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
