namespace APO3GUI
{
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;

    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Windows.Controls.Button.set_Content(System.Object)", Justification = "Not translated in this release")]
    public partial class Advanced : Window
    {
        private App the_app;

        /// <summary>
        /// Label colours: yellow marks an active effect, gray marks off, and orange marks the Basic
        /// label while powered.
        /// </summary>
        private System.Windows.Media.SolidColorBrush orangeColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(241, 101, 33));
        private System.Windows.Media.SolidColorBrush yellowColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(253, 184, 19));
        private System.Windows.Media.SolidColorBrush grayColor   = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(103, 103, 103));

        /// <summary>
        /// If true, we are currently selecting the output.  (We are showing Internal External 1 External 2)
        /// </summary>
        private bool bSelectingOutput { get; set; }

        /// <summary>
        /// Size in px of the slider images being clipped; the clip maths scales this height by
        /// 0.92.
        /// </summary>
        private const double dbVerticalSliderHeight = 109;
        private const double dbVerticalSliderWidth  = 20;

        // This timer is used for only the Headphone menu, because Headphones could come and go while we are showing.
        private DispatcherTimer dispatcherTimer = null;

        private Slider bassSlider;
        private Slider claritySlider;
        private Slider definitionSlider;

        /// <summary>
        /// Label on top of the 'internal' image.  We make it transparent, add it, and then we can detect that we should switch back to internal.
        /// </summary>
        private Label InternalLabel;

        /// <summary>
        /// Label on top of the 'Headphone' image.  We make it transparent, add it, and then we can detect that we should switch back to external2. 
        /// </summary>
        private Label HeadphoneLabel;


        /// <summary>
        /// Label on top of the 'Externak' image.  We make it transparent, add it, and then we can detect that we should switch back to external2. 
        /// </summary>
        private Label ExternalLabel;

        /// <summary>
        /// True if we are resetting every output.
        /// </summary>
        private bool bResetAll;

        /// <summary>
        /// Equalizer elements that are enabled and disabled together.
        /// </summary>
        private FrameworkElement[] EqElements;

        /// <summary>
        /// The GEQ bands, each with its images and slider.
        /// </summary>
        private GEQBandInfo[] imagePairs;

        /// <summary>
        /// Builds the layout for the displayed product name, adds the code-made sliders and hit
        /// targets, then loads levels from apoParams. Application.Current must be an App, or the
        /// cast throws.
        /// </summary>
        public Advanced()
        {
            int sliderHeight = 100;
            int sliderWidth = 30;
            this.the_app = (App)(Application.Current);

            // we are not currently selecting the output.
            bSelectingOutput = false;

            FontFamily myFont = new FontFamily("Helvetica");
            int myFontSize = 14;
            Brush myBrush = Brushes.AntiqueWhite;

            // Loads the .xaml file using InitializeComponent()
            InitializeComponent();

            if (this.the_app.DisplayedProductName == "NORRELIX Premium Sound 2" ||
                this.the_app.DisplayedProductName == "RALMEDEX Studio Sound")
            {
                // Setup the Element array so it can be enabled disabled all at the same with just a few lines below.
                EqElements = new FrameworkElement[] { ON_5Bands, _100_Slider, _300_Slider, _1K_Slider_5Bands, _3K_Slider, _10K_Slider };

                ralmedexLogoSound.Visibility = Visibility.Collapsed;
                ralmedexLogoStudioSound.Visibility = Visibility.Visible;

                // Switch Over GEQ.
                Advanced_Equalizer.Visibility = Visibility.Collapsed;
                Advanced_Equalizer_5Bands.Visibility = Visibility.Visible;

                // And move the defaults a bit down.
                double defaultTop = 65;
                this.Defaults.SetValue(Canvas.TopProperty, defaultTop);
                this.Title = "RALMEDEX Studio Sound";
            }
            else if (this.the_app.DisplayedProductName == "RALMEDEX Sound")
            {
                if (!the_app.bIntelGui)
                {
                    // Setup the Element array so it can be enabled disabled all at the same with just a few lines below.
                    EqElements = new FrameworkElement[] { ON_5Bands, _100_Slider, _300_Slider, _1K_Slider_5Bands, _3K_Slider, _10K_Slider };

                    ralmedexLogoSound.Visibility = Visibility.Visible;
                    ralmedexLogoStudioSound.Visibility = Visibility.Collapsed;

                    // Switch Over GEQ.
                    Advanced_Equalizer.Visibility = Visibility.Collapsed;
                    Advanced_Equalizer_5Bands.Visibility = Visibility.Visible;
                }
                else
                {
                    // With bIntelGui set, the equalizer is hidden, so there are no EQ elements to
                    // enable or disable.
                    EqElements = new FrameworkElement[0];
                    Grid_BG1.Visibility = Visibility.Collapsed;
                    Separator.Visibility = Visibility.Collapsed;
                    Advanced_Equalizer.Visibility = Visibility.Collapsed;
                    Numbers.Visibility = Visibility.Collapsed;
                    EQ_Power1.Visibility = Visibility.Collapsed;
                }

                // Runs after both sub-branches, so the bIntelGui layout shows this logo too.
                ralmedexLogoSound.Visibility = Visibility.Visible;
                ralmedexLogoStudioSound.Visibility = Visibility.Collapsed;

                // Hide 3DSound
                this.Button_3D.Visibility = Visibility.Collapsed;
                this._3D_label.Visibility = Visibility.Collapsed;

                // And move surround to be where 3D was.
                {
                    // Shifted 60 px so Surround takes the slot of the collapsed 3D button. The
                    // other buttons shift by smaller amounts, and their labels widen to fit.
                    double left = (double)this.Surround_label.GetValue(Canvas.LeftProperty);
                    this.Surround_label.SetValue(Canvas.LeftProperty, left - 60);
                }

                {
                    // Move the Surround Button to where the 3D button was.
                    double left = (double)this.Button_Surround.GetValue(Canvas.LeftProperty);
                    this.Button_Surround.SetValue(Canvas.LeftProperty, left - 60);
                }

                // Move volume max, bass boost, over to the side and hide them.
                {
                    double left = (double)this.Volume_max_label.GetValue(Canvas.LeftProperty);
                    this.Volume_max_label.SetValue(Canvas.LeftProperty, left - 42);
                    double width = (double)this.Volume_max_label.GetValue(FrameworkElement.WidthProperty);
                    this.Volume_max_label.SetValue(FrameworkElement.WidthProperty, width + 14);
                }

                {
                    // Move the volume max button to fit in where the truvolume button was.
                    double left = (double)this.Button_VolumeMax.GetValue(Canvas.LeftProperty);
                    this.Button_VolumeMax.SetValue(Canvas.LeftProperty, left - 35);
                }

                // Move the Bass boost to where the terrain was
                {
                    double left = (double)this.Bass_boost_label.GetValue(Canvas.LeftProperty);
                    this.Bass_boost_label.SetValue(Canvas.LeftProperty, left - 12);
                    double width = (double)this.Bass_boost_label.GetValue(FrameworkElement.WidthProperty);
                    this.Bass_boost_label.SetValue(FrameworkElement.WidthProperty, width + 8);
                }

                {
                    // Move the Bass button to where the terrain button was.
                    double left = (double)this.Button_BassBoost.GetValue(Canvas.LeftProperty);
                    this.Button_BassBoost.SetValue(Canvas.LeftProperty, left - 10);
                }

                {
                    double defaultTop = 55;
                    this.Defaults.SetValue(Canvas.TopProperty, defaultTop);
                }
                this.Title = "RALMEDEX Sound";
            }
            else if (this.the_app.DisplayedProductName == "NORRELIX Premium Voice Pro 2")
            {
                this.Title = "Premium Voice Pro";
            }

            // All three selected-output images start hidden; SetUI shows the one matching
            // iDeviceType.
            this.Internal.Opacity = 0;
            this.External1.Opacity = 0;
            this.External2.Opacity = 0;

            SetupLocalizations();

            // Create the invisible label that will appear over the internal menu.  If we receive a mouse up, we will switch back to
            // 'This is your output device', which means that we will switch back to Internal
            this.InternalLabel = new Label();
            double buttonWidth = 60;
            double buttonHeight = 50;
            // Hit targets sit 10 px below the top of the scrolling canvas, at left offsets 10, 90
            // and 170, each 60x50. They go on the root canvas rather than Output_selector, so the
            // selector's slide transform does not move them. Hidden elements take no mouse input,
            // so they only respond once Arrow_MouseUp shows them.
            double buttonTop = Canvas.GetTop(this.scrolling) + 10;
            double buttonLeft = Canvas.GetLeft(this.scrolling) + 10;

            this.InternalLabel.SetValue(Canvas.LeftProperty, buttonLeft);
            this.InternalLabel.SetValue(Canvas.TopProperty, buttonTop);
            this.InternalLabel.SetValue(FrameworkElement.WidthProperty, buttonWidth);
            this.InternalLabel.SetValue(FrameworkElement.HeightProperty, buttonHeight);
            this.InternalLabel.Visibility = Visibility.Hidden;
            ps2_advanced.Children.Add(this.InternalLabel);
            this.InternalLabel.MouseUp += new System.Windows.Input.MouseButtonEventHandler(InternalLabel_MouseUp);

            // Create the invisible label that will appear over the headphone menu.  If we receive a mouse up, we will switch back to
            // 'This is your output device', which means that we will switch back to headphones 
            this.HeadphoneLabel = new Label();
            buttonWidth = 60;
            buttonHeight = 50;
            buttonTop = Canvas.GetTop(this.scrolling) + 10;
            buttonLeft = Canvas.GetLeft(this.scrolling) + 90;

            this.HeadphoneLabel.SetValue(Canvas.LeftProperty, buttonLeft);
            this.HeadphoneLabel.SetValue(Canvas.TopProperty, buttonTop);
            this.HeadphoneLabel.SetValue(FrameworkElement.WidthProperty, buttonWidth);
            this.HeadphoneLabel.SetValue(FrameworkElement.HeightProperty, buttonHeight);
            this.HeadphoneLabel.Visibility = Visibility.Hidden;
            ps2_advanced.Children.Add(this.HeadphoneLabel);
            this.HeadphoneLabel.MouseUp += new System.Windows.Input.MouseButtonEventHandler(HeadphoneLabel_MouseUp);

            // Create the invisible label that will appear over the external menu.  If we receive a mouse up, we will switch back to
            // 'This is your output device', which means that we will switch back to external 
            this.ExternalLabel = new Label();
            buttonWidth = 60;
            buttonHeight = 50;
            buttonTop = Canvas.GetTop(this.scrolling) + 10;
            buttonLeft = Canvas.GetLeft(this.scrolling) + 170;

            this.ExternalLabel.SetValue(Canvas.LeftProperty, buttonLeft);
            this.ExternalLabel.SetValue(Canvas.TopProperty, buttonTop);
            this.ExternalLabel.SetValue(FrameworkElement.WidthProperty, buttonWidth);
            this.ExternalLabel.SetValue(FrameworkElement.HeightProperty, buttonHeight);
            this.ExternalLabel.Visibility = Visibility.Hidden;
            ps2_advanced.Children.Add(this.ExternalLabel);
            this.ExternalLabel.MouseUp += new System.Windows.Input.MouseButtonEventHandler(ExternalLabel_MouseUp);
            

            double bassSliderLeft = Canvas.GetLeft(BASS_slider_on) + 8;
            // Slider sits 8 px right of and 3 px above the lit image whose clip it drives.
            double bassSliderTop = Canvas.GetTop(BASS_slider_on) - 3;
            bassSlider = new Slider();
            bassSlider.Height = sliderHeight;
            bassSlider.Width = sliderWidth;
            bassSlider.SetValue(Canvas.LeftProperty, bassSliderLeft);
            bassSlider.SetValue(Canvas.TopProperty, bassSliderTop);
            bassSlider.Orientation = Orientation.Vertical;
            bassSlider.Maximum = 100;
            bassSlider.IsMoveToPointEnabled = true;
            // Set before ValueChanged is hooked up, so no APO command goes out here;
            // SetSliderLevels at the end of the constructor replaces this value.
            bassSlider.Value = 100;

            // Place slider on top of the canvas.
            ON6.Children.Add(bassSlider);

            // Register the value changed event
            bassSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(bassSlider_ValueChanged);
            // Pressing any slider closes an open reset menu.
            bassSlider.PreviewMouseDown += new MouseButtonEventHandler(SliderMouseDown);

            double claritySliderLeft = Canvas.GetLeft(VOICE_slider_on) + 8;
            double claritySliderTop = Canvas.GetTop(VOICE_slider_on) - 3;
            claritySlider = new Slider();
            claritySlider.Height = sliderHeight;
            claritySlider.Width = sliderWidth;
            claritySlider.SetValue(Canvas.LeftProperty, claritySliderLeft);
            claritySlider.SetValue(Canvas.TopProperty, claritySliderTop);
            claritySlider.Orientation = Orientation.Vertical;
            claritySlider.Maximum = 100;
            claritySlider.IsMoveToPointEnabled = true;
            claritySlider.Value = 100;

            // Place slider on top of the canvas.
            ON6.Children.Add(claritySlider);

            // Register the value changed event
            claritySlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(claritySlider_ValueChanged);
            claritySlider.PreviewMouseDown += new MouseButtonEventHandler(SliderMouseDown);

            double definitionSliderLeft = Canvas.GetLeft(TREBLE_slider_on) + 8;
            double definitionSliderTop = Canvas.GetTop(TREBLE_slider_on) - 3;
            definitionSlider = new Slider();
            definitionSlider.Height = sliderHeight;
            definitionSlider.Width = sliderWidth;
            definitionSlider.SetValue(Canvas.LeftProperty, definitionSliderLeft);
            definitionSlider.SetValue(Canvas.TopProperty, definitionSliderTop);
            definitionSlider.Orientation = Orientation.Vertical;
            definitionSlider.Maximum = 100;
            definitionSlider.IsMoveToPointEnabled = true;
            definitionSlider.Value = 100;

            // Place slider on top of the canvas.
            ON6.Children.Add(definitionSlider);

            // Register the value changed event
            definitionSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(definitionSlider_ValueChanged);
            definitionSlider.PreviewMouseDown += new MouseButtonEventHandler(SliderMouseDown);

            // Add a on/off button for the GEQ on the black area of the studio sound and sound versions
            Label geqOn = new Label();
            if (this.the_app.DisplayedProductName == "NORRELIX Premium Sound 2" ||
                this.the_app.DisplayedProductName == "RALMEDEX Studio Sound")
            {
                // This label is sized and placed over ON7_5Bands so it catches GEQ on/off clicks.
                double left = Canvas.GetLeft(ON7_5Bands);
                double top = Canvas.GetTop(ON7_5Bands);

                geqOn.SetValue(Canvas.LeftProperty, left);
                geqOn.SetValue(Canvas.TopProperty, top);
                geqOn.SetValue(FrameworkElement.WidthProperty, ON7_5Bands.Width);
                geqOn.SetValue(FrameworkElement.HeightProperty, ON7_5Bands.Height);

                geqOn.FontSize = myFontSize;
                geqOn.Foreground = myBrush;
                geqOn.FontFamily = myFont;
                geqOn.VerticalContentAlignment = VerticalAlignment.Center;
                geqOn.HorizontalContentAlignment = HorizontalAlignment.Center;
                geqOn.Cursor = Cursors.Hand;
                geqOn.MouseUp += new System.Windows.Input.MouseButtonEventHandler(geqOnLabel_MouseUp);
                geqOn.IsEnabled = true;
                this.EQ_Power1_5Bands.Children.Add(geqOn);

                this.imagePairs = new GEQBandInfo[]
                {
                new GEQBandInfo(_100_Slider, _100_Slider1),
                new GEQBandInfo(_300_Slider, _300_Slider1),
                new GEQBandInfo(_1K_Slider_5Bands, _1K_Slider1_5Bands),
                new GEQBandInfo(_3K_Slider, _3K_Slider1),
                new GEQBandInfo(_10K_Slider, _10K_Slider1)
                };

                foreach (GEQBandInfo p in imagePairs)
                {
                    // Band slider sits 6 px left of and 3 px above the lit band image.
                    double tleft = Canvas.GetLeft(p.imageOn) - 6;
                    double ttop = Canvas.GetTop(p.imageOn) - 3;
                    Slider geqSlider = p.slider;
                    geqSlider.Height = sliderHeight;
                    geqSlider.Width = sliderWidth;
                    geqSlider.SetValue(Canvas.LeftProperty, tleft);
                    geqSlider.SetValue(Canvas.TopProperty, ttop);
                    geqSlider.Orientation = Orientation.Vertical;
                    // Each band ranges 0..100 with gain 0 at 50, so boosts stay reachable. It
                    // starts at 50 while GEQ is enabled, otherwise at 100.
                    geqSlider.Maximum = 100;
                    geqSlider.IsMoveToPointEnabled = true;
                    geqSlider.Value = the_app.GeqEnable ? 50 : 100;

                    // Place slider on top of the canvas.
                    GEQ_Sliders_5Bands.Children.Add(geqSlider);

                    // Register the value changed event
                    geqSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(GeqSlider_ValueChanged);
                    geqSlider.PreviewMouseDown += new MouseButtonEventHandler(SliderMouseDown);

                    // Sliders are enabled by WPF default either way; SetEQSlider overrides this
                    // when it runs.
                    if (the_app.GeqEnable)
                    {
                        geqSlider.IsEnabled = true;
                    }
                }
            }
            else if (this.the_app.DisplayedProductName == "RALMEDEX Sound")
            {
                // Add a on/off button for the GEQ on the black area of the studio sound and sound versions
                double left = Canvas.GetLeft(ON7_5Bands);
                double top = Canvas.GetTop(ON7_5Bands);

                geqOn.SetValue(Canvas.LeftProperty, left);
                geqOn.SetValue(Canvas.TopProperty, top);
                geqOn.SetValue(FrameworkElement.WidthProperty, ON7_5Bands.Width);
                geqOn.SetValue(FrameworkElement.HeightProperty, ON7_5Bands.Height);

                geqOn.FontSize = myFontSize;
                geqOn.Foreground = myBrush;
                geqOn.FontFamily = myFont;
                geqOn.VerticalContentAlignment = VerticalAlignment.Center;
                geqOn.HorizontalContentAlignment = HorizontalAlignment.Center;
                geqOn.Cursor = Cursors.Hand;
                geqOn.MouseUp += new System.Windows.Input.MouseButtonEventHandler(geqOnLabel_MouseUp);
                geqOn.IsEnabled = true;
                this.EQ_Power1_5Bands.Children.Add(geqOn);

                imagePairs = new GEQBandInfo[]
                {
                new GEQBandInfo(_100_Slider, _100_Slider1),
                new GEQBandInfo(_300_Slider, _300_Slider1),
                new GEQBandInfo(_1K_Slider_5Bands, _1K_Slider1_5Bands),
                new GEQBandInfo(_3K_Slider, _3K_Slider1),
                new GEQBandInfo(_10K_Slider, _10K_Slider1)
                };

                foreach (GEQBandInfo p in imagePairs)
                {
                    double tleft = Canvas.GetLeft(p.imageOn) - 6;
                    double ttop = Canvas.GetTop(p.imageOn) - 3;
                    Slider geqSlider = p.slider;
                    geqSlider.Height = sliderHeight;
                    geqSlider.Width = sliderWidth;
                    geqSlider.SetValue(Canvas.LeftProperty, tleft);
                    geqSlider.SetValue(Canvas.TopProperty, ttop);
                    geqSlider.Orientation = Orientation.Vertical;
                    geqSlider.Maximum = 100;
                    geqSlider.IsMoveToPointEnabled = true;
                    geqSlider.Value = the_app.GeqEnable ? 50 : 100;

                    // Place slider on top of the canvas.
                    GEQ_Sliders_5Bands.Children.Add(geqSlider);

                    // Register the value changed event
                    geqSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(GeqSlider_ValueChanged);
                    geqSlider.PreviewMouseDown += new MouseButtonEventHandler(SliderMouseDown);

                    if (the_app.GeqEnable)
                        geqSlider.IsEnabled = true;
                }
            }

            this.Version.Text = App.AssemblyVersion;

            // Must run last: it needs the sliders, imagePairs and handlers created above, and it
            // sends the loaded levels to the APO.
            SetSliderLevels();
            SetGEQSliderLevels();
        }

        /// <summary>
        /// Reset every output to its defaults.
        /// </summary>
        public void ResetAll()
        {
            this.bResetAll = true;
            // The handler reads neither argument, so null sender and event args are accepted.
            // bResetAll must be set first to take the all-outputs path.
            this.ResetConfirmLeft_MouseUp(null, null);
        }

        /// <summary>
        /// Find the band that owns the given slider.
        /// </summary>
        private GEQBandInfo GetBandInfo(Slider s)
        {
            // Array.Find returns null when s is not one of the band sliders.
            return Array.Find(this.imagePairs, element => element.slider == s);
        }

        private void SetupLocalizations()
        {
            // Each TextBlock may appear only once as a key, since a duplicate throws when the
            // initializer runs. One resource key can serve two TextBlocks, as with the lit and
            // dimmed output buttons.
            Dictionary<TextBlock, string> locDict = new Dictionary<TextBlock, string>()
            {
                // Basic Mode help screen
                {MASTER_POWER_lower, "advanced_help_master_power"},
                {BACK_TO_BASIC_SCREEN, "advanced_help_back_to_basic"},
                {TECHNOLOGY_ENABLED_FOR_THIS_TUNING, "basic_help_technology"},
                {EQ_POWER, "advanced_help_eq_power"},
                {RESET_SETTINGS,"advanced_help_reset"},
                {CHANGE_THE_OUTPUT_DEVICE,"basic_help_output"},
                {ADJUST_VIRTUALIZER_SETTINGS,   "advanced_help_adjust"},
                // bottom left selector.
                {Basic_label, "Basic"},

                // Advanced Mode
                {BASS_text,     "Bass"},
                {VOICE_text,    "Voice"},
                {TREBLE_text,   "Treble"},
                { _3D_label,    "3D"},
                { Surround_label,"Surround"},
                { Volume_max_label, "Volume_max"},
                { Bass_boost_label, "Bass_boost"},
                { Default_label, "Default"},

                // Output selector graphics buttons
                {   Internal_label, "Internal"},
                {   External1_label, "External1"},
                {   External2_label, "External2"},

                // Output selector black buttons
                {   Internal_off_label, "Internal"},
                {   External1_off_label, "External1"},
                {   External2_off_label, "External2"},
                // Reset Popup menus
                {   ResetMenuBottomText, "Reset_all"},
                {   ResetNo, "No"},
                {   ResetYes, "Yes"},
            };

            foreach (KeyValuePair<TextBlock, string> loc in locDict)
            {
                loc.Key.Text = this.the_app.rm.GetString(loc.Value);
            }
        }

        private void Mic_Button_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Toggles between 850 and 630; any width other than exactly 850 becomes 850.
            if (this.Width == 850)
            {
                close.Visibility = Visibility.Visible;
                BasicWindowIcons.Visibility = Visibility.Visible;
                this.Width = 630;
            }
            else
            {
                close.Visibility = Visibility.Hidden;
                BasicWindowIcons.Visibility = Visibility.Hidden;
                this.Width = 850;
            }
        }

        /// <summary>
        /// If we receive a mouse up on the help screen, hide it.
        /// </summary>
        private void ADVANCED_Minimal_HelpScreen_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.ADVANCED_Minimal_HelpScreen.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Hide the reset pop up menus
        /// </summary>
        private void CloseResetMenus()
        {
            this.ResetPopUp1.Visibility = Visibility.Hidden;
            this.ResetPopUp2.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// If the menu is shown, and we receive a mouseup on "no", just close the menu
        /// </summary>
        private void ResetConfirmRight_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.CloseResetMenus();
        }

        /// <summary>
        /// If the menu is shown, and we receive a mouseup on "yes", perform an output or all reset.
        /// </summary>
        private void ResetConfirmLeft_MouseUp(object sender, MouseButtonEventArgs e)
        {
            string endRes = "";
            string caseRes = "";
            string endPointPath = "";

            this.CloseResetMenus();

            // The output type and endpoint path are captured before any defaults are applied; the
            // registry names below are built from them.
            App.OutType curOut = this.the_app.CurrentOutputType;
            endPointPath = this.the_app.apoEndpoint.RegistryPath;

            if (this.bResetAll)
            {
                this.the_app.SetAllDefaults();
                // Tell the current reset button not to fill in the output type.
                this.the_app.ResetAllJustPressed = true;

                // Get rid of the overridden output types.
                try
                {
                    // Registry failures are swallowed; the APO commands below still run.
                    using (Microsoft.Win32.RegistryKey key = App.GetAppRegKey(true))
                    {
                        if (key != null)
                        {
                            // If we aren't overriding anything, and we have the fake device in the output selector, overwrite the selector.
                            key.SetValue("Internal", "ApoOpMode:" + this.the_app.DefaultOpMode(App.OutType.otInternal) + "/UAPO3-Internal Stereo");
                            key.SetValue("Headphones", "ApoOpMode:" + this.the_app.DefaultOpMode(App.OutType.otHeadpone) + "/" + the_app.HeadphoneString);
                            key.SetValue("External", "ApoOpMode:" + this.the_app.DefaultOpMode(App.OutType.otExternal) + "/UAPO3-External");

                            // Each output is written twice, once under its plain name and once
                            // suffixed with ".<endpoint path>"; SetUI reads only the suffixed
                            // form. Values take the form "ApoOpMode:<default mode>/<effect name>".
                            key.SetValue("Internal." + endPointPath, "ApoOpMode:" + this.the_app.DefaultOpMode(App.OutType.otInternal) + "/UAPO3-Internal Stereo");
                            key.SetValue("Headphones." + endPointPath, "ApoOpMode:" + this.the_app.DefaultOpMode(App.OutType.otHeadpone) + "/" + the_app.HeadphoneString);
                            key.SetValue("External." + endPointPath, "ApoOpMode:" + this.the_app.DefaultOpMode(App.OutType.otExternal) + "/UAPO3-External");
                        }
                    }
                }
                catch (Exception)
                {
                }

                // We have to reset the current output too.
                this.the_app.apoCommand(App.ApoCommand.apoPutSpeakerType, App.CurrentAPOOutputType(curOut));
                // 3D and Surround follow the current output's defaults.
                this.the_app.apoCommand(App.ApoCommand.apoPut3D, this.the_app.Is3DDefaultOn(curOut) ? 1 : 0);
                this.the_app.apoCommand(App.ApoCommand.apoPutSurround, this.the_app.IsSurroundDefaultOn(curOut) ? 1 : 0);
            }
            else
            {
                // Call the 'set current speaker defaults' routine, which sets the_app.apoParams.
                this.the_app.SetCurrentSpeakerDefaults();

                // Construct a string that will be placed in the registry.  Note that the prefix has to match what the APO picks up on
                caseRes = "ApoOpMode:" + the_app.DefaultOpMode(curOut) + "/";
                switch (curOut)
                {
                    case App.OutType.otInternal:
                        endRes = "Internal";
                        caseRes += "UAPO3-Internal Stereo";
                        break;

                    case App.OutType.otHeadpone:
                        endRes = "Headphones";
                        caseRes += the_app.HeadphoneString;
                        break;

                    case App.OutType.otExternal:
                        endRes = "External";
                        caseRes += "UAPO3-External";
                        break;
                }
                this.the_app.apoCommand(App.ApoCommand.apoPut3D, this.the_app.Is3DDefaultOn(curOut) ? 1 : 0);
                this.the_app.apoCommand(App.ApoCommand.apoPutSurround, this.the_app.IsSurroundDefaultOn(curOut) ? 1 : 0);

                try
                {
                    {
                        using (RegistryKey key = App.GetAppRegKey(true))
                        {
                            if (key != null)
                            {
                                // Clean up the saved output.
                                key.SetValue(endRes, caseRes);
                                // Suffixed copy that SetUI looks up.
                                key.SetValue(endRes + "." + endPointPath, caseRes);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // Force the GUI to refresh.
            this.the_app.apoCommand(App.ApoCommand.apoGetParams, 0);

            // SetUI re-reads the registry and reapplies 3D and Surround, so it must follow the
            // registry writes and the parameter refresh.
            this.SetUI();
        }

        /// <summary>
        /// If we receive a mouseup on the X button for the reset menus, just close the menu
        /// </summary>
        private void Close_reset_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.CloseResetMenus();
            this.ResetPopUp1.Visibility = Visibility.Hidden;
            this.ResetPopUp2.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// If we receive a mouse up on the 'top' Reset label, show the menu to reset the current output
        /// </summary>
        private void ResetMenuTop_MouseUp(object sender, MouseButtonEventArgs e)
        {
            string outputType = "";

            // iDeviceType 0, 1 and 2 name Internal, External1 and External2; any other value
            // leaves the name empty.
            switch (this.the_app.iDeviceType)
            {
                case (int)App.OutType.otInternal:
                    outputType = this.the_app.rm.GetString("Internal");
                    break;

                case (int)App.OutType.otHeadpone:
                    outputType = this.the_app.rm.GetString("External1");
                    break;

                case (int)App.OutType.otExternal:
                    outputType = this.the_app.rm.GetString("External2");
                    break;
            }
            this.ResetConfirmText.Text = this.the_app.rm.GetString("Reset") + " " + outputType.ToUpper() + "?";

            this.ResetMenu.Visibility = Visibility.Visible;
            this.ResetMenuFlipped.Visibility = Visibility.Hidden;

            this.ResetPopUp2.Visibility = Visibility.Visible;
            // ResetConfirmLeft_MouseUp reads this to choose between resetting this output and
            // resetting all outputs.
            this.bResetAll = false;
        }

        /// <summary>
        /// If we receive a mouse up on the 'bottom' Reset All label, show the menu to reset all of the outputs.
        /// </summary>
        private void ResetMenuBottom_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.ResetConfirmText.Text = this.the_app.rm.GetString("Reset_all") + "?";

            this.ResetMenu.Visibility = Visibility.Hidden;
            this.ResetMenuFlipped.Visibility = Visibility.Visible;

            this.ResetPopUp2.Visibility = Visibility.Visible;
            this.bResetAll = true;
        }

        // If the user clicks on the sound logo, then open a browser
        private void ralmedexLogo_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the address in the default browser through the shell.
            System.Diagnostics.Process.Start("http://www.sound-vendor.example");
        }

        // on mouse down, just close any menu that was pulled down
        private void SliderMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.CloseResetMenus();
        }

        // If we receive a mouse up when we are selecting Ext 2 as an output, we want to turn that output on
        private void ExternalLabel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // We are not currently selecting the external output, we should ignore this call.
            if (bSelectingOutput == false)
                return;

            // stop the dispatch timer, we don't want to wait for the music to stop, since we are moving off the headphones.
            if (dispatcherTimer != null)
                dispatcherTimer.Stop();

            // We set the speaker type.
            the_app.apoCommand(App.ApoCommand.apoPutSpeakerType, (int)App.SpeakerType.External);

            // And force a refresh.
            the_app.apoCommand(App.ApoCommand.apoGetParams, 0);

            // Align the visibility of the label
            this.Internal.Opacity = 0;
            this.External1.Opacity = 0;
            this.External2.Opacity = 1;

            // Speaker types are 0 internal, 1 headphones (External1 image) and 2 external
            // (External2 image). This is the same numbering SetUI reads from iDeviceType.
            this.UnscrollSpeakerSelection();

            // Change state as appropriate
            this.ExternalLabel.Cursor = System.Windows.Input.Cursors.Arrow;
            this.bSelectingOutput = false;

            this.SetUI();
        }

        // If we receive a mouse up when we are selecting Headphones as an output, we want to turn headphones on
        private void HeadphoneLabel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ignored unless the selector is open. ___MouseUp also calls this with null arguments.
            if (this.bSelectingOutput == false)
                return;
            // dialog to select
            Dictionary<String, String> myList = the_app.getHeadphoneList();
            // A menu is offered only for more than one headphone. With one or none, the current
            // HeadphoneString is kept and applied.
            if (myList.Count > 1)
            {
                ContextMenu cmenu = the_app.createHeadphoneMenu(myList, onHeadphoneItemClicked);
                cmenu.PlacementTarget = this;
                // The menu opens and this returns at once; the choice arrives in
                // onHeadphoneItemClicked.
                cmenu.IsOpen = true;
            }
            else
                SelectHeadphones();
        }

        private void onHeadphoneItemClicked(Object sender, RoutedEventArgs e)
        {
            // sender must be an App.HPMenuItem; any other type throws InvalidCastException.
            App.HPMenuItem selectedItem = (App.HPMenuItem)sender;

            // The "UAPO3-" prefix matches the effect names written to the registry on reset.
            the_app.HeadphoneString = "UAPO3-" + selectedItem.opModeValue;
            SelectHeadphones();
        }

        private void SelectHeadphones()
        {
            // stop the dispatch timer, we don't want to wait for the music to stop, since we are moving off the headphones.
            if (dispatcherTimer != null)
                dispatcherTimer.Stop();

            // We set the speaker type.
            the_app.apoCommand(App.ApoCommand.apoPutSpeakerType, (int)App.SpeakerType.Headphone);

            // And force a refresh.
            the_app.apoCommand(App.ApoCommand.apoGetParams, 0);

            // Align the visibility of the label
            this.Internal.Opacity = 0;
            this.External1.Opacity = 1;
            this.External2.Opacity = 0;

            this.UnscrollSpeakerSelection();

            // Change state as appropriate
            this.HeadphoneLabel.Cursor = System.Windows.Input.Cursors.Arrow;
            this.bSelectingOutput = false;

            this.SetUI();
        }

        // If we receive a mouse up when we are selecting Internal as an output, we want to turn internal on
        private void InternalLabel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // We are not currently selecting the Internal output, we should ignore this call.
            if (bSelectingOutput == false)
                return;

            // stop the dispatch timer, we don't want to wait for the music to stop, since we are moving off the headphones.
            if (dispatcherTimer != null)
                dispatcherTimer.Stop();

            // We set the speaker type.
            the_app.apoCommand(App.ApoCommand.apoPutSpeakerType, (int)App.SpeakerType.Internal);

            // And force a refresh.
            the_app.apoCommand(App.ApoCommand.apoGetParams, 0);

            // Align the visibility of the label
            this.Internal.Opacity = 1;
            this.External1.Opacity = 0;
            this.External2.Opacity = 0;

            this.UnscrollSpeakerSelection();

            // Change state as appropriate
            this.InternalLabel.Cursor = System.Windows.Input.Cursors.Arrow;
            this.bSelectingOutput = false;

            this.SetUI();
        }

        // run an animation & collapse the canvas
        private void UnscrollSpeakerSelection()
        {
            // set the thingy to disappear
            ExternalLabel.Visibility = Visibility.Hidden;
            InternalLabel.Visibility = Visibility.Hidden;
            HeadphoneLabel.Visibility = Visibility.Hidden;

            // Plays the slide from Arrow_MouseUp in reverse over 200 ms. A new transform replaces
            // the previous one, so an earlier slide no longer shows.
            double curLeft = Canvas.GetLeft(this.Output_selector);

            TranslateTransform trans = new TranslateTransform();
            // transform the selector
            this.Output_selector.RenderTransform = trans;
            // make a DoubleAnimation to animate the offset property
            System.Windows.Media.Animation.DoubleAnimation anim1 = new System.Windows.Media.Animation.DoubleAnimation(curLeft + 235, curLeft, TimeSpan.FromMilliseconds(200));
            // apply the animation to the Transform.X property  
            trans.BeginAnimation(TranslateTransform.XProperty, anim1);
        }

        /// <summary>
        /// If we receive a mouse up on the 'close help screen' message, just hide the help screen
        /// </summary>
        private void x_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.ADVANCED_Minimal_HelpScreen.Visibility = Visibility.Hidden;
            this.close.Visibility = Visibility.Hidden;
            this.close_wide.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// If we receive a mouse up on the arrow, change output types
        /// </summary>
        private void Arrow_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The output can only be changed while power is on.
            if (the_app.bPowerOn == false)
                return;

            // Check if we have a headset connected.
            bool? bIsThereAHeadset = the_app.IsHeadsetConnected();
            // A null result counts as no headset.
            if (bIsThereAHeadset == true)
            {
                string fullNameString = "advanced_Images/output_select_advanced.png";
                Uri fullName = new Uri(fullNameString, UriKind.Relative);
                BitmapImage fullImage = new BitmapImage(fullName);

                this.All.Source = fullImage;
                // Show headphone selector
                this.HeadphoneLabel.Visibility = Visibility.Visible;
                this.HeadphoneLabel.Cursor = System.Windows.Input.Cursors.Hand;
                this.ExternalLabel.Visibility = Visibility.Visible;
                this.ExternalLabel.Cursor = System.Windows.Input.Cursors.Hand;
            }
            else
            {
                string shortNameString = "advanced_Images/output_select_advanced_no_hp.png";
                Uri shortName = new Uri(shortNameString, UriKind.Relative);
                BitmapImage shortImage = new BitmapImage(shortName);

                this.All.Source = shortImage;
                this.HeadphoneLabel.Visibility = Visibility.Hidden;
                this.ExternalLabel.Visibility = Visibility.Hidden;
            }

            // Animating the canvas.
            double curLeft = Canvas.GetLeft(this.Output_selector);

            TranslateTransform trans = new TranslateTransform();
            // transform the selector
            this.Output_selector.RenderTransform = trans;
            // make a DoubleAnimation to animate the offset property
            System.Windows.Media.Animation.DoubleAnimation anim1 = new System.Windows.Media.Animation.DoubleAnimation(curLeft, curLeft + 235, TimeSpan.FromMilliseconds(200));
            // apply the animation to the Transform.X property  
            trans.BeginAnimation(TranslateTransform.XProperty, anim1);

            // Internal is always selectable. External is hidden here and only reappears on a timer
            // tick that finds a headset.
            this.InternalLabel.Visibility = Visibility.Visible;
            this.ExternalLabel.Visibility = Visibility.Hidden;

            // We are currently selecting the output.
            this.InternalLabel.Cursor = System.Windows.Input.Cursors.Hand;
            this.bSelectingOutput = true;

            // Start a timer, since we need to continually update the output type if we are swithcing to external 2
            if (dispatcherTimer == null)
            {
                // Created once and reused. It ticks every second while the selector is open and is
                // stopped when an output is picked.
                dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            }
            dispatcherTimer.Start();
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Polled each second so the selector image follows a headset being plugged in or
            // removed while it is open.
            bool? hasHeadphone = the_app.IsHeadsetConnected();
            if (hasHeadphone == true)
            {
                // Re-align
                string fullNameString = "advanced_Images/output_select_advanced.png";
                Uri fullName = new Uri(fullNameString, UriKind.Relative);
                BitmapImage fullImage = new BitmapImage(fullName);

                this.All.Source = fullImage;
                // Show headphone selector
                this.HeadphoneLabel.Visibility = Visibility.Visible;
                this.HeadphoneLabel.Cursor = System.Windows.Input.Cursors.Hand;
                this.ExternalLabel.Visibility = Visibility.Visible;
                this.ExternalLabel.Cursor = System.Windows.Input.Cursors.Hand;
            }
            else
            {
                string shortNameString = "advanced_Images/output_select_advanced_no_hp.png";
                Uri shortName = new Uri(shortNameString, UriKind.Relative);
                BitmapImage shortImage = new BitmapImage(shortName);

                this.All.Source = shortImage;
                this.HeadphoneLabel.Visibility = Visibility.Hidden;
                this.ExternalLabel.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Mouse just moved on a GEQ slider, adjust the image.
        /// </summary>
        /// <param name="s"></param>
        private void SliderValChanged(Slider s)
        {
            GEQBandInfo bi = GetBandInfo(s);

            // Deal with Image1 offset.
            System.Windows.Rect clipRect;
            RectangleGeometry rectGeo;
            // Clip top in pixels, measured down from the image top. Value 100 gives 0, so the
            // whole bar shows. Value 50 gives 54.5 * 0.92 = 50.14. Value 0 gives 100.28, leaving
            // the bottom 8.7 px of the 109 px image visible.
            double machMeterTop = dbVerticalSliderHeight - ((s.Value / 100f) * dbVerticalSliderHeight);
            machMeterTop *= 0.92;

            rectGeo = new RectangleGeometry();
            clipRect = new Rect(0, machMeterTop, dbVerticalSliderWidth, dbVerticalSliderHeight);
            rectGeo.Rect = clipRect;
            bi.imageOn.Clip = rectGeo;
            bi.imageOff.Clip = rectGeo;

            // Band commands are consecutive: band 0 sends command 15 and band 4 sends command 19.
            // The order of imagePairs must therefore match that command numbering.
            App.ApoCommand geqBandCommand = (App.ApoCommand)(Array.IndexOf(this.imagePairs, bi) + (int)App.ApoCommand.apoPutGeq1);

            if (this.the_app.DisplayedProductName == "RALMEDEX Studio Sound")
            {
                // Slider 0..100, centred on 50, maps to -150..150. Value 60 sends 30 and value 50
                // sends 0. The int cast truncates toward zero, so 50.9 sends 2.
                double normVal = ((s.Value - (50)) * (3));
                this.the_app.apoCommand(geqBandCommand, (int)normVal);
            }
            else
            {
                double normVal = ((s.Value - (50)) * (3));
                this.the_app.apoCommand(geqBandCommand, (int)normVal);
            }
        }

        private void GeqSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Changes reach the APO only while GEQ and power are both on; otherwise the band image
            // is not redrawn either.
            if ((the_app.GeqOn == true) && (the_app.bPowerOn == true))
                SliderValChanged((Slider)sender);
        }

        /// <summary>
        /// imageOn and imageOff, the lit and unlit images of one band, share the same clip. The
        /// slider is created here, belongs to the band, and is placed on the canvas by the
        /// constructor.
        /// </summary>
        private class GEQBandInfo
        {
            public Image imageOn { get; private set; }

            public Image imageOff { get; private set; }

            public Slider slider { get; private set; }

            public GEQBandInfo(Image imageOn_, Image imageOff_)
            {
                this.imageOn = imageOn_;
                this.imageOff = imageOff_;
                this.slider = new Slider();
            }
        }

        private void SetOtherSliders()
        {
            // If power is off, disable active input devices.
            bool controlsEnabled = true;
            if (!the_app.bPowerOn)
            {
                controlsEnabled = false;
            }

            {
                bassSlider.IsEnabled = controlsEnabled;
                claritySlider.IsEnabled = controlsEnabled;
                definitionSlider.IsEnabled = controlsEnabled;
            }

        }

        private void SetEQSlider()
        {
            double opacity = 1.0;
            Boolean enabled = true;

            // If power is off, disable active input devices.
            if ((the_app.GeqOn == false) || (the_app.bPowerOn == false))
            {
                // Disabled bands are dimmed to 10% rather than hidden.
                opacity = 0.1;
                enabled = false;
            }

            // sometimes use elements, sometimes imagepairs
            foreach (var element in this.EqElements)
            {
                element.Opacity = opacity;
                element.IsEnabled = enabled;
                // Focusable is cleared too, so disabled elements can't take keyboard focus.
                element.Focusable = enabled;
            }

            foreach (GEQBandInfo p in this.imagePairs)
            {
                Slider s = p.slider;
                s.IsMoveToPointEnabled = enabled;
                s.IsEnabled = enabled;
            }
        }

        /// <summary>
        /// geqOnLabel_MouseUp  -  if a mouse up is received on this button, it should toggle
        /// </summary>
        private void geqOnLabel_MouseUp(object sender, MouseButtonEventArgs ev)
        {
            if (this.the_app.bPowerOn)
            {
                // This layout has no equalizer, so the toggle is ignored.
                if (this.the_app.DisplayedProductName == "RALMEDEX Sound" && this.the_app.bIntelGui)
                    return;

                ToggleGEQState();
            }
        }

        private void definitionSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (the_app.bPowerOn == true)
                ClipDefinitionSlider();
        }


        private void ClipDefinitionSlider()
        {
            System.Windows.Rect clipRect;
            RectangleGeometry rectGeo;
            double MachMeterTop = dbVerticalSliderHeight - ((definitionSlider.Value / 100f) * dbVerticalSliderHeight);
            MachMeterTop *= 0.92;
            rectGeo = new RectangleGeometry();
            clipRect = new Rect(0, MachMeterTop, dbVerticalSliderWidth, dbVerticalSliderHeight);
            rectGeo.Rect = clipRect;
            TREBLE_slider_on.Clip = rectGeo;
            TREBLE_slider_off.Clip = rectGeo;
            // Sends the raw slider value 0..100, truncated to int.
            the_app.apoCommand(App.ApoCommand.apoPutDefinition, (int)(definitionSlider.Value));
        }

        private void claritySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (the_app.bPowerOn == true)
                ClipClaritySlider();
        }

        private void ClipClaritySlider()
        {
            System.Windows.Rect clipRect;
            RectangleGeometry rectGeo;
            double MachMeterTop = dbVerticalSliderHeight - ((claritySlider.Value / 100f) * dbVerticalSliderHeight);
            MachMeterTop *= 0.92;
            rectGeo = new RectangleGeometry();
            clipRect = new Rect(0, MachMeterTop, dbVerticalSliderWidth, dbVerticalSliderHeight);
            rectGeo.Rect = clipRect;
            VOICE_slider_on.Clip = rectGeo;
            VOICE_slider_off.Clip = rectGeo;
            the_app.apoCommand(App.ApoCommand.apoPutClarity, (int)(claritySlider.Value));
        }

        private void bassSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (the_app.bPowerOn == true)
                ClipBassSlider();
        }

        private void ClipBassSlider()
        {
            System.Windows.Rect clipRect;
            RectangleGeometry rectGeo;
            double MachMeterTop = dbVerticalSliderHeight - ((bassSlider.Value / 100f) * dbVerticalSliderHeight);
            MachMeterTop *= 0.92;
            rectGeo = new RectangleGeometry();
            clipRect = new Rect(0, MachMeterTop, dbVerticalSliderWidth, dbVerticalSliderHeight);
            rectGeo.Rect = clipRect;
            BASS_slider_on.Clip = rectGeo;
            BASS_slider_off.Clip = rectGeo;
            the_app.apoCommand(App.ApoCommand.apoPutBass, (int)(bassSlider.Value));
        }

        private void _35_copy_4_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which is why it is called from a
            // left-button-down handler.
            DragMove();
        }

        private void Default_icon_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (the_app.bPowerOn == false)
                return;
            string outputType = "";

            switch (this.the_app.iDeviceType)
            {
                case (int)App.OutType.otInternal:
                    outputType = this.the_app.rm.GetString("Internal");
                    break;

                case (int)App.OutType.otHeadpone:
                    outputType = this.the_app.rm.GetString("External1");
                    break;

                case (int)App.OutType.otExternal:
                    outputType = this.the_app.rm.GetString("External2");
                    break;
            }
            ResetMenuTopText.Text = this.the_app.rm.GetString("Reset") + " " + outputType;

            this.ResetPopUp1.Visibility = Visibility.Visible;
        }

        private void Bass_Boost_MouseUp(object sender, MouseButtonEventArgs e)
        {
            int buttonvalue = 0;

            if (the_app.bPowerOn == false)
                return;
            // The button image's opacity is the on/off state: 0 is off, 1 is on.
            if (buttonBassBoost.Opacity == 0)
            {
                Bass_boost_label.Foreground = yellowColor;
                buttonvalue = 1;
                buttonBassBoost.Opacity = 1;
                the_app.apoCommand(App.ApoCommand.apoPutBassBoost, 1);
            }

            else
            {
                Bass_boost_label.Foreground = grayColor;
                buttonBassBoost.Opacity = 0;
                the_app.apoCommand(App.ApoCommand.apoPutBassBoost, 0);
            }
            this.the_app.apoCommand(App.ApoCommand.apoPutBassBoost, buttonvalue);
            this.SetUI();
            this.InvalidateVisual();
        }

        private void Volume_Max_MouseUp(object sender, MouseButtonEventArgs e)
        {
            int buttonvalue = 0;

            if (the_app.bPowerOn == false)
                return;
            // Opacity 0 means volume max is currently off.
            if (buttonVolMax.Opacity == 0)
            {
                Volume_max_label.Foreground = yellowColor;
                buttonvalue = 1;
                buttonVolMax.Opacity = 1;
            }
            else
            {
                Volume_max_label.Foreground = grayColor;
                buttonVolMax.Opacity = 0;
            }
            this.the_app.apoCommand(App.ApoCommand.apoPutTruVolume, buttonvalue);
            this.SetUI();
            this.InvalidateVisual();
        }

        private void Surround_MouseUp(object sender, MouseButtonEventArgs e)
        {
            int buttonvalue = 0;
            string overrideString;

            if (the_app.bPowerOn == false)
                return;
            // When we turn Surround on, we turn 3D Sound off.  When we turn surround off, we turn back to 3D Sound
            if (buttonSurround.Opacity == 0)
            {
                overrideString = "UAPO3-Surround";
                Surround_label.Foreground = yellowColor;
                _3D_label.Foreground = grayColor;
                buttonvalue = 1;
                buttonSurround.Opacity = 1;
                button3D.Opacity = 0;
            }
            else
            {
                Surround_label.Foreground = grayColor;
                buttonSurround.Opacity = 0;

                // button3D is usually already 0 here because turning Surround on cleared it, so
                // this normally writes Baseline.
                if (button3D.Opacity == 0)
                    overrideString = "UAPO3-Baseline";
                else
                    overrideString = "UAPO3-3D";
            }
            // The override is written before the APO command. SetUI reads it back later to decide
            // which of 3D and Surround is lit.
            this.the_app.SetApoRegistryKey(overrideString);
            this.the_app.apoCommand(App.ApoCommand.apoPutSurround, buttonvalue);

            // Offset the high speed API with a big wait.
            System.Threading.Thread.Sleep(200);
            // The sleep above blocks the UI thread for 200 ms before the values are read back.
            this.the_app.apoPullValues();

            this.SetUI();
            this.InvalidateVisual();
        }

        private void _3D_MouseUp(object sender, MouseButtonEventArgs e)
        {
            int buttonvalue = 0;

            if (the_app.bPowerOn == false)
                return;

            // When we turn 3D on, we turn surround off.  When we turn 3D off, we turn back to Surround.
            string overrideString;
            if (button3D.Opacity == 0)
            {
                overrideString = "UAPO3-3D";
                _3D_label.Foreground = yellowColor;
                Surround_label.Foreground = grayColor;
                buttonvalue = 1;
                button3D.Opacity = 1;
                buttonSurround.Opacity = 0;
            }
            else
            {
                _3D_label.Foreground = grayColor;
                button3D.Opacity = 0;

                if (buttonSurround.Opacity == 0)
                    overrideString = "UAPO3-Baseline";
                else
                    overrideString = "UAPO3-Surround";
            }

            this.the_app.SetApoRegistryKey(overrideString);
            this.the_app.apoCommand(App.ApoCommand.apoPut3D, buttonvalue);

            // Offset the high speed API with a big wait.
            System.Threading.Thread.Sleep(200);
            this.the_app.apoPullValues();

            this.SetUI();
            this.InvalidateVisual();
        }

        private void Basic1_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.the_app.ShowBasic();
        }

        // Toggle the master power.
        public void Shape_29_copy_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Power can't be toggled while the APO is not enabled.
            if (the_app.bAPOEnabled == false)
                return;

            // ON's opacity is the current power state; the opposite value is sent.
            if (ON.Opacity == 1)
                the_app.apoCommand(App.ApoCommand.apoPutEnable, 0);
            else
                the_app.apoCommand(App.ApoCommand.apoPutEnable, 1);

            if (the_app.bPowerOn == true)
                the_app.apoPullValues();

            this.SetUI();
            the_app.SetNotificationTrayIconState();
        }

        /// <summary>
        /// Show the help screen.
        /// </summary>
        public void ___MouseUp(object sender, MouseButtonEventArgs e)
        {
            // People complain when you leave the menu with the help screen showing a far away pane
            // getting activity, so resest.
            if (this.bSelectingOutput == true)
            {
                // Picking the current device again collapses the selector and stops the timer
                // before the help screen shows.
                switch (this.the_app.iDeviceType)
                {
                    case (int)App.OutType.otInternal:
                        this.InternalLabel_MouseUp(null, null);
                        break;

                    case (int)App.OutType.otHeadpone:
                        this.HeadphoneLabel_MouseUp(null, null);
                        break;

                    case (int)App.OutType.otExternal:
                        this.ExternalLabel_MouseUp(null, null);
                        break;
                }
            }

            this.ADVANCED_Minimal_HelpScreen.Visibility = Visibility.Visible;
            // At width 650 the wide close button is used and the version text is hidden.
            if (this.Width == 650)
            {
                close.Visibility = Visibility.Hidden;
                close_wide.Visibility = Visibility.Visible;
                this.Version.Visibility = Visibility.Hidden;
            }
            else
            {
                close.Visibility = Visibility.Visible;
                this.Version.Visibility = Visibility.Visible;
            }
        }

        private void __MouseUp(object sender, MouseButtonEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void x1_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // With a tray icon the window only hides. Otherwise Close raises Closed, and
            // onAdvancedClosed shuts the app down.
            if (App.ShowTaskbarIcon)
            {
                Hide();
            }
            else
            {
                Close();
            }
            // Keeps the MouseUp from bubbling to the layout handler.
            e.Handled = true;
        }

        /// <summary>
        /// On means a lit image and a yellow label; off means a transparent image and a gray label.
        /// </summary>
        private void SetModeButtonState(bool enabled, Image button, TextBlock label)
        {
            if (enabled)
            {
                button.Opacity = 1;
                label.Foreground = yellowColor;
            }
            else
            {
                button.Opacity = 0;
                label.Foreground = grayColor;
            }
        }

        // The UI might have changed because of effects from ralmedex sound studio..  Pull the values from the global, and determine what button settings to turn on.
        public void SetUI()
        {
            string apoModeKey = "";
            bool bSurround = false;
            bool b3D = false;
            bool bTruVol = false;
            bool bBassBoost = false;
            string regRes;
            object rawRes = null;

            App.OutType outType;

            // Get the output...
            apoModeKey = the_app.SpeakerString;

            if (the_app.bPowerOn == true)
            {
                // apoParams[5] is bass boost and [3] is volume max; only exactly 1 counts as on.
                bBassBoost = (the_app.apoParams[(int)App.ParamId.PS2_EFFECT_BASS_BOOST] == 1);
                bTruVol = (the_app.apoParams[(int)App.ParamId.PS2_EFFECT_VOL] == 1);

                // Look for modifications to surround sound in the registry
                try
                {
                    // If the key can't be opened or reading fails, the error is swallowed and 3D
                    // and Surround both stay off.
                    using (RegistryKey key = App.GetAppRegKey(false))
                    {
                        if (key != null)
                        {
                            // Looks up "<speaker string>.<endpoint registry path>", the suffixed
                            // form that the reset handler writes.
                            string resLookup = apoModeKey + '.' + this.the_app.apoEndpoint.RegistryPath;

                            try
                            {
                                rawRes = key.GetValue(resLookup, 0);
                            }

                            catch (Exception)
                            {
                            }

                            // GetValue returns the boxed int 0 when the name is absent. That means
                            // no saved override exists for this output and endpoint, so the
                            // output's built-in 3D/Surround defaults apply.
                            if (rawRes.Equals(0))
                            {
                                // Get the button that is associated with the CurrentOutputType.
                                outType = the_app.CurrentOutputType;

                                b3D = the_app.Is3DDefaultOn(outType);
                                bSurround = the_app.IsSurroundDefaultOn(outType);
                            }
                            else
                            {
                                // The fixups below are to deal with the fact that Surround 'cleans up' and sets the registry key to be 'Baseline'...
                                regRes = rawRes.ToString();

                                // IndexOf > 0 only counts a match after the first character, which
                                // holds for values shaped "ApoOpMode:<mode>/<name>". 3D is tested
                                // before Surround, and a value naming none of 3D, Surround or
                                // Baseline is read as Surround.
                                if (regRes.IndexOf("3D") > 0)
                                    b3D = true;
                                else if (regRes.IndexOf("Surround") > 0)
                                    bSurround = true;
                                else if (!(regRes.IndexOf("Baseline") > 0))
                                    bSurround = true;
                            }
                        }
                    }
                }

                catch (Exception)
                {
                }

                // Setup the flavor buttons
                SetModeButtonState(bSurround, buttonSurround, Surround_label);
                SetModeButtonState(b3D, button3D, _3D_label);
                SetModeButtonState(bTruVol, buttonVolMax, Volume_max_label);
                SetModeButtonState(bBassBoost, buttonBassBoost, Bass_boost_label);

                // The resolved 3D/Surround state is pushed back to the APO every time SetUI runs,
                // so the registry value decides what the APO uses.
                the_app.apoCommand(App.ApoCommand.apoPutSurround, bSurround ? 1 : 0);
                the_app.apoCommand(App.ApoCommand.apoPut3D, b3D ? 1 : 0);
            }

            if (the_app.bPowerOn == true)
            {
                {
                    // Setup sliders
                    bassSlider.Opacity = 1;
                    claritySlider.Opacity = 1;
                    definitionSlider.Opacity = 1;

                    // While powered, GeqEnable is kept equal to GeqOn.
                    if (the_app.GeqOn)
                    {
                        the_app.GeqEnable = true;
                        ON7.Opacity = 1;
                        ON7_5Bands.Opacity = 1;
                    }
                    else
                    {
                        the_app.GeqEnable = false;
                        ON7.Opacity = 0;
                        ON7_5Bands.Opacity = 0;
                    }

                    SetEQSlider();
                    SetOtherSliders();
                }

                ON.Opacity = 1;
                ON1.Opacity = 1;
                Basic_label.Foreground = orangeColor;
                BASS_slider_on.Opacity = 1;
                VOICE_slider_on.Opacity = 1;
                TREBLE_slider_on.Opacity = 1;
                Internal_off.Opacity = 0;
                External1_off.Opacity = 0;
                External2_off.Opacity = 0;
                Separator.Opacity = 1;
                // iDeviceType 3 is shown as Internal. The volume button reads Volume_max for
                // internal and volume_leveling for the external outputs.
                switch (the_app.iDeviceType)
                {
                    case (int)App.OutType.otInternal:
                    case (int)App.OutType.otDockingStation:
                        this.Internal.Opacity = 1;
                        this.External1.Opacity = 0;
                        this.External2.Opacity = 0;

                        this.Volume_max_label.Text = this.the_app.rm.GetString("Volume_max");
                        break;

					case (int)App.OutType.otHeadpone:
                        this.Internal.Opacity = 0;
                        this.External1.Opacity = 1;
                        this.External2.Opacity = 0;
                        this.Volume_max_label.Text = this.the_app.rm.GetString("volume_leveling");
                        break;

                    case (int)App.OutType.otExternal:
                        this.Internal.Opacity = 0;
                        this.External1.Opacity = 0;
                        this.External2.Opacity = 1;

                        this.Volume_max_label.Text = this.the_app.rm.GetString("volume_leveling");
                        break;
                }
            }
            else
            {
                // Power off: every control is dimmed and no lit output image shows; the dimmed
                // button for iDeviceType shows instead.
                ON7.Opacity = 0;
                ON7_5Bands.Opacity = 0;

                {
                    bassSlider.Opacity = 0.75;
                    claritySlider.Opacity = 0.75;
                    definitionSlider.Opacity = 0.75;
                }
                Separator.Opacity = 0.35;
                SetEQSlider();
                SetOtherSliders();

                _3D_label.Foreground = grayColor;
                Surround_label.Foreground = grayColor;
                Volume_max_label.Foreground = grayColor;
                Bass_boost_label.Foreground = grayColor;

                ON.Opacity = 0;
                ON1.Opacity = 0;
                Basic_label.Foreground = grayColor;
                BASS_slider_on.Opacity = 0;
                VOICE_slider_on.Opacity = 0;
                TREBLE_slider_on.Opacity = 0;

                button3D.Opacity = 0;
                buttonSurround.Opacity = 0;
                buttonVolMax.Opacity = 0;
                buttonBassBoost.Opacity = 0;
                Internal.Opacity = 0;
                External1.Opacity = 0;
                External2.Opacity = 0;

                // The various states of the speaker type. When we start up, we are 'black'.   We should be able to click on them.
                switch (the_app.iDeviceType)
                {
                    case (int)App.OutType.otInternal:
                    case (int)App.OutType.otDockingStation:
                        Internal_off.Opacity = 1;
                        External1_off.Opacity = 0;
                        External2_off.Opacity = 0;
                        this.Volume_max_label.Text = this.the_app.rm.GetString("Volume_max");
                        break;

                    case (int)App.OutType.otHeadpone:
                        Internal_off.Opacity = 0;
                        External1_off.Opacity = 1;
                        External2_off.Opacity = 0;
                        this.Volume_max_label.Text = this.the_app.rm.GetString("volume_leveling");
                        break;

                    case (int)App.OutType.otExternal:
                        Internal_off.Opacity = 0;
                        External1_off.Opacity = 0;
                        External2_off.Opacity = 1;
                        this.Volume_max_label.Text = this.the_app.rm.GetString("volume_leveling");
                        break;
                }
            }

            // Runs in both power states, so slider positions and clips always match apoParams.
            this.SetSliderLevels();
            this.SetGEQSliderLevels();
        }

        private void ToggleGEQState()
        {
            // Switch it on or off, depending on its current value
            the_app.apoCommand(App.ApoCommand.apoPutGeqEnable, the_app.GeqOn ? 0 : 1);

            // GeqOn is read after the command, so these branches follow whatever GeqOn holds once
            // apoCommand returns.
            if (the_app.GeqOn == false)
            {
                the_app.GeqEnable = false;
                ON7_5Bands.Opacity = 0;
            }
            else
            {
                the_app.GeqEnable = true;
                ON7_5Bands.Opacity = 1;
            }
            SetEQSlider();
        }

        private void SetGEQSliderLevels()
        {
            // The GEQ band values start at parameter 10
            int geqBase = (int)App.ParamId.PS2_GEQ_0;

            // Setup the GEQ Sliders
            foreach (GEQBandInfo p in this.imagePairs)
            {
                if (the_app.DisplayedProductName == "RALMEDEX Studio Sound")
                {
                    // This reverses the scaling in SliderValChanged: a stored 30 gives 60 and a
                    // stored -150 gives 0. Parameters 10 to 14 hold the five bands in imagePairs
                    // order.
                    p.slider.Value = (the_app.apoParams[geqBase++] / 3) + 50;
                    // Called directly because GeqSlider_ValueChanged skips the redraw while GEQ or
                    // power is off, and WPF raises no ValueChanged for an unchanged value. This
                    // keeps the clip in step and also sends the value to the APO.
                    SliderValChanged(p.slider);
                }
                else
                {
                    p.slider.Value = (the_app.apoParams[geqBase++] / 3) + 50;
                    SliderValChanged(p.slider);
                }
            }
        }

        // Move the slider to align with the decibel values obtained from the the_app.apoParams[] array
        private void SetSliderLevels()
    {
            
            // Parameter indices: 7 is bass, 8 is definition (treble slider), 9 is clarity (voice
            // slider).
            bassSlider.Value = the_app.apoParams[(int)App.ParamId.PS2_BASS];
            definitionSlider.Value = the_app.apoParams[(int)App.ParamId.PS2_DEFINITION];
            claritySlider.Value = the_app.apoParams[(int)App.ParamId.PS2_CLARITY];
            
            // Clipped explicitly because the ValueChanged handlers do nothing while power is off
            // and don't fire for an unchanged value. Each call also sends its value to the APO.
            this.ClipDefinitionSlider();
            this.ClipBassSlider();
            this.ClipClaritySlider();
        }

		private void onAdvancedClosed(object sender, EventArgs e)
        {
            // Closing this window ends the app.
            the_app.CloseTheApp();
        }

        private void layoutMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A click outside the open popup closes it. When the confirm popup is also open, the
            // click must miss both.
            if (ResetPopUp1.Visibility == Visibility.Visible)
            {
                bool bClose = false;
                if (!ResetPopUp1.IsMouseOver)
                {
                    if (ResetPopUp2.Visibility == Visibility.Visible)
                    {
                        if (!ResetPopUp2.IsMouseOver)
                        {
                            bClose = true;
                        }
                    }
                    else
                    {
                        bClose = true;
                    }
                }

                if (bClose)
                {
                    CloseResetMenus();
                }
            }
        }
    }
}
