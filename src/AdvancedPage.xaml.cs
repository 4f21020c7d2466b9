/*
 * Binds the advanced sliders to shared settings. Each ValueChanged handler formats its slider
 * value into a label. While ok is true, it also writes the value as a float into element zero of a
 * GlobalAccessPointers.settingPointers field. The defaults button calls
 * GlobalAccessPointers.Defaults.
 */
using System.Windows;
using System.Windows.Controls;

namespace RoomCalibration
{
    /// <summary>
    /// Interaction logic for AdvancedPage.xaml
    /// </summary>
    public partial class AdvancedPage : Page
    {
        /// <summary>
        /// Gate for writing to shared settings: while false, the sliders can be set or moved and
        /// only their labels change.
        /// </summary>
        public bool ok;

        public AdvancedPage()
        {
            InitializeComponent();
        }

        unsafe private void slSeparation_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

        }

        unsafe private void slSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged can fire while InitializeComponent is still building the page, before
            // this label exists. The label shows the value minus 90, so 92.5 reads 2.5.
            if (lblSize != null)
                lblSize.Content = (slSize.Value - 90.0d).ToString("0.0");
            if (ok)
            {
                GlobalAccessPointers.settingPointers.size[0] = (float)slSize.Value;
                GlobalAccessPointers.SaveSettings();
            }
        }

        unsafe private void slSeparation_ValueChanged_1(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            lblSeparation.Content = ((slSeparation.Value*100.0d).ToString("0.0")+" %");
            if (ok)
            {
                GlobalAccessPointers.settingPointers.separation[0] = (float)slSeparation.Value;
            }
        }

        unsafe private void slCamera_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Metres are shown as millimetres, so 0.012 reads 12.0 mm.
            lblCamera.Content = ((slCamera.Value * 1000.0d).ToString("0.0") + " mm");
            if (ok)
            {
                GlobalAccessPointers.settingPointers.camoffset[0] = (float)slCamera.Value;
                GlobalAccessPointers.SaveSettings();
            }
        }

        unsafe private void sl3dcenter_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Shown as the value times 100 minus 32, so 0.35 reads 3.0.
            if (lbl3Dcenter != null)
                lbl3Dcenter.Content = (sl3dcenter.Value*100.0d-32.0d).ToString("0.0");
            if (ok)
            {
                GlobalAccessPointers.settingPointers.center3d[0] = (float)sl3dcenter.Value;
                GlobalAccessPointers.SaveSettings();
            }
        }

        private void btnDefaults_Click(object sender, RoutedEventArgs e)
        {
            GlobalAccessPointers.Defaults();
        }
    }
}
