/*
 * Handles the main settings page. The numeric text boxes clamp input to a range and keep their
 * last valid value in Tag. The resolution slider is snapped to whole steps that choose a header.
 * The buttons pass on to GlobalAccessPointers or to the Settings object in the page's Tag.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RoomCalibration
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage : Page
    {
        public MainPage()
        {
            InitializeComponent();

            cmbArtAxes.Items.Add("z Up");
            cmbArtAxes.Items.Add("y Up");
            cmbOptitrack.Items.Add("multicast");
            cmbOptitrack.Items.Add("unicast");
        }

        private void btnAutoipd_Click(object sender, RoutedEventArgs e)
        {
            GlobalAccessPointers.SetAutoipdKey();
            btnAutoipd.Content="PRESS";
        }

        private void slRes_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            // Math.Round rounds halves to even, so 1.6 gives 2 (the 8k header) and 2.5 also gives
            // 2. Writing the rounded value back snaps the slider. Values outside 0 to 3 leave the
            // header unchanged.
            int val = (int)Math.Round(slRes.Value);
            slRes.Value = val;
            switch (val)
            {
                case 0: resBox.Header = "Resolution 4k:"; break;
                case 1: resBox.Header = "Resolution 5k:"; break;
                case 2: resBox.Header = "Resolution 8k:"; break;
                case 3: resBox.Header = "Resolution 10k:"; break;
            }
        }

        private void tbArtbody_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb=((TextBox)sender);
            // Tag holds the last valid number, starting at 1. Text that fails to parse, including
            // empty text or numbers beyond int range, is replaced by that number. Parsed numbers
            // are clamped to 1 to 65535, so 70000 becomes 65535 and 007 is rewritten as 7.
            if (tb.Tag == null) tb.Tag = 1;
            int value=(int)tb.Tag;
            try
            {
                value = int.Parse(tb.Text);
                if (value < 1) value = 1;
                if (value > 65535) value = 65535;
                tb.Text = value.ToString();
                tb.Tag = value;
            }
            catch
            {
                tb.Text = value.ToString();
            }
        }

        private void tbOptitrackID_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = ((TextBox)sender);
            // Same scheme as tbArtbody_TextChanged, with a range of 0 to 65535 and a start value
            // of 0.
            if (tb.Tag == null) tb.Tag = 0;
            int value = (int)tb.Tag;
            try
            {
                value = int.Parse(tb.Text);
                if (value < 0) value = 0;
                if (value > 65535) value = 65535;
                tb.Text = value.ToString();
                tb.Tag = value;
            }
            catch
            {
                tb.Text = value.ToString();
            }
        }

        private void tbLighthouse_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = ((TextBox)sender);
            // Same scheme, with a range of -1 to 64 and a start value of -1.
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
        }

        private void tbViconip_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = ((TextBox)sender);
            // Caps the text at 17 characters and does no other checking.
            if (tb.Text.Length > 17)
            {
                tb.Text = tb.Text.Substring(0,17);
            }
        }

        private void cmbLighthouse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// The page's Tag must hold a Settings object; otherwise the cast or the call throws.
        /// </summary>
        private void btnRefreshTrackers_Click(object sender, RoutedEventArgs e)
        {
            ((Settings)this.Tag).LighthouseRefresh();
        }
    }
}
