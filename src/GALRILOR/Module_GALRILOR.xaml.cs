/*
 * Settings panel for one aircraft add-on. It is a WPF user control whose four tabs edit load type,
 * startup state, starter mode, sound volumes, visual options, per-seat payload and a radio panel
 * choice. read_settings fills the controls from an INI file under a relative Configurations
 * folder. write_settings, run from the save button, writes the controls back and then calls
 * readwrite_aircraftcfg to apply the load and radio choices to the installed aircraft files. The
 * install folders that method edits come from FSVersion, which probes registry AppPath values for
 * several simulators and fills the shared sim_paths list, so ActivateModule must run before a save
 * can reach any simulator. The unit and unitinit fields let UnitChange hold the radio combo box on
 * the stored index while it is being reloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

// for: INI Read/Write
using System.Runtime.InteropServices; // for kernel32.dll
using System.IO;

using Microsoft.Win32; //for registry access


namespace GALRILOR
{
    /// <summary>
    /// Interaction logic for Module_GALRILOR.xaml
    /// </summary>
    public partial class Module_GALRILOR : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Win32 INI reader. It copies the value of key in section into retVal, or copies def when
        /// the file, section or key is absent, writing at most size characters including the
        /// terminator.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(String section, String key, String def, StringBuilder retVal, int size, String filePath);

        /// <summary>
        /// Win32 INI writer. It creates the file, section or key as needed and replaces any
        /// existing value for that key.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// Simulator root folders in which FSVersion found the base aircraft folder;
        /// readwrite_aircraftcfg edits every entry. FSVersion only appends to this list and nothing
        /// in this class clears it.
        /// </summary>
        private List<String> sim_paths = new List<String>();
        /// <summary>
        /// Radio panel index last read from the INI; UnitChange puts cmb_unit back on this value
        /// during a reload.
        /// </summary>
        public int unit = 0;
        /// <summary>
        /// Set to false by read_settings just before it sets cmb_unit, and set to true by the first
        /// UnitChange call after that.
        /// </summary>
        public bool unitinit = false;


        /// <summary>
        /// Builds the XAML controls and opens on the Radios tab; controls keep their XAML defaults
        /// until ActivateModule runs.
        /// </summary>
        public Module_GALRILOR()
        {
            InitializeComponent();
            SetTab(Tabs.Radios);
        }

        public string GetObjectName()
        {
            // Fixed identifier, the same name used as the assembly part of this module's pack
            // URIs.
            return "GALRILOR";
        }

        public string GetName()
        {
            return "de Havilland DHC-3 Turbo Otter";
        }

        public BitmapImage GetImage()
        {
            // Pack URI into this assembly's UI resources; a new image object is created on every
            // call.
            BitmapImage bitmap = new BitmapImage(new Uri("pack://application:,,,/GALRILOR;component/UI/Thumbnail.png", UriKind.RelativeOrAbsolute));
            return bitmap;
        }

        public void ActivateModule()
        {
            // These defaults are overwritten by read_settings for every key it reaches; if it
            // stops early on a parse error, the controls it has not reached keep these values.
            rbx_fuelweight_interior_passengers.IsChecked = true;
            rbn_state_tstatus_readytofly.IsChecked = true;
            cbx_visual_showhide_reds.IsChecked = false;
            cbx_visual_showhide_stops.IsChecked = false;
            cbx_visual_cold_cover.IsChecked = false;

            // Must run before any save, because readwrite_aircraftcfg only touches folders that
            // FSVersion has put into sim_paths.
            FSVersion();
            read_settings();

        }

        /// <summary>
        /// Tab identifiers; FuelWeight drives the button and panel whose names contain load.
        /// </summary>
        private enum Tabs { FuelWeight, Radios, State, Visual };

        /// <summary>
        /// Shows exactly one tab at a time: the chosen tab's button is disabled to mark it as
        /// current, the other three buttons stay enabled, and only its content panel is visible.
        /// </summary>
        private void SetTab(Tabs tab)
        {
            switch (tab)
            {

                case Tabs.State:
                    btn_tab_state.IsEnabled = false;
                    btn_tab_load.IsEnabled = true;
                    btn_tab_radios.IsEnabled = true;
                    btn_tab_visual.IsEnabled = true;
                    stk_content_state.Visibility = Visibility.Visible;
                    stk_content_load.Visibility = Visibility.Collapsed;
                    stk_content_radios.Visibility = Visibility.Collapsed;
                    stk_content_visual.Visibility = Visibility.Collapsed;
                    break;

                case Tabs.FuelWeight:
                    btn_tab_state.IsEnabled = true;
                    btn_tab_load.IsEnabled = false;
                    btn_tab_radios.IsEnabled = true;
                    btn_tab_visual.IsEnabled = true;
                    stk_content_state.Visibility = Visibility.Collapsed;
                    stk_content_load.Visibility = Visibility.Visible;
                    stk_content_radios.Visibility = Visibility.Collapsed;
                    stk_content_visual.Visibility = Visibility.Collapsed;
                    break;

                case Tabs.Radios:
                    btn_tab_state.IsEnabled = true;
                    btn_tab_load.IsEnabled = true;
                    btn_tab_radios.IsEnabled = false;
                    btn_tab_visual.IsEnabled = true;
                    stk_content_state.Visibility = Visibility.Collapsed;
                    stk_content_load.Visibility = Visibility.Collapsed;
                    stk_content_radios.Visibility = Visibility.Visible;
                    stk_content_visual.Visibility = Visibility.Collapsed;
                    break;

                case Tabs.Visual:
                    btn_tab_state.IsEnabled = true;
                    btn_tab_load.IsEnabled = true;
                    btn_tab_radios.IsEnabled = true;
                    btn_tab_visual.IsEnabled = false;
                    stk_content_state.Visibility = Visibility.Collapsed;
                    stk_content_load.Visibility = Visibility.Collapsed;
                    stk_content_radios.Visibility = Visibility.Collapsed;
                    stk_content_visual.Visibility = Visibility.Visible;
                    break;

                // Tabs has only these four members, so this branch leaves the layout unchanged.
                default:
                    break;

            }
        }

        /// <summary>
        /// Fades the whole shared content grid from transparent to opaque over 0.1 seconds, not
        /// just the newly shown panel; a new storyboard is built on each call.
        /// </summary>
        private void TabAnimation()
        {
            var fadeIn = new DoubleAnimation
            {
                From = 0.0,
                To = 1.0,
                Duration = TimeSpan.FromSeconds(0.1)
            };
            Storyboard.SetTarget(fadeIn, grd_content);
            Storyboard.SetTargetProperty(fadeIn, new PropertyPath(Grid.OpacityProperty));
            var storyboard = new Storyboard { Children = { fadeIn } };
            storyboard.Begin();
        }

        /// <summary>
        /// Each tab handler switches panels first and then fades, so the new content is already in
        /// place when the grid becomes visible.
        /// </summary>
        private void btn_tab_state_Click(object sender, RoutedEventArgs e)
        {
            SetTab(Tabs.State);
            TabAnimation();
        }

        private void btn_tab_fuelweight_Click(object sender, RoutedEventArgs e)
        {
            SetTab(Tabs.FuelWeight);
            TabAnimation();
        }

        private void btn_tab_radios_Click(object sender, RoutedEventArgs e)
        {
            SetTab(Tabs.Radios);
            TabAnimation();
        }

        private void btn_tab_visual_Click(object sender, RoutedEventArgs e)
        {
            SetTab(Tabs.Visual);
            TabAnimation();
        }

        /// <summary>
        /// Collapses both the cargo and the passenger load groups so that set_passenger_or_cargo
        /// always starts from a blank state.
        /// </summary>
        private void hide_all_load_ctrls()
        {
            stk_load_cargo.Visibility = Visibility.Collapsed;
            img_load_cargo.Visibility = Visibility.Collapsed;
            img_load_cargo_d.Visibility = Visibility.Collapsed;
            img_load_cargo_e.Visibility = Visibility.Collapsed;
            img_load_cargo_f.Visibility = Visibility.Collapsed;
            img_load_cargo_g.Visibility = Visibility.Collapsed;

            stk_load_passengers.Visibility = Visibility.Collapsed;
            img_load_passenger.Visibility = Visibility.Collapsed;
            img_load_passenger_d.Visibility = Visibility.Collapsed;
            img_load_passenger_e.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows one load group. Passenger mode reveals its panel and three passenger images; cargo
        /// mode reveals its panel and five cargo images. Passenger images a, b and c are never
        /// shown or hidden by this method.
        /// </summary>
        private void set_passenger_or_cargo(bool passenger)
        {
            hide_all_load_ctrls();
            if (passenger)
            {
                stk_load_passengers.Visibility = Visibility.Visible;
                img_load_passenger.Visibility = Visibility.Visible;
                img_load_passenger_d.Visibility = Visibility.Visible;
                img_load_passenger_e.Visibility = Visibility.Visible;
            }
            else
            {
                stk_load_cargo.Visibility = Visibility.Visible;
                img_load_cargo.Visibility = Visibility.Visible;
                img_load_cargo_d.Visibility = Visibility.Visible;
                img_load_cargo_e.Visibility = Visibility.Visible;
                img_load_cargo_f.Visibility = Visibility.Visible;
                img_load_cargo_g.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Saves every control to the INI, then pushes the load and radio choices into the
        /// simulator folders. It returns true unless an exception escapes, in which case the error
        /// is shown and false is returned.
        /// </summary>
        private bool write_settings()
        {
            try
            {
                // Directory.Exists and CreateDirectory resolve this relative name against the
                // process's current working directory.
                string exeDir = "Configurations";
                if (!Directory.Exists(exeDir))
                {
                    Directory.CreateDirectory(exeDir);
                }
                // read_settings builds the same path as a literal string, so the two must change
                // together.
                string file_path = exeDir + "\\GALRILOR.ini";

                // WRITE LOAD LOADING

                if (rbx_fuelweight_interior_cargo.IsChecked == true)
                {
                    // Any state other than cargo being checked, including an unset radio, is
                    // stored as pax.
                    WritePrivateProfileString("LOADS", "load_type", "cargo", file_path);
                }
                else
                {
                    WritePrivateProfileString("LOADS", "load_type", "pax", file_path);
                }
                

                // WRITE TURBINE TEMPERATURE STATE

                if (rbn_state_tstatus_readytostart.IsChecked == true)
                {
                    // ready_to_fly is the fallback whenever neither of the other two radios is
                    // checked.
                    WritePrivateProfileString("STATE", "default_state", "ready_to_start", file_path);
                }
                else if (rbn_state_tstatus_coldanddark.IsChecked == true)
                {
                    WritePrivateProfileString("STATE", "default_state", "cold_and_dark", file_path);
                }
                else
                {
                    WritePrivateProfileString("STATE", "default_state", "ready_to_fly", file_path);
                }

                // WRITE STARTER FEATURE

                int starterval = 0;
                // Starter code is 0 by default and 1 or 2 for the other two radios; if both tests
                // were true, the later one would win with 2. read_settings maps 0 back to
                // rbn_starter_onoff.
                if (rbn_starter_pandh.IsChecked == true)
                {
                    starterval = 1;
                }
                if (rbn_starter_autooff.IsChecked == true)
                {
                    starterval = 2;
                }
                WritePrivateProfileString("STATE", "starter", starterval.ToString("D"), file_path);

                // WRITE SOUND SYNC TO FSX

                WritePrivateProfileString("STATE", "soundsync", Convert.ToString(rbn_vol_sync.IsChecked).ToLower(), file_path);
                // Slider values are written with no decimals (F0), so 62.7 is stored as 63 and
                // read_settings always gets whole numbers back.
                WritePrivateProfileString("STATE", "v_engext", sld_eng_ext.Value.ToString("F0"), file_path);
                WritePrivateProfileString("STATE", "v_engint", sld_eng_int.Value.ToString("F0"), file_path);
                WritePrivateProfileString("STATE", "v_cpt", sld_cpt.Value.ToString("F0"), file_path);

                // WRITE VISUAL CONFIG

                WritePrivateProfileString("VISUAL", "reds", Convert.ToString(cbx_visual_showhide_reds.IsChecked).ToLower(), file_path);
                // Check box states are stored as lowercase true or false, which is the exact text
                // read_settings compares against.
                WritePrivateProfileString("VISUAL", "cold_cover", Convert.ToString(cbx_visual_cold_cover.IsChecked).ToLower(), file_path);
                WritePrivateProfileString("VISUAL", "stops", Convert.ToString(cbx_visual_showhide_stops.IsChecked).ToLower(), file_path);


                // WRITE RADIOS CONFIG
                WritePrivateProfileString("PANEL", "panel", cmb_unit.SelectedIndex.ToString("D"), file_path);

                // WRITE CARGO BOXES
                WritePrivateProfileString("PAYLOAD", "pax_a", Convert.ToString(cbx_load_passengers_a.IsChecked).ToLower(), file_path);
                // Each seat and cargo slot has its own key, and both sets are saved whatever the
                // current load type.
                WritePrivateProfileString("PAYLOAD", "pax_b", Convert.ToString(cbx_load_passengers_b.IsChecked).ToLower(), file_path);
                WritePrivateProfileString("PAYLOAD", "pax_c", Convert.ToString(cbx_load_passengers_c.IsChecked).ToLower(), file_path);
                WritePrivateProfileString("PAYLOAD", "pax_d", Convert.ToString(cbx_load_passengers_d.IsChecked).ToLower(), file_path);
                WritePrivateProfileString("PAYLOAD", "pax_e", Convert.ToString(cbx_load_passengers_e.IsChecked).ToLower(), file_path);
                WritePrivateProfileString("PAYLOAD", "cargo_d", Convert.ToString(cbx_load_cargo_d.IsChecked).ToLower(), file_path);
                WritePrivateProfileString("PAYLOAD", "cargo_e", Convert.ToString(cbx_load_cargo_e.IsChecked).ToLower(), file_path);
                WritePrivateProfileString("PAYLOAD", "cargo_f", Convert.ToString(cbx_load_cargo_f.IsChecked).ToLower(), file_path);
                WritePrivateProfileString("PAYLOAD", "cargo_g", Convert.ToString(cbx_load_cargo_g.IsChecked).ToLower(), file_path);

                // WRITE CONFIGURATION

                readwrite_aircraftcfg();

                // Reached after readwrite_aircraftcfg has run. That method reports its own errors
                // and its result is ignored, so true only means that no exception escaped.
                return true;
            }
            catch (Exception ex)
            {
                // Shows the full exception text and turns the failure into a false return value.
                MessageBox.Show("There was an error saving the settings file.\r\n\r\nException text:\r\n" + ex.ToString(), "I/O Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Loads each control from the INI, using built-in defaults for missing keys or a missing
        /// file. Controls are set in file order, so a parse failure stops at that point: the
        /// remaining controls are left as they were, no message is shown, and false is returned.
        /// </summary>
        private bool read_settings()
        {
            try
            {
                string file_path = "Configurations\\GALRILOR.ini";
                // One 255-character buffer is reused for every key; each read overwrites it, so sb
                // always holds the most recent value.
                StringBuilder sb = new StringBuilder(255);

                GetPrivateProfileString("LOADS", "load_type", "cargo", sb, 255, file_path);
                // The default is cargo, and any value other than exactly cargo checks the
                // passenger radio instead.
                rbx_fuelweight_interior_cargo.IsChecked = (sb.ToString() == "cargo") ? true : false;
                rbx_fuelweight_interior_passengers.IsChecked = (sb.ToString() == "cargo") ? false : true;

                GetPrivateProfileString("STATE", "default_state", "ready_to_fly", sb, 255, file_path);
                // Only the three known words check a radio. An unknown value leaves all three
                // unchecked, and write_settings would then save ready_to_fly.
                rbn_state_tstatus_readytostart.IsChecked = (sb.ToString() == "ready_to_start") ? true : false;
                rbn_state_tstatus_coldanddark.IsChecked = (sb.ToString() == "cold_and_dark") ? true : false;
                rbn_state_tstatus_readytofly.IsChecked = (sb.ToString() == "ready_to_fly") ? true : false;

                GetPrivateProfileString("STATE", "starter", "0", sb, 255, file_path);
                // 0, 1 and 2 map to the three starter radios; any other text leaves all three
                // unchecked.
                rbn_starter_onoff.IsChecked = (sb.ToString() == "0") ? true : false;
                rbn_starter_pandh.IsChecked = (sb.ToString() == "1") ? true : false;
                rbn_starter_autooff.IsChecked = (sb.ToString() == "2") ? true : false;

                GetPrivateProfileString("STATE", "soundsync", "true", sb, 255, file_path);
                // Exactly true selects sync and exactly false selects manual; any other text
                // leaves both radios unchecked.
                rbn_vol_sync.IsChecked = (sb.ToString() == "true") ? true : false;
                rbn_vol_sel.IsChecked = (sb.ToString() == "false") ? true : false;

                GetPrivateProfileString("STATE", "v_engext", "50", sb, 255, file_path);
                sld_eng_ext.Value = Convert.ToDouble(sb.ToString());
                GetPrivateProfileString("STATE", "v_engint", "50", sb, 255, file_path);
                sld_eng_int.Value = Convert.ToDouble(sb.ToString());
                GetPrivateProfileString("STATE", "v_cpt", "50", sb, 255, file_path);
                sld_cpt.Value = Convert.ToDouble(sb.ToString());
                // The manual sliders are editable only when the select radio is checked; a null
                // IsChecked makes this cast throw.
                if ((bool)rbn_vol_sel.IsChecked)
                {
                    sld_eng_ext.IsEnabled = true;
                    sld_eng_int.IsEnabled = true;
                    sld_cpt.IsEnabled = true;
                }
                else
                {
                    sld_eng_ext.IsEnabled = false;
                    sld_eng_int.IsEnabled = false;
                    sld_cpt.IsEnabled = false;
                }

                GetPrivateProfileString("VISUAL", "reds", "false", sb, 255, file_path);
                cbx_visual_showhide_reds.IsChecked = (sb.ToString() == "true") ? true : false;
                GetPrivateProfileString("VISUAL", "cold_cover", "false", sb, 255, file_path);
                cbx_visual_cold_cover.IsChecked = (sb.ToString() == "true") ? true : false;
                GetPrivateProfileString("VISUAL", "stops", "false", sb, 255, file_path);
                cbx_visual_showhide_stops.IsChecked = (sb.ToString() == "true") ? true : false;

                GetPrivateProfileString("PANEL", "panel", "0", sb, 255, file_path);
                // Non-numeric text throws here. Values outside the combo's item range are not
                // checked before the assignment two lines below.
                unit = Convert.ToInt32(sb.ToString());
                // unitinit is cleared before SelectedIndex is set so that the SelectionChanged
                // event raised by that assignment reaches UnitChange as part of the reload.
                // Example: stored value 3 and box at 0; the event fires, UnitChange sees index 3
                // equal to unit and sets unitinit to true. If the box is already at the stored
                // index, no event fires and unitinit stays false until the next change.
                unitinit = false;
                cmb_unit.SelectedIndex = unit;

                GetPrivateProfileString("PAYLOAD", "pax_a", "false", sb, 255, file_path);
                // Payload slots default to empty unless the stored value is exactly true.
                cbx_load_passengers_a.IsChecked = (sb.ToString() == "true") ? true : false;
                GetPrivateProfileString("PAYLOAD", "pax_b", "false", sb, 255, file_path);
                cbx_load_passengers_b.IsChecked = (sb.ToString() == "true") ? true : false;
                GetPrivateProfileString("PAYLOAD", "pax_c", "false", sb, 255, file_path);
                cbx_load_passengers_c.IsChecked = (sb.ToString() == "true") ? true : false;
                GetPrivateProfileString("PAYLOAD", "pax_d", "false", sb, 255, file_path);
                cbx_load_passengers_d.IsChecked = (sb.ToString() == "true") ? true : false;
                GetPrivateProfileString("PAYLOAD", "pax_e", "false", sb, 255, file_path);
                cbx_load_passengers_e.IsChecked = (sb.ToString() == "true") ? true : false;
                GetPrivateProfileString("PAYLOAD", "cargo_d", "false", sb, 255, file_path);
                cbx_load_cargo_d.IsChecked = (sb.ToString() == "true") ? true : false;
                GetPrivateProfileString("PAYLOAD", "cargo_e", "false", sb, 255, file_path);
                cbx_load_cargo_e.IsChecked = (sb.ToString() == "true") ? true : false;
                GetPrivateProfileString("PAYLOAD", "cargo_f", "false", sb, 255, file_path);
                cbx_load_cargo_f.IsChecked = (sb.ToString() == "true") ? true : false;
                GetPrivateProfileString("PAYLOAD", "cargo_g", "false", sb, 255, file_path);
                cbx_load_cargo_g.IsChecked = (sb.ToString() == "true") ? true : false;


                // Reached only when every key above was applied without an exception.
                return true;
            }
            catch
            {

            }
            // Any exception above is swallowed; ActivateModule does not look at this result.
            return false;
        }

        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            // The result is ignored, because write_settings has already shown a message box for
            // any failure.
            write_settings();
        }

        private void rbx_fuelweight_interior_passengers_Checked(object sender, RoutedEventArgs e)
        {
            // Switches the visible load controls to the passenger group.
            set_passenger_or_cargo(true);
        }

        private void rbx_fuelweight_interior_cargo_Checked(object sender, RoutedEventArgs e)
        {
            // Switches the visible load controls to the cargo group.
            set_passenger_or_cargo(false);
        }

        /// <summary>
        /// Sets each seat and cargo image to its on or off bitmap to match its check box. The Tag
        /// string records which bitmap is loaded, so a new BitmapImage is created only when the
        /// state changes; a null Tag on first use always loads one.
        /// </summary>
        private void set_load_images()
        {
            if (cbx_load_passengers_a.IsChecked == true)
            {
                // Trace: the box is checked and Tag is empty, so Tag differs from full; the on
                // bitmap is loaded and Tag becomes full. A second call with the box still checked
                // skips the load.
                if (img_load_passenger_a.Tag == null || img_load_passenger_a.Tag.ToString() != "full")
                {
                    img_load_passenger_a.Source = new BitmapImage(new Uri("pack://application:,,,/GALRILOR;component/UI/img_module_dhc3_passenger_a_on.png", UriKind.RelativeOrAbsolute));
                    img_load_passenger_a.Tag = "full";
                }
            }
            else
            {
                if (img_load_passenger_a.Tag == null || img_load_passenger_a.Tag.ToString() != "empty")
                {
                    img_load_passenger_a.Source = new BitmapImage(new Uri("pack://application:,,,/GALRILOR;component/UI/img_module_dhc3_passenger_a_off.png", UriKind.RelativeOrAbsolute));
                    img_load_passenger_a.Tag = "empty";
                }
            }

            if (cbx_load_passengers_b.IsChecked == true)
            {
                if (img_load_passenger_b.Tag == null || img_load_passenger_b.Tag.ToString() != "full")
                {
                    img_load_passenger_b.Source = new BitmapImage(new Uri("pack://application:,,,/GALRILOR;component/UI/img_module_dhc3_passenger_b_on.png", UriKind.RelativeOrAbsolute));
                    img_load_passenger_b.Tag = "full";
                }
            }
            else
            {
                if (img_load_passenger_b.Tag == null || img_load_passenger_b.Tag.ToString() != "empty")
                {
                    img_load_passenger_b.Source = new BitmapImage(new Uri("pack://application:,,,/GALRILOR;component/UI/img_module_dhc3_passenger_b_off.png", UriKind.RelativeOrAbsolute));
                    img_load_passenger_b.Tag = "empty";
                }
            }

            if (cbx_load_passengers_c.IsChecked == true)
            {
                if (img_load_passenger_c.Tag == null || img_load_passenger_c.Tag.ToString() != "full")
                {
                    img_load_passenger_c.Source = new BitmapImage(new Uri("pack://application:,,,/GALRILOR;component/UI/img_module_dhc3_passenger_c_on.png", UriKind.RelativeOrAbsolute));
                    img_load_passenger_c.Tag = "full";
                }
            }
            else
            {
                if (img_load_passenger_c.Tag == null || img_load_passenger_c.Tag.ToString() != "empty")
                {
                    img_load_passenger_c.Source = new BitmapImage(new Uri("pack://application:,,,/GALRILOR;component/UI/img_module_dhc3_passenger_c_off.png", UriKind.RelativeOrAbsolute));
                    img_load_passenger_c.Tag = "empty";
                }
            }

            if (cbx_load_passengers_d.IsChecked == true)
            {
                if (img_load_passenger_d.Tag == null || img_load_passenger_d.Tag.ToString() != "full")
                {
                    img_load_passenger_d.Source = new BitmapImage(new Uri("pack://application:,,,/GALRILOR;component/UI/img_module_dhc3_passenger_d_on.png", UriKind.RelativeOrAbsolute));
                    img_load_passenger_d.Tag = "full";
                }
            }
            else
            {
                if (img_load_passenger_d.Tag == null || img_load_passenger_d.Tag.ToString() != "empty")
                {
                    img_load_passenger_d.Source = new BitmapImage(new Uri("pack://application:,,,/GALRILOR;component/UI/img_module_dhc3_passenger_d_off.png", UriKind.RelativeOrAbsolute));
                    img_load_passenger_d.Tag = "empty";
                }
            }

            if (cbx_load_passengers_e.IsChecked == true)
            {
                if (img_load_passenger_e.Tag == null || img_load_passenger_e.Tag.ToString() != "full")
                {
                    img_load_passenger_e.Source = new BitmapImage(new Uri("pack://application:,,,/GALRILOR;component/UI/img_module_dhc3_passenger_e_on.png", UriKind.RelativeOrAbsolute));
                    img_load_passenger_e.Tag = "full";
                }
            }
            else
            {
                if (img_load_passenger_e.Tag == null || img_load_passenger_e.Tag.ToString() != "empty")
                {
                    img_load_passenger_e.Source = new BitmapImage(new Uri("pack://application:,,,/GALRILOR;component/UI/img_module_dhc3_passenger_e_off.png", UriKind.RelativeOrAbsolute));
                    img_load_passenger_e.Tag = "empty";
                }
            }

            // Cargo images exist only for slots d to g, and each mirrors its own check box the
            // same way as the seats above.
            if (cbx_load_cargo_d.IsChecked == true)
            {
                if (img_load_cargo_d.Tag == null || img_load_cargo_d.Tag.ToString() != "full")
                {
                    img_load_cargo_d.Source = new BitmapImage(new Uri("pack://application:,,,/GALRILOR;component/UI/img_module_dhc3_cargo_d_on.png", UriKind.RelativeOrAbsolute));
                    img_load_cargo_d.Tag = "full";
                }
            }
            else
            {
                if (img_load_cargo_d.Tag == null || img_load_cargo_d.Tag.ToString() != "empty")
                {
                    img_load_cargo_d.Source = new BitmapImage(new Uri("pack://application:,,,/GALRILOR;component/UI/img_module_dhc3_cargo_d_off.png", UriKind.RelativeOrAbsolute));
                    img_load_cargo_d.Tag = "empty";
                }
            }

            if (cbx_load_cargo_e.IsChecked == true)
            {
                if (img_load_cargo_e.Tag == null || img_load_cargo_e.Tag.ToString() != "full")
                {
                    img_load_cargo_e.Source = new BitmapImage(new Uri("pack://application:,,,/GALRILOR;component/UI/img_module_dhc3_cargo_e_on.png", UriKind.RelativeOrAbsolute));
                    img_load_cargo_e.Tag = "full";
                }
            }
            else
            {
                if (img_load_cargo_e.Tag == null || img_load_cargo_e.Tag.ToString() != "empty")
                {
                    img_load_cargo_e.Source = new BitmapImage(new Uri("pack://application:,,,/GALRILOR;component/UI/img_module_dhc3_cargo_e_off.png", UriKind.RelativeOrAbsolute));
                    img_load_cargo_e.Tag = "empty";
                }
            }

            if (cbx_load_cargo_f.IsChecked == true)
            {
                if (img_load_cargo_f.Tag == null || img_load_cargo_f.Tag.ToString() != "full")
                {
                    img_load_cargo_f.Source = new BitmapImage(new Uri("pack://application:,,,/GALRILOR;component/UI/img_module_dhc3_cargo_f_on.png", UriKind.RelativeOrAbsolute));
                    img_load_cargo_f.Tag = "full";
                }
            }
            else
            {
                if (img_load_cargo_f.Tag == null || img_load_cargo_f.Tag.ToString() != "empty")
                {
                    img_load_cargo_f.Source = new BitmapImage(new Uri("pack://application:,,,/GALRILOR;component/UI/img_module_dhc3_cargo_f_off.png", UriKind.RelativeOrAbsolute));
                    img_load_cargo_f.Tag = "empty";
                }
            }

            if (cbx_load_cargo_g.IsChecked == true)
            {
                if (img_load_cargo_g.Tag == null || img_load_cargo_g.Tag.ToString() != "full")
                {
                    img_load_cargo_g.Source = new BitmapImage(new Uri("pack://application:,,,/GALRILOR;component/UI/img_module_dhc3_cargo_g_on.png", UriKind.RelativeOrAbsolute));
                    img_load_cargo_g.Tag = "full";
                }
            }
            else
            {
                if (img_load_cargo_g.Tag == null || img_load_cargo_g.Tag.ToString() != "empty")
                {
                    img_load_cargo_g.Source = new BitmapImage(new Uri("pack://application:,,,/GALRILOR;component/UI/img_module_dhc3_cargo_g_off.png", UriKind.RelativeOrAbsolute));
                    img_load_cargo_g.Tag = "empty";
                }
            }
        }

        private void cbx_load_CheckChanged(object sender, RoutedEventArgs e)
        {
            // Shared handler for the payload check boxes. It refreshes all nine images, and the
            // Tag test skips the ones whose state has not changed.
            set_load_images();
        }

        // helper function to return values from the registry that might not exist
        public static T GetValue<T>(string registryKeyPath, string value, T defaultValue = default(T))
        {
            // Registry.GetValue returns defaultValue when the value name is missing but returns
            // null when the key itself is missing. Cast to a value type such as int, that null
            // throws, and a stored type that differs from T throws InvalidCastException. Every
            // caller here wraps the call in a try block.
            return (T)Registry.GetValue(registryKeyPath, value, defaultValue);
        }


        /// <summary>
        /// Adds every simulator root whose AppPath registry value leads to an existing base
        /// aircraft folder. The Steam Co-Existence value decides which registry key feeds the two
        /// Flight Simulator blocks. Each probe has its own try block, so one failure does not stop
        /// the rest.
        /// </summary>
        public void FSVersion()
        {
            bool is_steam = false;
            bool coexist_key_exists = false;

            // this value is set by Steam only
            try
            {
                // -1 means the value is absent. If the whole key is missing, the null result fails
                // the int cast, the catch leaves both flags false, and the code continues as if no
                // Steam install exists.
                int coexist = GetValue<int>("HKEY_CURRENT_USER\\Software\\Microsoft\\Microsoft Games\\Flight Simulator - Steam Edition", "Co-Existence", -1);

                if (coexist != -1)
                {
                    coexist_key_exists = true;

                    // Any value other than 1, for example 0, marks the key as present without
                    // setting is_steam.
                    if (coexist == 1)
                    {
                        is_steam = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            // old MS version
            if (is_steam == true || coexist_key_exists == false)
            {
                // Runs when Steam is flagged or when no Co-Existence value was found. If the value
                // exists but is not 1, the same 10.0 key is read by the else branch below instead.
                try
                {
                    string path = GetValue<string>("HKEY_CURRENT_USER\\Software\\Microsoft\\Microsoft Games\\Flight Simulator\\10.0", "AppPath", null);
                    if (path != null)
                    {
                        // Removes embedded NUL characters from the registry string. The folder
                        // test then joins by plain concatenation, so AppPath must end with a path
                        // separator for the test to match.
                        path = path.Replace("\0", "");
                        if (Directory.Exists(path + "SimObjects\\Airplanes\\DHC-3 Turbine Otter Pelleno"))
                        {
                            sim_paths.Add(path);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // steam version
            try
            {
                string path = null;

                // Cases: is_steam true reads the Steam Edition key; value present but not 1 reads
                // the Flight Simulator 10.0 key; no value leaves path null, so nothing is added
                // here.
                if (is_steam == true)
                {
                    path = GetValue<string>("HKEY_CURRENT_USER\\Software\\Microsoft\\Microsoft Games\\Flight Simulator - Steam Edition\\10.0", "AppPath", null);
                }
                else
                {
                    if (coexist_key_exists == true)
                    {
                        path = GetValue<string>("HKEY_CURRENT_USER\\Software\\Microsoft\\Microsoft Games\\Flight Simulator\\10.0", "AppPath", null);
                    }
                }

                if (path != null)
                {
                    path = path.Replace("\0", "");
                    if (Directory.Exists(path + "SimObjects\\Airplanes\\DHC-3 Turbine Otter Pelleno"))
                    {
                        sim_paths.Add(path);
                    }
                }
            }
            catch (Exception)
            {
            }

            // P3D
            try
            {
                // The remaining blocks repeat the same read, strip and folder test for different
                // Prepar3D registry keys.
                string path = GetValue<string>("HKEY_CURRENT_USER\\Software\\LockheedMartin\\Prepar3D", "AppPath", null);
                if (path != null)
                {
                    path = path.Replace("\0", "");
                    if (Directory.Exists(path + "SimObjects\\Airplanes\\DHC-3 Turbine Otter Pelleno"))
                    {
                        sim_paths.Add(path);
                    }
                }
            }
            catch (Exception)
            {
            }

            // P3D v2.x
            try
            {
                string path = GetValue<string>("HKEY_CURRENT_USER\\Software\\Lockheed Martin\\Prepar3D v2", "AppPath", null);
                if (path != null)
                {
                    path = path.Replace("\0", "");
                    if (Directory.Exists(path + "SimObjects\\Airplanes\\DHC-3 Turbine Otter Pelleno"))
                    {
                        sim_paths.Add(path);
                    }
                }
            }
            catch (Exception)
            {
            }

            // P3D v3.x
            try
            {
                string path = GetValue<string>("HKEY_CURRENT_USER\\Software\\Lockheed Martin\\Prepar3D v3", "AppPath", null);
                if (path != null)
                {
                    path = path.Replace("\0", "");
                    if (Directory.Exists(path + "SimObjects\\Airplanes\\DHC-3 Turbine Otter Pelleno"))
                    {
                        sim_paths.Add(path);
                    }
                }
            }
            catch (Exception)
            {
            }

            // P3D v4.x
            try
            {
                string path = GetValue<string>("HKEY_CURRENT_USER\\Software\\Lockheed Martin\\Prepar3D v4", "AppPath", null);
                if (path != null)
                {
                    path = path.Replace("\0", "");
                    if (Directory.Exists(path + "SimObjects\\Airplanes\\DHC-3 Turbine Otter Pelleno"))
                    {
                        sim_paths.Add(path);
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// For each found simulator root, rewrites the model line in four aircraft variants'
        /// Aircraft.cfg to match the load type, then replaces the base aircraft's panel.cfg with
        /// the selected radio layout. An error for one root is shown and the loop moves on to the
        /// next root. The method returns false in every case.
        /// </summary>
        public bool readwrite_aircraftcfg()
        {
            // x is the index of the line being scanned, so a matching line can be replaced in
            // place in the array.
            int x = 0;
            foreach (string path in sim_paths)
            {
                try
                {

                    // Four variant folders; a variant whose folder does not exist is skipped.
                    string[] main_versions = new string[] { "SimObjects\\Airplanes\\DHC-3 Turbine Otter Pelleno\\",
                                                            "SimObjects\\Airplanes\\DHC-3 Turbine Otter Amphibian Pelleno\\",
                                                            "SimObjects\\Airplanes\\DHC-3 Turbine Otter Straight Floats Pelleno\\",
                                                            "SimObjects\\Airplanes\\DHC-3 Turbine Otter Ski Pelleno\\" };

                    foreach (string version in main_versions)
                    {
                        x = 0;

                        // Each entry ends with a backslash, so appending a file name to path_f
                        // yields a file inside the folder.
                        string path_f = System.IO.Path.Combine(path, version);

                        string aircraftcfg_path = path_f + "Aircraft.cfg";

                        if (System.IO.Directory.Exists(path_f))
                        {
                            // back up aircraft.cfg before changing it
                            string[] aircraftcfg_lines = File.ReadAllLines(aircraftcfg_path);
                            // The backup is overwritten on every save, so it holds the file as it
                            // was just before this save.
                            System.IO.File.WriteAllLines(path_f + "Aircraft_backup.cfg", aircraftcfg_lines);

                            foreach (string line in aircraftcfg_lines)
                            {
                                // Lines are split on every equals sign, so a line with none or
                                // with more than one is left untouched. The key is compared
                                // exactly, so surrounding spaces or different casing prevent a
                                // match.
                                string[] parts = line.Split('=');
                                if (parts.Length == 2)
                                {
                                    var key = parts[0];
                                    switch (key)
                                    {
                                        case "model":
                                            // Cargo sets model to 1 and any other load type clears
                                            // the value. Every matching model line in the file is
                                            // changed, whatever section it is in.
                                            if (rbx_fuelweight_interior_cargo.IsChecked == true)
                                            {
                                                aircraftcfg_lines[x] = "model=1";
                                            }
                                            else
                                            {
                                                aircraftcfg_lines[x] = "model=";
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                x++;
                            }
                            // Writes the whole array back, including the lines that did not
                            // change.
                            System.IO.File.WriteAllLines(aircraftcfg_path, aircraftcfg_lines);
                        }
                    }

                    // INSTRUMENT PANEL RADIOS
                    // INSTRUMENT PANEL RADIOS
                    // INSTRUMENT PANEL RADIOS

                    string folder_path = System.IO.Path.Combine(path, "SimObjects\\Airplanes\\DHC-3 Turbine Otter Pelleno\\panel\\");
                    // Source layouts are kept in a PanelConfigs subfolder beside the live
                    // panel.cfg.
                    string radios_path = folder_path + "PanelConfigs\\";

                    // Only the base variant's panel is switched; the other three variants' panels
                    // are not touched here.
                    if (System.IO.Directory.Exists(folder_path))
                    {
                        string[] panels = {"MV_GNS530_430_Panel.cfg","MV_GNS530_430_WX_Panel.cfg",
                            "F1_GNS430x2_Panel.cfg", "F1_GNS430x2_WX_Panel.cfg",
                            "F1_GNS530_430_Panel.cfg", "F1_GNS530_430_WX_Panel.cfg",
                            "F1_GTN650x2_Panel.cfg", "F1_GTN650x2_WX_Panel.cfg",
                            "F1_GTN750_650_Panel.cfg", "F1_GTN750_650_WX_Panel.cfg",
                            "F1_GTN750_GNS430_Panel.cfg", "F1_GTN750_GNS430_WX_Panel.cfg",
                            "RXP_430x2_Panel.cfg", "RXP_430x2_WX_Panel.cfg",
                            "RXP_530_430_panel.cfg", "RXP_530_430_WX_panel.cfg",
                            "NavStax_Panel.cfg", "NavStax_WX_Panel.cfg",
                            "Freeradio_Panel.cfg", "Freeradio_WX_Panel.cfg"};
                        // The combo index picks a file by position, so the combo's item order must
                        // match this array; for example, index 2 selects F1_GNS430x2_Panel.cfg. An
                        // index outside 0 to 19 throws and is reported by the catch below.
                        string source = radios_path + panels[cmb_unit.SelectedIndex];
                        string destination = folder_path + "panel.cfg";

                        // File.Delete does nothing when the file is absent. If the source layout
                        // is missing, the copy throws after the delete, leaving no panel.cfg.
                        File.Delete(destination);
                        File.Copy(source, destination, true);
                    }

                }
                catch (Exception ex)
                {
                    // Reports the failure for this simulator root and continues with the next one.
                    MessageBox.Show(ex.ToString(), "Error", MessageBoxButton.OK);
                }
            }

            // The result carries no status, and write_settings discards it.
            return false;
        }

        /// <summary>
        /// Enables the three volume sliders only when the manual select radio is checked and
        /// disables them when sound is synced; this matches the slider step at the end of
        /// read_settings.
        /// </summary>
        private void rbn_vol_sync_Checked(object sender, RoutedEventArgs e)
        {
            if ((bool)rbn_vol_sel.IsChecked)
            {
                sld_eng_ext.IsEnabled = true;
                sld_eng_int.IsEnabled = true;
                sld_cpt.IsEnabled = true;
            }
            else
            {
                sld_eng_ext.IsEnabled = false;
                sld_eng_int.IsEnabled = false;
                sld_cpt.IsEnabled = false;
            }
        }

        /// <summary>
        /// Selection guard for the first change after read_settings clears unitinit: the box is put
        /// back on the stored unit if it differs, and later user changes pass through.
        /// </summary>
        private void UnitChange(object sender, SelectionChangedEventArgs e)
        {
            if (unitinit == false)
            {
                if (cmb_unit.SelectedIndex != unit)
                {
                    // This assignment raises SelectionChanged again before unitinit is set; that
                    // nested call finds the index equal to unit and only sets the flag.
                    cmb_unit.SelectedIndex = unit;
                }
                unitinit = true;
            }
        }
    }
}
