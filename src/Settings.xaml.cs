/*
 * A settings window, normally kept hidden, that mirrors the native settings block reached through
 * GlobalAccessPointers, with four pages shown in one frame. The constructor registers ShowSettings
 * and ShowRoomSetup as function pointers and SetText as the key callback. These may be called from
 * a thread other than the UI thread, so each one runs its work through the dispatcher.
 * ShowSettings copies every block field into the page controls. button_Click checks the two
 * address fields before Ok writes the controls back and calls CloseSettings. Closing only hides
 * the window, so the registered callbacks stay bound to a live instance.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace RoomCalibration
{
    public partial class Settings : Window
    {
        /// <summary>
        /// Holds the most recent room setup window; each ShowRoomSetup call replaces it with a new
        /// one.
        /// </summary>
        MainWindow roomcalib;

        /// <summary>
        /// These fields keep the delegates whose function pointers are written into the settings
        /// block reachable, so the garbage collector cannot collect them while the native side can
        /// still call through those pointers.
        /// </summary>
        UnmFunctionCall showme;
        UnmFunctionCall showroom;

        /// <summary>
        /// Width-to-height ratio that Window_SizeChanged keeps. For example, a frame of 400 by 355
        /// gives 400 / (355 + 45) = 1.0.
        /// </summary>
        double aspect;

        /// <summary>
        /// Each page is created once and reused on every navigation, so control values persist
        /// while the user switches pages.
        /// </summary>
        MainPage mp = new MainPage();
        FadePage fp = new FadePage();
        AdvancedPage ap = new AdvancedPage();
        PlanePage pp = new PlanePage();

        public Settings()
        {
            InitializeComponent();

            frame.Navigate(mp);
            frame.NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden;
            // Highlights btnBasic; it also navigates the frame to mp again.
            switchBtns(0);

            aspect = frame.Width / (frame.Height + 45.0);

            // SetText must be in place before the native side fires the key callback that Init
            // registered, because AutoIpdKeySet calls KeySetCallback directly.
            GlobalAccessPointers.KeySetCallback = SetText;
            showme = ShowSettings;
            showroom = ShowRoomSetup;

            // showroom is not null here, so both the ShowSettings and ShowRoomSetup pointers are
            // written into the block.
            GlobalAccessPointers.AttachControls(showme, showroom);

            mp.slRes.Value = 1.0f;

            // The window starts hidden; only ShowSettings makes it visible.
            this.Visibility = Visibility.Hidden;

            ap.ok = true;
            fp.ok = true;

            // Tag gives these pages a reference back to this window.
            mp.Tag = this;
            pp.Tag = this;
        }

        /// <summary>
        /// Writes every page control into the settings block and is the inverse of ShowSettings.
        /// tbArtbody, tbArtport and tbOptitrackID must hold plain numbers, because Parse throws on
        /// other text before CloseSettings is reached. The body number is shown 1-based and stored
        /// 0-based, so the text 3 stores 2.
        /// </summary>
        unsafe void Ok()
        {
            *GlobalAccessPointers.settingPointers.artid = Int32.Parse(mp.tbArtbody.Text) - 1;
            *GlobalAccessPointers.settingPointers.artport = Int32.Parse(mp.tbArtport.Text);
            // writeBytes stores one byte per character followed by a terminating zero in the
            // block's buffer.
            GlobalAccessPointers.writeBytes( mp.tbViconip.Text, GlobalAccessPointers.settingPointers.viconip);

            // With no selection, lighthouseid keeps its previous value.
            if (mp.cmbLighthouse.SelectedItem != null)
            {
                *GlobalAccessPointers.settingPointers.lighthouseid = (int)mp.cmbLighthouse.SelectedItem;
            }

            *GlobalAccessPointers.settingPointers.resolution = (byte)mp.slRes.Value;
            *GlobalAccessPointers.settingPointers.autoipdk = mp.chkAutoipd.IsChecked.Value;
            *GlobalAccessPointers.settingPointers.nativekeys = mp.chkNative.IsChecked.Value;
            *GlobalAccessPointers.settingPointers.artaxes = (byte)(mp.cmbArtAxes.SelectedIndex);
            GlobalAccessPointers.writeBytes(mp.tbOptitrackIP.Text, GlobalAccessPointers.settingPointers.optitrackip);
            *GlobalAccessPointers.settingPointers.optitrackcast = (byte)(mp.cmbOptitrack.SelectedIndex);
            *GlobalAccessPointers.settingPointers.optitrackid = System.UInt16.Parse(mp.tbOptitrackID.Text);

            *GlobalAccessPointers.settingPointers.fade_fov = (float)fp.slFov.Value;
            *GlobalAccessPointers.settingPointers.fade_smt = (float)fp.slSmt.Value;
            *GlobalAccessPointers.settingPointers.fade_v = (float)fp.slDimmV.Value;
            *GlobalAccessPointers.settingPointers.fade_h = (float)fp.slDimmH.Value;

            *GlobalAccessPointers.settingPointers.separation = (float)ap.slSeparation.Value;
            *GlobalAccessPointers.settingPointers.center3d = (float)ap.sl3dcenter.Value;
            *GlobalAccessPointers.settingPointers.size = (float)ap.slSize.Value;
            *GlobalAccessPointers.settingPointers.camoffset = (float)ap.slCamera.Value;
            *GlobalAccessPointers.settingPointers.advancedIPDDebug = ap.chkAdvancedIPDDebug.IsChecked.Value;

            // Packs platform_setting: the low eight bits hold the selected tracker id, 256 is
            // chkClipon, 512 is chkMerge and 1024 is set when AnythingTouched. For example, id 5
            // with chkClipon checked and the page touched gives 5 + 256 + 1024 = 1285. With no
            // selection, the else branch keeps the current low byte, recomputes the two checkbox
            // bits and leaves 1024 clear.
            if (pp.cmbPlatform.SelectedItem != null)
            {
                *GlobalAccessPointers.settingPointers.platform_setting = (pp.AnythingTouched ? 1024 : 0) + (int)pp.cmbPlatform.SelectedItem + (pp.chkClipon.IsChecked.Value ? 256 : 0) + (pp.chkMerge.IsChecked.Value ? 512 : 0);
            }
            else
            {
                *GlobalAccessPointers.settingPointers.platform_setting = ((*GlobalAccessPointers.settingPointers.platform_setting) & 0xFF) + (pp.chkClipon.IsChecked.Value ? 256 : 0) + (pp.chkMerge.IsChecked.Value ? 512 : 0);
            }

            // Called only after every field has been written; the window is hidden afterwards.
            GlobalAccessPointers.CloseSettings();

            this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Dispatcher.Invoke runs the update on the thread that owns the page controls and blocks
        /// the caller until it finishes, so the button text is set before AutoIpdKeySet returns.
        /// </summary>
        public void SetText(String text)
        {
            mp.tbArtbody.Dispatcher.Invoke(() =>
            {
                mp.btnAutoipd.Content = text;
            });
            
        }

        /// <summary>
        /// Called by the native side through its function pointer, and also by Defaults after it
        /// writes default values. The whole body runs inside Dispatcher.Invoke because the call may
        /// come from a thread other than the UI thread.
        /// </summary>
        public unsafe void ShowSettings()
        {
            mp.tbArtbody.Dispatcher.Invoke(() =>
            {
                // Adding 1 reverses the 0-based storage that Ok uses.
                mp.tbArtbody.Text = ((*GlobalAccessPointers.settingPointers.artid)+1).ToString();
                mp.tbArtport.Text = (*GlobalAccessPointers.settingPointers.artport).ToString();
                mp.tbViconip.Text = GlobalAccessPointers.readBytes(GlobalAccessPointers.settingPointers.viconip);

                mp.chkAutoipd.IsChecked = *GlobalAccessPointers.settingPointers.autoipdk;
                mp.chkNative.IsChecked = *GlobalAccessPointers.settingPointers.nativekeys;
                mp.slRes.Value = (*GlobalAccessPointers.settingPointers.resolution);

                // artaxes and optitrackcast are stored as combo box indexes, matching what Ok
                // writes.
                mp.cmbArtAxes.SelectedIndex = (*GlobalAccessPointers.settingPointers.artaxes);
                mp.tbOptitrackIP.Text = GlobalAccessPointers.readBytes(GlobalAccessPointers.settingPointers.optitrackip);
                mp.cmbOptitrack.SelectedIndex = (*GlobalAccessPointers.settingPointers.optitrackcast);
                mp.tbOptitrackID.Text = (*GlobalAccessPointers.settingPointers.optitrackid).ToString();

                this.Visibility = System.Windows.Visibility.Visible;

                fp.slFov.Value = *GlobalAccessPointers.settingPointers.fade_fov;
                fp.slSmt.Value = *GlobalAccessPointers.settingPointers.fade_smt;
                fp.slDimmV.Value = *GlobalAccessPointers.settingPointers.fade_v;
                fp.slDimmH.Value = *GlobalAccessPointers.settingPointers.fade_h;

                ap.slSeparation.Value = *GlobalAccessPointers.settingPointers.separation;
                ap.sl3dcenter.Value = *GlobalAccessPointers.settingPointers.center3d;
                ap.slSize.Value = *GlobalAccessPointers.settingPointers.size;
                ap.slCamera.Value = *GlobalAccessPointers.settingPointers.camoffset;
                ap.chkAdvancedIPDDebug.IsChecked = *GlobalAccessPointers.settingPointers.advancedIPDDebug;

                // Links the two head combo boxes through Tag so each can reach the other.
                mp.cmbLighthouse.Tag = pp.cmbHead;
                pp.cmbHead.Tag = mp.cmbLighthouse;

                int[] available;
                // Uses the tracker list without asking the native side to refresh it. When the
                // block has no tracker list pointer, the combo boxes keep their previous items.
                if (GlobalAccessPointers.GetAvailableNoRefresh(out available))
                {
                    pp.cmbPlatform.Items.Clear();
                    pp.cmbHead.Items.Clear();
                    mp.cmbLighthouse.Items.Clear();
                    for (int i = 0; i < available.Length; i++)
                    {
                        mp.cmbLighthouse.Items.Add(available[i]);

                        pp.cmbPlatform.Items.Add(available[i]);
                        // Selects the platform whose id equals the low byte, so 1285 & 0xFF = 5
                        // selects item 5. If no item matches, nothing is selected after
                        // Items.Clear, and Ok then keeps the stored low byte.
                        if ((*GlobalAccessPointers.settingPointers.platform_setting & 0xFF) == available[i])
                        {
                            pp.cmbPlatform.SelectedIndex = i;
                        }

                        pp.cmbHead.Items.Add(available[i]);
                        if (*GlobalAccessPointers.settingPointers.lighthouseid == available[i])
                        {
                            pp.cmbHead.SelectedIndex = i;
                        }
                    }
                }

                pp.cmbHead.Text = (*GlobalAccessPointers.settingPointers.lighthouseid).ToString(); // Fallback, falls Liste leer ist
                // Decodes the 256 and 512 flag bits that Ok packs.
                pp.chkClipon.IsChecked = (*GlobalAccessPointers.settingPointers.platform_setting & 0b100000000) == 0b100000000;
                pp.chkMerge.IsChecked = (*GlobalAccessPointers.settingPointers.platform_setting & 0b1000000000) == 0b1000000000;

                // Resets AnythingTouched and masks platform_setting to its low ten bits, which
                // clears the 1024 flag; for example, 1285 becomes 261.
                pp.AnythingTouched = false;
                *GlobalAccessPointers.settingPointers.platform_setting &= 0b1111111111;

            });
        }

        /// <summary>
        /// Creates and shows a new MainWindow on the UI thread on each call; earlier room setup
        /// windows are not closed here.
        /// </summary>
        public void ShowRoomSetup()
        {
            mp.tbArtbody.Dispatcher.Invoke(() =>
            {
                roomcalib = new MainWindow();
                roomcalib.Show();
            });
        }

        /// <summary>
        /// Fills the same lists as ShowSettings, but through GetAvailable, which calls the native
        /// RefreshTrackers first. It touches the controls without the dispatcher, so it must be
        /// called on the UI thread.
        /// </summary>
        public unsafe void LighthouseRefresh()
        {
            int[] available;
            if (GlobalAccessPointers.GetAvailable(out available))
            {
                pp.cmbPlatform.Items.Clear();
                pp.cmbHead.Items.Clear();
                mp.cmbLighthouse.Items.Clear();
                for (int i = 0; i < available.Length; i++)
                {
                    mp.cmbLighthouse.Items.Add(available[i]);

                    pp.cmbPlatform.Items.Add(available[i]);
                    if ((*GlobalAccessPointers.settingPointers.platform_setting & 0xFF) == available[i])
                    {
                        pp.cmbPlatform.SelectedIndex = i;
                    }

                    pp.cmbHead.Items.Add(available[i]);
                    if (*GlobalAccessPointers.settingPointers.lighthouseid == available[i])
                    {
                        pp.cmbHead.SelectedIndex = i;
                    }
                }
            }
        }

        // check:
        // aktuell verbunden ->      "localhost":[0-9]+
        private bool checkvicon(string s)
        {
            // Accepts any text containing localhost. If a colon is present, everything after the
            // first colon must parse as a port from 0 to 65535. For example, localhost:801 and
            // localhost pass, while localhost:70000 and localhost:x fail.
            if (s.Contains("localhost"))
            {
                // test if port is valid
                if (s.Contains(":"))
                {
                    int port;
                    if (!Int32.TryParse(s.Substring(s.IndexOf(":") + 1), out port) || port >= 0x10000 || port < 0)
                    {
                        return false;
                    }
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        // check if ip is of form a.b.c.d or a.b.c.d:e, where a, b, c, d is everything from 0 to 255
        // and e is between 0 and 65535
        // zb 127.0.0.1:800
        private bool checkip(string s)
        {
            String[] parts = s.Split('.');

            // now we need at least 4 numbers
            if (parts.Length != 4)
            {
                return false;
            }

            int port, part;
            try
            {
                String lastpart = "";

                // does our last part include a port?
                if (parts[3].Contains(":"))
                {
                    // then handle this:

                    lastpart = " ";
                    lastpart += parts[3].Substring(parts[3].IndexOf(":") + 1);
                    parts[3] = parts[3].Substring(0, parts[3].IndexOf(":"));
                }

                for (int i = 0; i < parts.Length; i++)
                {
                    // Text that is not a number throws, and the catch below turns that into false;
                    // a value such as 256 fails the range test.
                    part = Int32.Parse(parts[i]);

                    if (part < 0 || part >= 0x100)
                    {
                        return false;
                    }
                }

                if (lastpart != "")
                {
                    // as lastpart is not empty this means we had some sort of port
                    // zb. 127.0.0.1:802

                    // is last port maybe not filled?
                    if (lastpart == " ")
                    {
                        return false;
                    }

                    // this must also be a number
                    port = Int32.Parse(lastpart);

                    if (port < 0 || port >= 0x10000)
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                // as our parsing operations try to convert from string to numbers
                // these might FAIL in the case of this also failing we have an invalid
                // ip or port and signal this to the caller
                return false;
            }

            // Reached only when all four parts and any port are in range.
            return true;
        }

        /// <summary>
        /// Checks both address boxes; the Vicon box may hold an IP with an optional port or a
        /// localhost form. Each invalid box is reset to the value Defaults writes, and the method
        /// returns without saving so the user sees the replacement. Only when both boxes pass does
        /// Ok write the block.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            // check for port or http settings
            bool valid_vicon = checkip(mp.tbViconip.Text) || checkvicon(mp.tbViconip.Text);
            bool valid_optitrack = checkip(mp.tbOptitrackIP.Text);

            if (!valid_vicon)
            {
                mp.tbViconip.Text = "localhost:801";
            }

            if (!valid_optitrack)
            {
                mp.tbOptitrackIP.Text = "127.0.0.1";
            }

            if (!valid_vicon || !valid_optitrack)
            {
                // retrieve new bad boys form the inputs
                return;
            }
            
            // if we are here, we have valid inputs on both sides and can continue
            if (valid_vicon && valid_optitrack)
            {
                Ok();
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Cancels the close and hides the window instead, so this instance and the delegates
            // behind its registered function pointers stay alive for the next ShowSettings call.
            e.Cancel = true;
            this.Visibility = System.Windows.Visibility.Hidden;

            base.OnClosing(e);
        }

        /// <summary>
        /// Paints all four tab buttons in the inactive colors, then swaps the colors of the chosen
        /// one and navigates the frame to its page. A section outside 0 to 3 leaves every button
        /// inactive and the frame unchanged.
        /// </summary>
        private void switchBtns(int section)
        {
            // switch back all
            btnBasic.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 63, 0, 63));
            btnBasic.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 192, 0, 255));
            btnFade.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 63, 0, 63));
            btnFade.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 192, 0, 255));
            btnAdvanced.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 63, 0, 63));
            btnAdvanced.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 192, 0, 255));
            btnPlane.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 63, 0, 63));
            btnPlane.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 192, 0, 255));
            
            switch (section)
            {
                default:
                    break;
                case 0:
                    btnBasic.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 192, 0, 255));
                    btnBasic.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 63, 0, 63));
                    frame.Navigate(mp);
                    break;
                case 1:
                    btnFade.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 192, 0, 255));
                    btnFade.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 63, 0, 63));
                    frame.Navigate(fp);
                    break;
                case 2:
                    btnAdvanced.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 192, 0, 255));
                    btnAdvanced.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 63, 0, 63));
                    frame.Navigate(ap);
                    break;
                case 3:
                    btnPlane.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 192, 0, 255));
                    btnPlane.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 63, 0, 63));
                    // Copies the main page's lighthouse selection into cmbHead before showing the
                    // plane page, so both boxes show the same index.
                    pp.cmbHead.SelectedIndex = mp.cmbLighthouse.SelectedIndex;
                    frame.Navigate(pp);
                    break;
            }
        }

        private void btnBasic_Click(object sender, RoutedEventArgs e)
        {
            switchBtns(0);
        }

        private void btnAdvanced_Click(object sender, RoutedEventArgs e)
        {
            switchBtns(2);
        }

        private void btnFade_Click(object sender, RoutedEventArgs e)
        {
            switchBtns(1);
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Width follows Height through aspect. For example, with aspect 1.0 and Height 700,
            // Width becomes 700 and Height is then clamped to 600.
            Width = aspect * Height;

            if (Height < 250.0) Height = 250.0;
            if (Height > 600.0) Height = 600.0;
        }

        private void btnPlane_Click(object sender, RoutedEventArgs e)
        {
            switchBtns(3);
        }
    }
}
