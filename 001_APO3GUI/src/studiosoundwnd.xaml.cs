/*
 * Drives the main audio-effects window for one output endpoint by binding it to a processor
 * controller taken from the App. SetupUI picks the controller for the requested output type,
 * relabels the top buttons, reads the effect flags through UpdateUItoApoSettings and paints the
 * bass boost, volume leveling, surround and 3D tiles orange or black. The effect handlers send
 * commands to the controller and put the flag back if a command fails. The text of
 * LabelSpeakerType and LabelHeadphones acts as shared state: handlers compare it with localized
 * strings to decide which endpoint is in use. A visible LabelUserMessage blocks most handlers, and
 * the equalizer, levels, restore-defaults and about windows are reused dialogs placed relative to
 * this window and shown modally.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FenvaZa;

namespace APO3GUI
{
    /// <summary>
    /// Interaction logic for StudioSoundWnd.xaml
    /// </summary>
    public partial class StudioSoundWnd : Window
    {
        /// <summary>
        /// Application.Current cast to App; every localized string, controller lookup and panel
        /// switch in this window goes through it, and the cast throws if the running application is
        /// not an App.
        /// </summary>
        private App the_app = (App)Application.Current;
        /// <summary>
        /// Controller that the panel reads and commands. SetupUI, UpdateUItoApoSettings and the
        /// top-button handlers reassign it, and it can be null, so each use below checks for null
        /// first.
        /// </summary>
        private RalmedexApoCtrl m_apoCtrl;
        /// <summary>
        /// Orange marks an enabled effect tile and black a disabled one (see SetModeCanvasState).
        /// Dark gray and light gray are the hover and normal backgrounds of the settings menu
        /// items.
        /// </summary>
        private SolidColorBrush orangeColor = new SolidColorBrush(Color.FromRgb(241, 101, 33));
        private SolidColorBrush yellowColor = new SolidColorBrush(Color.FromRgb(253, 184, 19));
        private SolidColorBrush grayColor = new SolidColorBrush(Color.FromRgb(103, 103, 103));
        private SolidColorBrush whiteColor = new SolidColorBrush(Color.FromRgb(255, 255, 255));
        private SolidColorBrush blackColor = new SolidColorBrush(Color.FromRgb(0, 0, 0));
        private SolidColorBrush darkGrayColor = new SolidColorBrush(Color.FromRgb(180, 180, 180));
        private SolidColorBrush lightGrayColor = new SolidColorBrush(Color.FromRgb(224, 224, 224));
        /// <summary>
        /// Child windows are created once in the constructor and reused. The equalizer and levels
        /// windows are replaced when the endpoint they were built for no longer matches the
        /// speaker-type label.
        /// </summary>
        private EqualizerWnd EqualizerPanel = null;
        private AdvancedLevelsWnd AdvancedLevelsPanel = null;
        private AboutRALMEDEXAudioWnd AboutRALMEDEXAudioPanel = null;
        private RestoreDefaultDlgWnd RestoreDefaultDlgPanel = null;
        /// <summary>
        /// All bitmaps are loaded once from relative URIs. The blurry background is swapped in
        /// while a child dialog is open, and RestoreBackground puts the main one back.
        /// </summary>
        private BitmapImage BitmapImageBackgroundBlurry;
        private BitmapImage BitmapImageBackgroundMain;
        private BitmapImage BitmapImageInternalSpeaker;
        private BitmapImage BitmapImageExternalSpeaker;
        private BitmapImage BitmapImageHeadphone;
        /// <summary>
        /// These flags mirror the processor's effect state. UpdateUItoApoSettings fills them, the
        /// tile handlers flip them, and a flip is reverted when ApoCommand returns false. Surround
        /// and 3D are never left on together by the handlers.
        /// </summary>
        private Boolean bBassBoostEnabled = false;
        private Boolean bSurroundSoundEnabled = false;
        private Boolean b3DFxEnabled = false;
        private Boolean bVolumeLevelingEnabled = false;
        /// <summary>
        /// Public and true for the tray-icon panel. It is stored so that handlers which rerun
        /// SetupUI keep the same top-button layout.
        /// </summary>
        public Boolean m_bIsHideTopButtons = false;
        /// <summary>
        /// Set by SetupUI; it lets Headphones_MouseUp switch an external-speakers endpoint into
        /// headphone mode.
        /// </summary>
        private Boolean m_bAllowHeadphoneSelection = false;
        /// <summary>
        /// SetupUI calls UpdateUItoApoSettings only while this is false.
        /// </summary>
        private Boolean bApoInitialized = false;

        /// <summary>
        /// Loads images and builds the child windows before InitializeComponent. Named XAML
        /// elements are not used here, so this order holds; SetupUI must run afterwards to fill the
        /// labels and tiles.
        /// </summary>
        public StudioSoundWnd()
        {
            // May return null when no speakers controller exists; SetupUI chooses the controller
            // again later.
            m_apoCtrl = the_app.GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS);

            BitmapImageBackgroundMain = new BitmapImage(new Uri(@"ui_images/ralmedex_talisker_bg_main_678x426.jpg",
                                             UriKind.Relative));

            BitmapImageBackgroundBlurry = new BitmapImage(new Uri(@"ui_images/ralmedex_talisker_bg_main_blurry_678x426.jpg",
                                             UriKind.Relative));

            BitmapImageInternalSpeaker = new BitmapImage(new Uri(@"ui_images/ralmedex_standard_internalspeaker_pc_small.png",
                                             UriKind.Relative));

            BitmapImageExternalSpeaker = new BitmapImage(new Uri(@"ui_images/ralmedex_standard_externalspeakers_small.png",
                                             UriKind.Relative));

            BitmapImageHeadphone = new BitmapImage(new Uri(@"ui_images/ralmedex_standard_overear_small.png",
                                             UriKind.Relative));

            // Both panels start on the speakers endpoint; Equalizer_MouseUp and
            // AdvancedLevels_MouseUp rebuild them for the headphones endpoint when the label shows
            // external speakers.
            EqualizerPanel = new EqualizerWnd(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS);
            AdvancedLevelsPanel = new AdvancedLevelsWnd(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS);
            AboutRALMEDEXAudioPanel = new AboutRALMEDEXAudioWnd();
            RestoreDefaultDlgPanel = new RestoreDefaultDlgWnd();

            // Creates the named XAML elements that SetupUI and all the handlers use, so SetupUI
            // can only run after the constructor.
            InitializeComponent();
        }
        
        // Setup UI and Apo Control under different panel situation
        // For example Speakers has Headphone button and Headphone doesn't have Headphone button in Panel.
        //
        // deviceType: 
        //     Specify the default Apo Control Object type when there is no Apo object. 
        //     For example when currently OK player not exists, there isn't any Apo Object yet, 
        //     then we can specify one for GUI display.
        //
        public void SetupUI(Boolean bIsHideTopButtons, RalmedexApoCtrl.OutType deviceType = RalmedexApoCtrl.OutType.otCount)
        {
            // otExternal takes the HEADPHONES role, and every other type, otCount included, the
            // SPEAKERS role. With the one controller of the default endpoint, both roles return it,
            // so the panel controls the endpoint the processor decided on. The equalizer and
            // levels panels use the same pairing.
            if (deviceType == RalmedexApoCtrl.OutType.otExternal)
                m_apoCtrl = the_app.GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES);
            else
                m_apoCtrl = the_app.GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS);

            // Kept so that later SetupUI calls from the handlers reuse the same layout.
            m_bIsHideTopButtons = bIsHideTopButtons;
            // Resets any orange highlight from an earlier call; the otExternal branch below
            // highlights the button again if needed.
            TopButtonHeadphones.Background = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
            if (m_bIsHideTopButtons == true)
            {
                // Tray Icon Panel, hide both Headphone and Speakers button
                TopButtonHeadphones.Visibility = Visibility.Hidden;
                TopButtonSpeakers.Visibility = Visibility.Hidden;
            }
            else
            {
                // Default Panel, show both Headphone and Speakers button
                TopButtonHeadphones.Visibility = Visibility.Visible;
                TopButtonSpeakers.Visibility = Visibility.Visible;
            }

            // This must run before the label checks below. It resets LabelHeadphones to
            // "Headphones", sets LabelSpeakerType from m_apoCtrl.IDeviceType, and hides the
            // selection arrow and hand cursors. The steps below then override those values as
            // needed.
            SetupButtonDisplay();

            // Both buttons are visible exactly when bIsHideTopButtons was false. The tray panel
            // skips this block, so its labels keep the values from SetupButtonDisplay.
            if (TopButtonSpeakers.Visibility == Visibility.Visible && TopButtonHeadphones.Visibility == Visibility.Visible)
            {
                // If the headphones-endpoint controller reports the external type, the second
                // button is labeled External Speakers. Headphones_MouseUp and Speakers_MouseUp
                // read that label text to detect external-speakers mode.
                RalmedexApoCtrl apoHeaphone = the_app.GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES);
                if (apoHeaphone != null && apoHeaphone.IDeviceType == (int)RalmedexApoCtrl.OutType.otExternal)
                {
                    LabelHeadphones.Text = the_app.rm.GetString("ExternalSpeakers");
                }
                else
                {
                    LabelHeadphones.Text = the_app.rm.GetString("Headphones");
                }

                // For otExternal the headphones button is highlighted and LabelSpeakerType is set
                // to external speakers. This overrides the value SetupButtonDisplay took from
                // IDeviceType.
                if (deviceType == RalmedexApoCtrl.OutType.otExternal)
                {
                    m_apoCtrl = the_app.GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES);

                    TopButtonHeadphones.Background = new SolidColorBrush(Color.FromArgb(255, 241, 101, 33));    // Highlight
                    TopButtonSpeakers.Background = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));

                    // LabelSpeakerType needs to be setup after TopButtonHeadphones
                    LabelSpeakerType.Text = the_app.rm.GetString("ExternalSpeakers");
                }
            }

            // Chooses the picture from the controller's type, or from deviceType when there is no
            // controller.
            SetupSpeakerImageButton(deviceType);

            // Replaces any blurry background left behind by a child dialog.
            RestoreBackground();

            // Closes the settings submenu on every setup.
            CanvasSettingMenu.Visibility = Visibility.Hidden;

            // This runs after the labels are set because UpdateUItoApoSettings chooses its
            // controller from LabelSpeakerType. The flags it refreshes are painted by the next
            // four calls.
            if (bApoInitialized == false)
                UpdateUItoApoSettings();

            SetModeCanvasState(bSurroundSoundEnabled, CanvasSurroundSound);
            SetModeCanvasState(b3DFxEnabled, Canvas3DFx);
            SetModeCanvasState(bVolumeLevelingEnabled, CanvasVolumeLeveling);
            SetModeCanvasState(bBassBoostEnabled, CanvasBassBoost);

            // With a controller, the message shows for the unplugged, disabled and not-present
            // states. Its text is the external or internal inactive message, chosen from the
            // speaker-type label. Any other state hides the message.
            if (m_apoCtrl != null)
            {
                if ((m_apoCtrl.DeviceState == DeviceSupport.EndpointDeviceState.DEVICE_STATE_UNPLUGGED) ||
                    (m_apoCtrl.DeviceState == DeviceSupport.EndpointDeviceState.DEVICE_STATE_DISABLED) ||
                    (m_apoCtrl.DeviceState == DeviceSupport.EndpointDeviceState.DEVICE_STATE_NOTPRESENT))
                {
                    // we should show inactive message ...  
                    if (LabelSpeakerType.Text.Contains(the_app.rm.GetString("ExternalSpeakers")))
                    {
                        LabelUserMessage.Text = the_app.rm.GetString("ExternalSpeakerInActive");
                    }
                    else
                    {
                        LabelUserMessage.Text = the_app.rm.GetString("InternalSpeakerInActive");
                    }

                    LabelUserMessage.Visibility = Visibility.Visible;
                }
                else
                {
                    LabelUserMessage.Visibility = Visibility.Hidden;
                }

                // An active endpoint overrides the hide above: a stereo channel configuration
                // collapses the message, and any other configuration shows MultiChEndpointMsg.
                // That message then blocks the effect buttons like an inactive one.
                if (m_apoCtrl.DeviceState == DeviceSupport.EndpointDeviceState.DEVICE_STATE_ACTIVE)
                {
                    LabelUserMessage.Visibility = (m_apoCtrl.DeviceEpChCfg == RalmedexApoCtrl.EndpointChannelConfiguration.kSTEREO)
                        ? Visibility.Collapsed
                        : Visibility.Visible;

                    if (LabelUserMessage.Visibility == Visibility.Visible)
                    {
                        LabelUserMessage.Text = the_app.rm.GetString("MultiChEndpointMsg");
                    }
                }
            }
            else
            {
                // With no controller, the inactive message comes from deviceType, or from the
                // current label for otCount. Both top buttons are then hidden even when
                // bIsHideTopButtons is false. For example, SetupUI(false, otInternal) with no
                // controller shows InternalSpeakerInActive, labels the panel Internal Speaker and
                // hides both buttons.
                if (deviceType == RalmedexApoCtrl.OutType.otInternal)
                {
                    LabelUserMessage.Text = the_app.rm.GetString("InternalSpeakerInActive");
                    LabelSpeakerType.Text = the_app.rm.GetString("InternalSpeaker");
                }
                else if (deviceType == RalmedexApoCtrl.OutType.otExternal)
                {
                    LabelUserMessage.Text = the_app.rm.GetString("ExternalSpeakerInActive");
                    LabelSpeakerType.Text = the_app.rm.GetString("ExternalSpeakers");
                }
                else if (deviceType == RalmedexApoCtrl.OutType.otCount)
                {
                    if (LabelSpeakerType.Text.Equals(the_app.rm.GetString("ExternalSpeakers")))
                    {
                        LabelUserMessage.Text = the_app.rm.GetString("ExternalSpeakerInActive");
                    }
                    else
                    {
                        LabelUserMessage.Text = the_app.rm.GetString("InternalSpeakerInActive");
                        LabelUserMessage.Text = the_app.rm.GetString("InternalSpeakerInActive");
                    }
                }

                LabelUserMessage.Visibility = Visibility.Visible;

                TopButtonSpeakers.Visibility = Visibility.Hidden;
                TopButtonHeadphones.Visibility = Visibility.Hidden;
            }

            // allow speakers selection
            if (m_apoCtrl != null && LabelSpeakerType.Text.Contains(the_app.rm.GetString("ExternalSpeakers")))
            {
                if (deviceType == RalmedexApoCtrl.OutType.otExternal &&
                    m_apoCtrl.audioNotify.GetEndpointFormFactorFromApoEpRegPath(m_apoCtrl.apoEndpoint.RegistryPath) ==
                    DeviceSupport.FormFactor.Headphones)
                {
                    m_bAllowHeadphoneSelection = true;

                    ExtSpkPolygon.Visibility = Visibility.Visible;
                    speakerbutton.Cursor = System.Windows.Input.Cursors.Hand;
                    speakerImage.Cursor = System.Windows.Input.Cursors.Hand;
                }
            }
            else
            {
                m_bAllowHeadphoneSelection = false;
            }

            // Hides the child panels so that a reconfigured window does not leave them showing.
            if (AdvancedLevelsPanel != null)
            {
                AdvancedLevelsPanel.Hide();
            }

            if (EqualizerPanel != null)
            {
                EqualizerPanel.Hide();
            }
        }

        /// <summary>
        /// Reloads every label from the resource manager, so each SetupUI picks up the current
        /// strings. LabelSpeakerType follows the controller's IDeviceType; with a null controller
        /// or an unknown type the label keeps its previous text.
        /// </summary>
        private void SetupButtonDisplay()
        {
            Label3DFx.Text = the_app.rm.GetString("3DFx");
            LabelBassBoost.Text = the_app.rm.GetString("BassBoost");
            LabelAdvancedLevels.Text = the_app.rm.GetString("AdvancedLevels");
            LabelVolumeLeveling.Text = the_app.rm.GetString("VolumeLeveling");
            LabelSurroundSound.Text = the_app.rm.GetString("SurroundSound");
            LabelEqualizer.Text = the_app.rm.GetString("Equalizer");
            if (m_apoCtrl != null)
            {
                // IDeviceType is an int, so each case compares it with a cast OutType value.
                switch (m_apoCtrl.IDeviceType)
                {
                    case (int)RalmedexApoCtrl.OutType.otInternal:
                        LabelSpeakerType.Text = the_app.rm.GetString("InternalSpeaker");
                        break;
                    case (int)RalmedexApoCtrl.OutType.otHeadphone:
                        LabelSpeakerType.Text = the_app.rm.GetString("Headphones");
                        break;
                    case (int) RalmedexApoCtrl.OutType.otExternal:
                        LabelSpeakerType.Text = the_app.rm.GetString("ExternalSpeakers");
                        break;
                    default:
                        break;
                }
            }

            // Always reset to Headphones here; SetupUI relabels it External Speakers when the
            // headphones-endpoint controller reports the external type.
            LabelHeadphones.Text = the_app.rm.GetString("Headphones");
            LabelSpeakers.Text = the_app.rm.GetString("Speakers");
            LabelMenuRestoreDefaults.Text = the_app.rm.GetString("RestoreDefaults");
            LabelMenuAboutRALMEDEXAudio.Text = the_app.rm.GetString("AboutRALMEDEXAudio");

            // The selection arrow and hand cursors start off on every setup, and SetupUI turns
            // them back on only when headphone selection is allowed.
            ExtSpkPolygon.Visibility = Visibility.Hidden;
            speakerbutton.Cursor = System.Windows.Input.Cursors.Arrow;
            speakerImage.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Public so the picture can be refreshed without a full setup. A controller's type wins
        /// over the argument. For example, a null controller with otExternal shows the external
        /// speakers image, while otCount or any unlisted type falls to the internal speaker image.
        /// </summary>
        public void SetupSpeakerImageButton(RalmedexApoCtrl.OutType deviceType = RalmedexApoCtrl.OutType.otCount)
        {
            int deviceTypeCombine;
            if (m_apoCtrl != null)
                deviceTypeCombine = m_apoCtrl.IDeviceType;
            else
                deviceTypeCombine = (int)deviceType;
            switch (deviceTypeCombine)
            {
                case (int)RalmedexApoCtrl.OutType.otInternal:
                    SpeakerImage.Source = BitmapImageInternalSpeaker;
                    break;
                case (int)RalmedexApoCtrl.OutType.otHeadphone:
                    SpeakerImage.Source = BitmapImageHeadphone;
                    break;
                case (int)RalmedexApoCtrl.OutType.otExternal:
                    SpeakerImage.Source = BitmapImageExternalSpeaker;
                    break;
                default:
                    SpeakerImage.Source = BitmapImageInternalSpeaker;
                    break;
            }
        }

        /// <summary>
        /// Chooses the controller from the label text: Internal Speaker selects the speakers
        /// endpoint and External Speakers the headphones endpoint, and any other text keeps the
        /// current controller. It then reads bass boost and volume leveling from apoParams and 3D
        /// and surround from the stored per-endpoint setting or the type defaults.
        /// </summary>
        private void UpdateUItoApoSettings()
        {
            string speakerId = "";

            if (LabelSpeakerType.Text.Contains(the_app.rm.GetString("InternalSpeaker")))
            {
                m_apoCtrl = the_app.GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS);
            }
            else if (LabelSpeakerType.Text.Contains(the_app.rm.GetString("ExternalSpeakers")))
            {
                m_apoCtrl = the_app.GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES);
            }

            // Without a controller every effect flag keeps its current value.
            if (m_apoCtrl == null)
            {
                return;
            }

            // Runs before SpeakerString and apoParams are read below.
            m_apoCtrl.ApoPullValues();
            speakerId = m_apoCtrl.SpeakerString;

            // Sends the graphic EQ enable each time this runs, whatever the power state.
            m_apoCtrl.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutGeqEnable, 1);

            // When power is off nothing is read, and all four flags keep their earlier values.
            if (m_apoCtrl.BPowerOn)
            {
                // Only a stored parameter of exactly 1 counts as on; any other value turns the
                // flag off.
                bBassBoostEnabled = (m_apoCtrl.apoParams[(int)RalmedexApoCtrl.ParamId.RALMEDEX_APO_EFFECT_BASS_BOOST] == 1) ? true : false;
                bVolumeLevelingEnabled = (m_apoCtrl.apoParams[(int)RalmedexApoCtrl.ParamId.RALMEDEX_APO_EFFECT_VOL] == 1) ? true : false;

                // Any exception while reading the stored mode is swallowed, and the 3D and surround
                // flags keep their earlier values.
                try
                {
                    // A null settings object leaves the 3D and surround flags unchanged.
                    ApplicationStorage.Settings key = new ApplicationStorage().GetSettings();
                    {
                        if (key != null)
                        {
                            // The setting is keyed per speaker string and endpoint; for speaker S
                            // and registry path P the name looked up is "S.P".
                            string subKey = speakerId + "." + m_apoCtrl.apoEndpoint.RegistryPath;
                            object value = 0;
                            // A missing value, or a read that throws, leaves value at the boxed
                            // int 0, which selects the defaults below.
                            try { value = key.GetValue(subKey, 0); } catch (Exception) { }
                            // True only for a boxed int 0; any stored string goes to the text
                            // checks.
                            if (value.Equals(0))
                            {
                                // no custom setting, just do defaults
                                RalmedexApoCtrl.OutType outType = m_apoCtrl.CurrentOutputType;
                                // Defaults depend on the controller's current output type.
                                b3DFxEnabled = m_apoCtrl.Is3DDefaultOn(outType);
                                bSurroundSoundEnabled = m_apoCtrl.IsSurroundDefaultOn(outType);
                            }
                            else
                            {
                                // The text is tested for 3D first, then Surround, then Baseline,
                                // and a match counts only when it starts after the first
                                // character. For example, "Mode.3D" gives 3D on and surround off.
                                // Text with none of the three turns both off.
                                string str = value.ToString();
                                if (str.IndexOf("3D") > 0)
                                {
                                    b3DFxEnabled = true;
                                    bSurroundSoundEnabled = false;
                                }
                                else if (str.IndexOf("Surround") > 0)
                                {
                                    bSurroundSoundEnabled = true;
                                    b3DFxEnabled = false;
                                }
                                else if (str.IndexOf("Baseline") > 0)
                                {
                                    b3DFxEnabled = false;
                                    bSurroundSoundEnabled = false;
                                }
                                else
                                {
                                    b3DFxEnabled = false;
                                    bSurroundSoundEnabled = false;
                                }
                            }
                        }
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Paints one effect tile orange when enabled and black otherwise.
        /// </summary>
        private void SetModeCanvasState(bool enabled, Canvas canvas)
        {
            if (enabled)
            {
                canvas.Background = orangeColor;
            }
            else
            {
                canvas.Background = blackColor;
            }
        }

        /// <summary>
        /// Public so the main background can be put back after the blurry one set by the dialog
        /// handlers.
        /// </summary>
        public void RestoreBackground()
        {
            Background_Main.Source = BitmapImageBackgroundMain;
        }
        
        /// <summary>
        /// While the tray icon is shown, the window and its taskbar entry are hidden and the app
        /// keeps running. Otherwise the window closes and the app is told to close.
        /// </summary>
        private void x_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // tray icon is visible, hide the app 
            if (App.ShowTaskbarIcon == true)
            {
                ShowInTaskbar = false;
                the_app.SetTaskBarAppEnableStatus(false);
                this.Hide();
            }
            else
            {
                this.Close();

                // no tray icon meaning close the app as default
                the_app.CloseTheApp();
            }

            // Marks the click handled so it does not go on to the parent elements.
            e.Handled = true; // make sure (de)highlight all is happened so it will appear like user is pressing (and letting go) the btn
        }

        private void min_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Minimizing is left to the App, which handles all of its windows.
            the_app.MinimizeAllWindow();
        }

        // Headphone Button
        private void Headphones_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A visible inactive or multi-channel message disables this button.
            if (LabelUserMessage.Visibility == Visibility.Visible)
            {
                return;
            }

            // First case: headphone selection is allowed on an external-speakers endpoint. The
            // same controller is switched to the headphone type, processing is enabled and the App
            // is asked to show the headphones panel.
            if (m_bAllowHeadphoneSelection == true && 
                LabelSpeakerType.Text.Contains(the_app.rm.GetString("ExternalSpeakers")))
            {
                if (m_apoCtrl != null)
                {
                    // change to AUDDEV_HEADPHONE_MODE on headphones Endpoint
                    m_apoCtrl.DispatchSpeakerChange((int)RalmedexApoCtrl.OutType.otHeadphone);

                    m_apoCtrl.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutEnable, 1);

                    the_app.m_targetPanel = FenvaZa.Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_HEADPHONES;
                    the_app.SetPanelUI();
                }
            }
            else if (LabelHeadphones.Text.Contains(the_app.rm.GetString("ExternalSpeakers")))
            {
                // There is a second Headphone button, which means currentlly in External Speakers mode

                m_apoCtrl = the_app.GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES);
                // The field now holds the headphones-endpoint controller, even if it is null, and
                // a null skips the switch.
                if (m_apoCtrl != null)
                {
                    // change to external speakers mode on headphones Endpoint
                    m_apoCtrl.DispatchSpeakerChange((int)RalmedexApoCtrl.OutType.otExternal);

                    m_apoCtrl.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutEnable, 1);

                    // NFH strategy determines that pe3h1 needs to be switched to pe3hx state
                    if (m_apoCtrl.IsTechInstalledOnEndPoint(m_apoCtrl.apoEndpoint, "SS3D", "UAPO3-External Stereo"))
                    {
                        // Panel.Stud Sound
                        the_app.m_targetPanel = FenvaZa.Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                        this.SetupUI(m_bIsHideTopButtons, RalmedexApoCtrl.OutType.otExternal);
                    }
                    // NFH strategy determines that pe3hx needs to be switched to pe3h1 state
                    else
                    {
                        // Panel.HPX
                        if (m_apoCtrl.IsTechInstalledOnEndPoint(m_apoCtrl.apoEndpoint, "HPX", "UAPO3-External Stereo"))
                        {
                            the_app.m_targetPanel = FenvaZa.Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_HEADPHONES;
                            the_app.SetPanelUI();
                        }
                    }
                }
            }

            e.Handled = true; // make sure (de)highlight all is happened so it will appear like user is pressing (and letting go) the btn
        }

        // Speakers Button
        private void Speakers_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Acts only when the second button is labeled External Speakers. The speakers-endpoint
            // controller is switched to the internal type and enabled, and then the panel is
            // rebuilt as otInternal even if that controller is null.
            if (LabelHeadphones.Text.Contains(the_app.rm.GetString("ExternalSpeakers")))
            {
                // There is a second Headphone button, which means currentlly in External Speakers mode

                m_apoCtrl = the_app.GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS);
                if (m_apoCtrl != null)
                {
                    // change to AUDDEV_SPEAKERS_MODE on speakers Endpoint
                    m_apoCtrl.DispatchSpeakerChange((int)RalmedexApoCtrl.OutType.otInternal);

                    // Turn on processing on primary endpoint event though processing mode is set to off ....
                    m_apoCtrl.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutEnable, 1);
                }

                // Panel.Stud Sound
                the_app.m_targetPanel = FenvaZa.Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                // SetupUI resets only the headphones button, so the speakers highlight has to be
                // applied after it returns.
                this.SetupUI(m_bIsHideTopButtons, RalmedexApoCtrl.OutType.otInternal);


                TopButtonHeadphones.Background = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                TopButtonSpeakers.Background = new SolidColorBrush(Color.FromArgb(255, 241, 101, 33));    // Highlight
            }
            e.Handled = true; // make sure (de)highlight all is happened so it will appear like user is pressing (and letting go) the btn
        }

        private void onStudioSoundWndClosed(object sender, EventArgs e)
        {
            // Closing this window closes the whole app.
            the_app.CloseTheApp();
        }

        private void StudioSoundWndMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Dragging is skipped over the settings and power buttons so their clicks still reach
            // them.
            if (Button_Settings.IsMouseOver == false && Button_Power.IsMouseOver == false)
            {
                this.DragMove();
            }
        }

        // Equalizer Button
        private void Equalizer_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A visible message disables the equalizer.
            if (LabelUserMessage.Visibility == Visibility.Visible)
            {
                return;
            }

            // The background stays blurry until RestoreBackground or SetupUI puts the main image
            // back.
            Background_Main.Source = BitmapImageBackgroundBlurry;

            Boolean bIsExternalSpeakers = LabelSpeakerType.Text.Contains(the_app.rm.GetString("ExternalSpeakers"));

            // Make sure the Equalizer Panel is up to date
            if (EqualizerPanel != null)
            {
                // The panel is dropped when its endpoint differs from the label. For example, a
                // label of External Speakers with a panel built for speakers gives a new panel on
                // the headphones endpoint.
                if ((bIsExternalSpeakers == true && EqualizerPanel.getDeviceEpType() != RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES) ||
                    (bIsExternalSpeakers == false && EqualizerPanel.getDeviceEpType() != RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS))
                {
                    EqualizerPanel = null;
                }

                // after the nulling above if necessary ...
                if (EqualizerPanel == null)
                {
                    EqualizerPanel = new EqualizerWnd((bIsExternalSpeakers == true)
                        ? RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES
                        : RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS);
                }
            }

            // for unknown reasons, setting these parameters before the show causes
            // the child window to appear off center of the app window, appears at top or left ...
            EqualizerPanel.Show(); // have to show so that ActualWidth property is valid
            EqualizerPanel.Hide();
            // Positions are in device-independent units relative to this window. A main window at
            // (100, 50) puts the panel at (212, 80).
            EqualizerPanel.Left = this.Left + 112;
            EqualizerPanel.Top = this.Top + 30;
            EqualizerPanel.Owner = this;

            // Passes the same endpoint that was used to choose or build the panel.
            EqualizerPanel.SetupUI((bIsExternalSpeakers == true) ? 
                                    RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES :
                                    RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS);

            // Blocks until the equalizer closes.
            EqualizerPanel.ShowDialog();
            
        }

        // Advanced Levels Button
        private void AdvancedLevels_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (LabelUserMessage.Visibility == Visibility.Visible)
            {
                return;
            }

            Background_Main.Source = BitmapImageBackgroundBlurry;

            Boolean bIsExternalSpeakers = LabelSpeakerType.Text.Contains(the_app.rm.GetString("ExternalSpeakers"));

            // Make sure the Advanced Levels Panel is up to date
            if (AdvancedLevelsPanel != null)
            {
                // Drops the panel when its endpoint differs from the one the speaker-type label
                // implies.
                if ((bIsExternalSpeakers == true && AdvancedLevelsPanel.getDeviceEpType() != RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES) ||
                    (bIsExternalSpeakers == false && AdvancedLevelsPanel.getDeviceEpType() != RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS))
                {
                    AdvancedLevelsPanel = null;
                }

                // after the nulling above if necessary ...
                if (AdvancedLevelsPanel == null)
                {
                    AdvancedLevelsPanel = new AdvancedLevelsWnd((bIsExternalSpeakers == true)
                        ? RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES
                        : RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS);
                }
            }

            // for unknown reasons, setting these parameters before the show causes
            // the child window to appear off center of the app window, appears at top or left ...
            AdvancedLevelsPanel.Show(); // have to show so that ActualWidth property is valid
            AdvancedLevelsPanel.Hide();
            AdvancedLevelsPanel.Left = this.Left + 112;
            AdvancedLevelsPanel.Top = this.Top + 30;
            AdvancedLevelsPanel.Owner = this;

            AdvancedLevelsPanel.SetupUI((bIsExternalSpeakers == true) ?
                                    RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES :
                                    RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS);
            
            // Blocks until the levels panel closes.
            AdvancedLevelsPanel.ShowDialog();
        }

        private void MenuRestoreDefaults_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Hover highlighting is suppressed while the message is visible, matching the disabled
            // Restore Defaults item.
            if (LabelUserMessage.Visibility == Visibility.Visible)
            {
                return;
            }

            CanvasMenuRestoreDefaults.Background = darkGrayColor;
        }

        private void MenuRestoreDefaults_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (LabelUserMessage.Visibility == Visibility.Visible)
            {
                return;
            }

            CanvasMenuRestoreDefaults.Background = lightGrayColor;
        }

        /// <summary>
        /// The about item highlights on hover even while a message is visible.
        /// </summary>
        private void MenuAboutRALMEDEXAudio_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            CanvasMenuAboutRALMEDEXAudio.Background = darkGrayColor;
        }

        private void MenuAboutRALMEDEXAudio_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            CanvasMenuAboutRALMEDEXAudio.Background = lightGrayColor;
        }

        private void layoutMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A click anywhere outside the submenu closes it.
            if (CanvasSettingMenu.IsMouseOver == false)
            {
                CanvasSettingMenu.Visibility = Visibility.Hidden; 
            }
        }

        // Settings Button - Show/Hide Settings SubMenu
        private void Settings_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only opens the menu; closing it is left to layoutMouseDown and the menu item
            // handlers.
            CanvasSettingMenu.Visibility = Visibility.Visible; 
        }

        // Settings Submenu - Restore Defaults 
        private void RestoreDefaults_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A visible message disables Restore Defaults. The background is not blurred for this
            // dialog.
            if (LabelUserMessage.Visibility == Visibility.Visible)
            {
                return;
            }

            CanvasSettingMenu.Visibility = Visibility.Hidden;

            RestoreDefaultDlgPanel.Show(); // have to show so that ActualWidth property is valid
            RestoreDefaultDlgPanel.Hide();
            // Placed at an offset of (175, 150) from this window; the App may then move it so it
            // stays in a valid location before it is shown modally.
            RestoreDefaultDlgPanel.Left = this.Left + 175;
            RestoreDefaultDlgPanel.Top = this.Top + 150;
            RestoreDefaultDlgPanel.SetupUI();
            RestoreDefaultDlgPanel.Owner = this;
            the_app.PutWindowInValidLocation(RestoreDefaultDlgPanel);
            RestoreDefaultDlgPanel.ShowDialog();
        }

        // Settings Submenu - About RALMEDEX Audio 
        private void AboutRALMEDEXAudio_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CanvasSettingMenu.Visibility = Visibility.Hidden;

            // Show BitmapImageBackgroundBlurry
            Background_Main.Source = BitmapImageBackgroundBlurry;

            // The about window takes this window's title.
            AboutRALMEDEXAudioPanel.Title = this.Title;

            // Same show, hide and position sequence as the other child dialogs, at an offset of
            // (112, 30).
            AboutRALMEDEXAudioPanel.Show(); // have to show so that ActualWidth property is valid
            AboutRALMEDEXAudioPanel.Hide();
            AboutRALMEDEXAudioPanel.Left = this.Left + 112;
            AboutRALMEDEXAudioPanel.Top = this.Top + 30;
            AboutRALMEDEXAudioPanel.Owner = this;

            AboutRALMEDEXAudioPanel.SetupUI();
            AboutRALMEDEXAudioPanel.ShowDialog();
        }

        // Power Button
        private void Power_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A visible message disables the power button.
            if (LabelUserMessage.Visibility == Visibility.Visible)
            {
                return;
            }

            // The main panel disables processing on the current controller and then on the
            // internal speaker, headphones and speakers endpoint controllers, each only if
            // present. The tray panel disables only the current controller.
            if (m_bIsHideTopButtons == false)
            { 
                // Main app power off - both apoCtrl
                if (m_apoCtrl != null)
                {
                    m_apoCtrl.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutEnable, 0);
                }

                RalmedexApoCtrl apoSysfx = the_app.GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_INTERNALSPEAKER);
                if (apoSysfx != null)
                {
                    apoSysfx.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutEnable, 0);
                }
                RalmedexApoCtrl apoHp = the_app.GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES);
                if (apoHp != null)
                {
                    apoHp.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutEnable, 0);
                }
                RalmedexApoCtrl apoSp = the_app.GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS);
                if (apoSp != null)
                {
                    apoSp.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutEnable, 0);
                }
            }
            else
            { 
                // Tray Icon Panel power off
                if (m_apoCtrl != null)
                {
                    m_apoCtrl.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutEnable, 0);
                }
            }

            // Both paths end on the off panel, with otCount as the output type.
            the_app.SwitchPanel(FenvaZa.Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_OFF, RalmedexApoCtrl.OutType.otCount);
        }

        // Bass Boost Button
        private void BassBoost_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (LabelUserMessage.Visibility == Visibility.Visible)
            {
                return;
            }

            Boolean bTempRet = false;
            if (m_apoCtrl == null || m_apoCtrl.BPowerOn == false)
            {
                return;
            }
            
            bBassBoostEnabled = !bBassBoostEnabled;

            if (bBassBoostEnabled == true)
            {
                bTempRet = m_apoCtrl.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutBassBoost, 1);
            }
            else
            {
                bTempRet = m_apoCtrl.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutBassBoost, 0);
            }

            if (bTempRet == false)
            {
                // Revert our setting if the APO call fails
                bBassBoostEnabled = !bBassBoostEnabled;
                return;
            }

            SetModeCanvasState(bBassBoostEnabled, CanvasBassBoost);
        }

        // Surround Button
        private void SurroudSound_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (LabelUserMessage.Visibility == Visibility.Visible)
            {
                return;
            }

            int state = (int)RalmedexApoCtrl.OperatingMode._eBasic; // Baseline None
            if (m_apoCtrl == null || m_apoCtrl.BPowerOn == false)
            {
                return;
            }

            bool b3DBefore = b3DFxEnabled;
            bSurroundSoundEnabled = !bSurroundSoundEnabled;
            if (bSurroundSoundEnabled == true)
            {
                state = (int)RalmedexApoCtrl.OperatingMode._eSurround;  //Surround 
                b3DFxEnabled = false;
            }

            if (!m_apoCtrl.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutOperationMode, state))
            {
                // Revert our settings if the APO call fails
                bSurroundSoundEnabled = !bSurroundSoundEnabled;
                b3DFxEnabled = b3DBefore;
                return;
            }
            // Rebuilding the panel repaints all four tiles, because 3D may have changed too. While
            // bApoInitialized is false this also rereads the flags from the controller.
            SetupUI(m_bIsHideTopButtons, (RalmedexApoCtrl.OutType)m_apoCtrl.IDeviceType);

            this.InvalidateVisual();
        }

        // Volume Leveling Button
        private void VolumeLeveling_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A visible message disables volume leveling.
            if (LabelUserMessage.Visibility == Visibility.Visible)
            {
                return;
            }

            Boolean bTempRet = false;
            if (m_apoCtrl == null || m_apoCtrl.BPowerOn == false)
            {
                return;
            }
            
            // Flipped first and sent as 1 or 0. A failed command flips it back, and the tile is
            // repainted only on success.
            bVolumeLevelingEnabled = !bVolumeLevelingEnabled;

            if (bVolumeLevelingEnabled == true)
            {
                bTempRet = m_apoCtrl.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutTruVolume, 1);
            }
            else
            {
                bTempRet = m_apoCtrl.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutTruVolume, 0);
            }
            
            if (bTempRet == false)
            {
                // Revert our setting if the APO call fails
                bVolumeLevelingEnabled = !bVolumeLevelingEnabled;
                return;
            }

            SetModeCanvasState(bVolumeLevelingEnabled, CanvasVolumeLeveling);
        }

        /// <summary>
        /// Mirror of SurroudSound_MouseUp: turning 3D on sends the 3D mode and clears surround, and
        /// turning it off sends the basic mode. On failure both flags return to their earlier
        /// values. On success SetupUI repaints the tiles.
        /// </summary>
        private void Sound3D_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (LabelUserMessage.Visibility == Visibility.Visible)
            {
                return;
            }

            int state = (int)RalmedexApoCtrl.OperatingMode._eBasic; // Baseline
            if (m_apoCtrl == null || m_apoCtrl.BPowerOn == false)
            {
                return;
            }

            bool bSurroundBefore = bSurroundSoundEnabled;
            b3DFxEnabled = !b3DFxEnabled;
            if (b3DFxEnabled == true) // Setup Variables for New State
            {
                state = (int)RalmedexApoCtrl.OperatingMode._eThreeDee; // 3D
                bSurroundSoundEnabled = false;
            }

            if (!m_apoCtrl.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutOperationMode, state))
            {
                // Revert our settings if the APO call fails
                b3DFxEnabled = !b3DFxEnabled;
                bSurroundSoundEnabled = bSurroundBefore;
                return;
            }

            SetupUI(m_bIsHideTopButtons, (RalmedexApoCtrl.OutType)m_apoCtrl.IDeviceType);
        }
    }
}
