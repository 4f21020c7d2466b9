/*
 * Connects the four fade sliders to shared settings. Each handler shows its slider value in a
 * label. While ok is true, it also writes the value as a float into element zero of the matching
 * fade_ field of GlobalAccessPointers.settingPointers, without calling SaveSettings.
 */
using System.Windows;
using System.Windows.Controls;

namespace RoomCalibration
{
    /// <summary>
    /// Interaction logic for FadePage.xaml
    /// </summary>
    public partial class FadePage : Page
    {
        /// <summary>
        /// While false, slider changes update only the labels and leave settingPointers untouched.
        /// </summary>
        public bool ok;

        public FadePage()
        {
            InitializeComponent();
        }

       unsafe private void slFov_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The fraction is shown as a percentage, so 0.75 reads 75.0 %.
            lbFov.Content = (slFov.Value * 100.0d).ToString("0.0") + " %";
            if (ok)
            {
                GlobalAccessPointers.settingPointers.fade_fov[0] = (float)slFov.Value;
            }
        }

        unsafe private void slSmt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Shows the raw value with two decimals rather than a percentage.
            lbSmt.Content = (slSmt.Value).ToString("0.00");
            if (ok)
            {
                GlobalAccessPointers.settingPointers.fade_smt[0] = (float)slSmt.Value;
            }
        }

        unsafe private void slDimmV_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The label may not exist yet when the slider fires during InitializeComponent.
            if (lbv != null)
                lbv.Content = (slDimmV.Value * 100.0d).ToString("0.0") + " %";
            if (ok)
            {
                GlobalAccessPointers.settingPointers.fade_v[0] = (float)slDimmV.Value;
            }
        }

        unsafe private void slDimmH_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (lbh != null)
                lbh.Content = (slDimmH.Value * 100.0d).ToString("0.0") + " %";
            if (ok)
            {
                GlobalAccessPointers.settingPointers.fade_h[0] = (float)slDimmH.Value;
            }
        }
    }
}
