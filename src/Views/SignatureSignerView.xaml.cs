/*
 * Collects a signer name in an overlay that removes itself from its parent Grid on accept or
 * cancel, handing an accepted name back through a static property.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FusionClientApp.Views
{
    public partial class SignatureSignerView : ContentView
    {
        /// <summary>
        /// Static, so one value is shared by all instances; cancel leaves the last accepted name in
        /// place.
        /// </summary>
        public static string SignerNameToUpdate { get; set; }
        public SignatureSignerView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Requires the view to sit directly in a Grid; any other parent fails the cast.
        /// </summary>
        private void CloseGrid()
        {
            ((Grid)Parent).Children.Remove(this);
        }
        private void btnAccept_Clicked(object sender, EventArgs e)
        {
            try
            {
                SignerNameToUpdate = txtSignerName.Text;
                CloseGrid();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void btnCancel_Clicked(object sender, EventArgs e)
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
    }
}
