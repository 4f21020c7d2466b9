/*
 * Records in AnythingTouched whether the user changed the tracker ID, the clip-on check box or the
 * platform selection. The tracker box clamps input to -1 to 64, and the refresh button uses the
 * Settings object in the page's Tag.
 */
using System.Windows;
using System.Windows.Controls;

namespace RoomCalibration
{
    /// <summary>
    /// Interaction logic for PlanePage.xaml
    /// </summary>
    public partial class PlanePage : Page
    {
        public bool AnythingTouched = false;
        /// <summary>
        /// A value below -1 means no tracker text change has been seen yet. The first change only
        /// records its value, and later changes mark the page touched.
        /// </summary>
        int first_val=-2;

        public PlanePage()
        {
            InitializeComponent();
        }

        private void tbTrackerID_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = ((TextBox)sender);
            if (tb.Tag == null) tb.Tag = -1;
            int value = (int)tb.Tag;
            try
            {
                value = int.Parse(tb.Text);
                if (value < -1) value = -1;
                if (value > 64) value = 64;
                tb.Text = value.ToString();
                tb.Tag = value;
            }
            catch
            {
                tb.Text = value.ToString();
            }

            if (first_val < -1)
            {
                first_val = value;
            }
            else
            {
                // Called directly with null arguments, so that handler must not use them.
                chkClipon_Checked(null,null);
            }
        }

        private void chkClipon_Checked(object sender, RoutedEventArgs e)
        {
            AnythingTouched = true;
        }

        private void btnRefreshTrackers_Click(object sender, RoutedEventArgs e)
        {
            ((Settings)this.Tag).LighthouseRefresh();
        }

        private void cmbPlatform_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also copies cmbHead's selected index to the ComboBox kept in cmbHead.Tag, which must
            // hold one.
            AnythingTouched = true;
            ((ComboBox)cmbHead.Tag).SelectedIndex = cmbHead.SelectedIndex;
        }
    }
}
