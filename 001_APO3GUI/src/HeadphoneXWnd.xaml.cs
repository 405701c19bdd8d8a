/*
 * Main headphone panel: it takes the headphone endpoint's audio-processing control from the App
 * and uses it to show the current content mode, stereo mode and headphone model, plus a message
 * when the device cannot be configured. SetupUI is the refresh entry point: it fetches the control
 * again, fills labels and images from the control's parameter array, and decides whether
 * LabelUserMessage is visible. That visibility acts as a shared gate, because most mode and power
 * handlers return early while the message shows. The child windows open as modal dialogs over a
 * blurred background, placed at fixed offsets from this window, and only SetupUI hides that blur
 * again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace APO3GUI
{
    /// <summary>
    /// Interaction logic for HeadphoneX
    /// </summary>
    public partial class HeadphoneXWnd : Window
    {
        /// <summary>
        /// The App instance, cast from Application.Current once. Localized strings (rm), endpoint
        /// controls, panel switching and shutdown all go through it.
        /// </summary>
        private App the_app;
        /// <summary>
        /// Control for the headphone endpoint. It is fetched again in SetupUI and
        /// GetCurrentSelectedModeFromApo, and code below treats null as device not ready.
        /// </summary>
        private FenvaZa.RalmedexApoCtrl m_apoCtrl;
        /// <summary>
        /// Created on the first content-mode click rather than in the constructor, so it can be
        /// null until then; SetupUI checks for that before hiding it.
        /// </summary>
        private ContentModeWnd ContentModePanel;
        private HeadphoneSelectionWnd HeadphoneSelectionPanel;
        private StereoPreferenceWnd StereoPreferencePanel;
        private AboutRALMEDEXAudioWnd AboutRALMEDEXAudioPanel;
        private RestoreDefaultDlgWnd RestoreDefaultDlgPanel;
        /// <summary>
        /// Content-mode icons, loaded once and swapped into ImageSelectedContentMode by
        /// SetupContentModeButton.
        /// </summary>
        private BitmapImage BitMapImageContentModeMusic, 
            BitmapImageContentModeEntertainment, 
            BitmapImageContentModeAutomatic, 
            BitmapImageContentModeGames, 
            BitmapImageContentModeCommunications,
            BitmapImageContentModeSports;
        /// <summary>
        /// Per-mode main backgrounds, chosen together with the icon in SetupContentModeButton.
        /// Automatic and Main load the same file.
        /// </summary>
        private BitmapImage BitmapImageBackgroundMain,
            BitmapImageBackgroundMusic,
            BitmapImageBackgroundEntertainment,
            BitmapImageBackgroundAutomatic,
            BitmapImageBackgroundGames,
            BitmapImageBackgroundCommunications,
            BitmapImageBackgroundSports,
            BitmapImageBackgroundBlurry;
        /// <summary>
        /// Stereo-mode icons, swapped into ImageSelectedStereoMode by SetupStereoModeButton.
        /// </summary>
        private BitmapImage BitmapImageSteremodeWide,
            BitmapImageSteremodeFront,
            BitmapImageSteremodeTraditional;
        /// <summary>
        /// Set from the APO readback in SetupContentModeButton. When the control is null, its
        /// previous value decides the fallback in GetCurrentSelectedModeFromApo.
        /// </summary>
        public ContentModeWnd.SupportedContentMode CurrentSelectedContentMode;
        /// <summary>
        /// Starts as the stereo panel's own selection in the constructor and is overwritten from
        /// the APO parameters whenever a control exists.
        /// </summary>
        public StereoPreferenceWnd.SupportedStereoMode CurrentSelectedStereoMode;
        /// <summary>
        /// Copied from the headphone selection panel after it refreshes from the APO; it picks
        /// which panel label is shown under the headphone button.
        /// </summary>
        public HeadphoneSelectionWnd.HeadphoneModel CurrentSelectedHeadphoneModel;
        /// <summary>
        /// Hover colours for the settings menu items: dark gray on enter, light gray on leave.
        /// </summary>
        private SolidColorBrush orangeColor,
                                yellowColor,
                                darkGrayColor,
                                lightGrayColor,
                                whiteColor;
        /// <summary>
        /// Stored by SetupUI. Power_MouseUp uses it to choose between powering off the endpoints
        /// the label selects and powering off only m_apoCtrl.
        /// </summary>
        public bool m_bIsHideTopButtons;
        /// <summary>
        /// True until the headphone selection panel has had its one-time hidden Show/Hide in
        /// ShowHeadphoneSelectionPanel.
        /// </summary>
        private bool bFirstRun;

        /// <summary>
        /// Builds brushes, images and child windows before InitializeComponent, so nothing here may
        /// touch named XAML elements. Those are used only from SetupUI and the handlers.
        /// </summary>
        public HeadphoneXWnd()
        {
            orangeColor = new SolidColorBrush(Color.FromRgb(241, 101, 33));
            yellowColor = new SolidColorBrush(Color.FromRgb(253, 184, 19));
            darkGrayColor = new SolidColorBrush(Color.FromRgb(180, 180, 180));
            lightGrayColor = new SolidColorBrush(Color.FromRgb(224, 224, 224));
            whiteColor = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            bFirstRun = true;

            the_app = (App)Application.Current;
            // Early fetch of the headphone control. SetupUI fetches it again before use, so a
            // device that appears later is picked up there.
            m_apoCtrl = the_app.GetApoCtrl(FenvaZa.RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES);

            // Relative URIs resolve against the application's base location; the same pattern
            // serves every image below.
            BitmapImageBackgroundAutomatic = new BitmapImage(new Uri(@"ui_images/ralmedex_talisker_bg_main_678x426.jpg", UriKind.Relative));
            BitmapImageBackgroundMusic = new BitmapImage(new Uri(@"ui_images/ralmedex_talisker_bg_music_678x426.jpg", UriKind.Relative));
            BitmapImageBackgroundEntertainment = new BitmapImage(new Uri(@"ui_images/ralmedex_talisker_bg_entertainment_678x426.jpg", UriKind.Relative));
            BitmapImageBackgroundGames = new BitmapImage(new Uri(@"ui_images/ralmedex_talisker_bg_games_678x426.jpg", UriKind.Relative));
            BitmapImageBackgroundCommunications = new BitmapImage(new Uri(@"ui_images/ralmedex_talisker_bg_pc_calls_678x426.jpg", UriKind.Relative));
            BitmapImageBackgroundSports = new BitmapImage(new Uri(@"ui_images/ralmedex_talisker_bg_sports_678x426.jpg", UriKind.Relative));
            BitmapImageBackgroundBlurry = new BitmapImage(new Uri(@"ui_images/ralmedex_talisker_bg_main_blurry_678x426.jpg", UriKind.Relative));
            BitmapImageBackgroundMain = new BitmapImage(new Uri(@"ui_images/ralmedex_talisker_bg_main_678x426.jpg", UriKind.Relative));

            BitMapImageContentModeMusic = new BitmapImage(new Uri(@"ui_images/ralmedex_main-content_mode_music_orange_fill_34.png", UriKind.Relative));
            BitmapImageContentModeEntertainment = new BitmapImage(new Uri(@"ui_images/ralmedex_main-content_mode_Movie_orange_fill_34.png", UriKind.Relative));
            BitmapImageContentModeAutomatic = new BitmapImage(new Uri(@"ui_images/ralmedex_main-content_mode_automatic_orange_fill_34.png", UriKind.Relative));
            BitmapImageContentModeGames = new BitmapImage(new Uri(@"ui_images/ralmedex_main-content_mode_games_orange_fill_34.png", UriKind.Relative));
            BitmapImageContentModeCommunications = new BitmapImage(new Uri(@"ui_images/ralmedex_main-content_mode_comm_orange_fill_34.png", UriKind.Relative));
            BitmapImageContentModeSports = new BitmapImage(new Uri(@"ui_images/ralmedex_main-content_mode_sports_orange_fill_34.png", UriKind.Relative));
             

            BitmapImageSteremodeWide = new BitmapImage(new Uri(@"ui_images/ralmedex_main-content_stereo-pref_wide_orange_fill_34.png", UriKind.Relative));
            BitmapImageSteremodeFront = new BitmapImage(new Uri(@"ui_images/ralmedex_main-content_stereo-pref_infront_orange_fill_34.png", UriKind.Relative));
            BitmapImageSteremodeTraditional = new BitmapImage(new Uri(@"ui_images/ralmedex_main-content_stereo-pref_traditional_orange_fill_34.png", UriKind.Relative));

            HeadphoneSelectionPanel = new HeadphoneSelectionWnd();
            StereoPreferencePanel = new StereoPreferenceWnd();
            // Seeds the stereo mode from the panel's default. This is the value
            // SetupStereoModeButton keeps when no control is available.
            CurrentSelectedStereoMode = StereoPreferencePanel.SelectedStereoMode;
            // These panels stay alive for the window's lifetime and are hidden rather than closed,
            // so the later Show/ShowDialog calls can reuse them.
            StereoPreferencePanel.Hide();
            AboutRALMEDEXAudioPanel = new AboutRALMEDEXAudioWnd();
            AboutRALMEDEXAudioPanel.Hide();
            RestoreDefaultDlgPanel = new RestoreDefaultDlgWnd();
            RestoreDefaultDlgPanel.Hide();
            
            // Loads the XAML and creates the named elements. It must run before SetupUI or any
            // handler uses them.
            this.InitializeComponent();
        }

        /// <summary>
        /// Call before showing the panel and after device changes. The order matters: labels are
        /// reset, the control is fetched again, the three mode buttons are filled from it, then the
        /// message visibility is decided. Last, any open child panels are hidden.
        /// </summary>
        public void SetupUI(bool bIsHideTopButtons)
        {
            m_bIsHideTopButtons = bIsHideTopButtons;
            if (m_bIsHideTopButtons == true)
            {
                TopButtonHeadphones.Visibility = Visibility.Hidden;
                TopButtonSpeakers.Visibility = Visibility.Hidden;
            }
            else
            {
                TopButtonHeadphones.Visibility = Visibility.Visible;
                TopButtonSpeakers.Visibility = Visibility.Visible;
            }

            // Resets LabelHeadphones to the "Headphones" string. The block below may then replace
            // it with "ExternalSpeakers", so this call must come first.
            SetupButtonDisplay();

            // use this APO CTRL to check for the main device latest status.
            m_apoCtrl = the_app.GetApoCtrl(FenvaZa.RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES);
            // Relabels only when the top buttons are shown; with hidden buttons, or no control,
            // the text from SetupButtonDisplay stays.
            if (m_apoCtrl != null && TopButtonHeadphones.Visibility == Visibility.Visible)
            {
                if (m_apoCtrl.IDeviceType == (int)DeviceSupport.DeviceOutType.TYPE_SPEAKER)
                {
                    LabelHeadphones.Text = the_app.rm.GetString("ExternalSpeakers");
                }
                else
                {
                    LabelHeadphones.Text = the_app.rm.GetString("Headphones");
                }
            }

            // Fetches the control again and issues apoGetParams, filling the parameter array that
            // SetupStereoModeButton reads next. Keep content mode before stereo mode.
            SetupContentModeButton();
            SetupStereoModeButton();
            SetupHeadphoneSelectionButton();

            // Closes the settings menu and removes the blur left over from a dialog opened
            // earlier.
            CanvasSettingMenu.Visibility = Visibility.Hidden;
            Background_MainBlurry.Visibility = Visibility.Hidden;

            // if main DD device is not ready to get setting control
            if (m_apoCtrl != null)
            { 
                    // A disabled, unplugged or not-present device shows the inactive message,
                    // which blocks the mode and power handlers. An earbuds selection leaves the
                    // label empty, so the "Earbuds" string fills it here.
                    if ((m_apoCtrl.DeviceState == DeviceSupport.EndpointDeviceState.DEVICE_STATE_DISABLED)
                        || (m_apoCtrl.DeviceState == DeviceSupport.EndpointDeviceState.DEVICE_STATE_UNPLUGGED)
                        || (m_apoCtrl.DeviceState == DeviceSupport.EndpointDeviceState.DEVICE_STATE_NOTPRESENT))
                    {
                        LabelUserMessage.Text = the_app.rm.GetString("HeadphoneInActive");
                        LabelUserMessage.Visibility = Visibility.Visible;
                        if (LabelHeadphoneSelection.Text == "")
                        {
                            LabelHeadphoneSelection.Text = the_app.rm.GetString("Earbuds");
                        }
                    }
                    else
                    {
                        // Any other state, including active, clears the message first; the active
                        // check below may show it again.
                        LabelUserMessage.Visibility = Visibility.Hidden;
                    }

                    // An active device is configurable only as a stereo endpoint. For example, a
                    // multichannel configuration turns the message Visible with MultiChEndpointMsg
                    // and blocks the handlers, while stereo collapses it.
                    if (m_apoCtrl.DeviceState == DeviceSupport.EndpointDeviceState.DEVICE_STATE_ACTIVE)
                    {
                        // Collapsed and Hidden both differ from Visible, so the handlers' "==
                        // Visible" guards let clicks through in either case.
                        LabelUserMessage.Visibility = m_apoCtrl.DeviceEpChCfg == FenvaZa.RalmedexApoCtrl.EndpointChannelConfiguration.kSTEREO 
                            ? Visibility.Collapsed : Visibility.Visible;
                        if(LabelUserMessage.Visibility == Visibility.Visible)
                        {
                            LabelUserMessage.Text = the_app.rm.GetString("MultiChEndpointMsg");
                            if(LabelHeadphoneSelection.Text == "")
                            {
                                LabelHeadphoneSelection.Text = the_app.rm.GetString("Earbuds");
                            }
                        }
                    }
             }
             else
             {
                 // With no control at all, the inactive message is shown, the earbuds label and
                 // image are used as fallbacks, and both top buttons are hidden whatever
                 // bIsHideTopButtons asked for.
                 LabelUserMessage.Text = the_app.rm.GetString("HeadphoneInActive");
                 if (LabelHeadphoneSelection.Text == "")
                 {
                     LabelHeadphoneSelection.Text = the_app.rm.GetString("Earbuds");
                 }
                 // Only fills the image when SetupHeadphoneSelectionButton left it empty, so a
                 // panel-provided image is kept.
                 if (ImageHeadphoneSelection.Source == null)
                 {
                     ImageHeadphoneSelection.Source = new BitmapImage(new Uri(@"ui_images/ralmedex_standard_earbuds_small.png", UriKind.Relative));
                 }
                 LabelUserMessage.Visibility = Visibility.Visible;
                 TopButtonSpeakers.Visibility = Visibility.Hidden;
                 TopButtonHeadphones.Visibility = Visibility.Hidden;
             }

             // Closes any child panel still open. ContentModePanel needs the null check because it
             // is created lazily.
             if (StereoPreferencePanel != null)
             {
                 StereoPreferencePanel.Hide();
             }
             if (ContentModePanel != null)
             {
                 ContentModePanel.Hide();
             }
             if (HeadphoneSelectionPanel != null)
             {
                 HeadphoneSelectionPanel.Hide();
             }

        }
                
        /// <summary>
        /// Loads the localized texts of the top buttons and the settings menu from the App's
        /// resource manager.
        /// </summary>
        private void SetupButtonDisplay()
        {
            LabelHeadphones.Text = the_app.rm.GetString("Headphones");
            LabelSpeakers.Text = the_app.rm.GetString("Speakers");
            LabelMenuRestoreDefaults.Text = the_app.rm.GetString("RestoreDefaults");
            LabelMenuAboutRALMEDEXAudio.Text = the_app.rm.GetString("AboutRALMEDEXAudio");
        }

        /// <summary>
        /// Refreshes the headphone panel from the APO, copies its model, and takes the large image
        /// from it. For each non-earbuds model it mirrors that panel's label text; any model not
        /// listed leaves the current text unchanged.
        /// </summary>
        public void SetupHeadphoneSelectionButton()
        {
            HeadphoneSelectionPanel.UpdateCurrentHpSelectionApo();
            CurrentSelectedHeadphoneModel = HeadphoneSelectionPanel.CurrentSelectedHeadphone;
            // Runs before the switch below copies the OEM label texts from the panel.
            HeadphoneSelectionPanel.UpdateOEMHeadphones();
            ImageHeadphoneSelection.Source = HeadphoneSelectionPanel.GetCurrentSelectedHeadphoneImageLarge();
            switch (CurrentSelectedHeadphoneModel)
            {
                case HeadphoneSelectionWnd.HeadphoneModel.HEADPHONE_EARBUDS:
                // Earbuds show no label here. SetupUI puts the "Earbuds" string in only when it
                // also shows the inactive or multichannel message.
                LabelHeadphoneSelection.Text = "";
                break;

            case HeadphoneSelectionWnd.HeadphoneModel.HEADPHONE_EXTERNAL_SPEAKER:
                LabelHeadphoneSelection.Text = HeadphoneSelectionPanel.LabelHeadphoneExtSpeaker.Text;
                break;

            case HeadphoneSelectionWnd.HeadphoneModel.HEADPHONE_OVEREAR:
                LabelHeadphoneSelection.Text = HeadphoneSelectionPanel.LabelHeadphoneOverear.Text;
                break;

            case HeadphoneSelectionWnd.HeadphoneModel.HEADPHONE_OEM_1:
                LabelHeadphoneSelection.Text = HeadphoneSelectionPanel.LabelHeadphoneOEM_1.Text;
                break;

            case HeadphoneSelectionWnd.HeadphoneModel.HEADPHONE_OEM_2:
                LabelHeadphoneSelection.Text = HeadphoneSelectionPanel.LabelHeadphoneOEM_2.Text;
                break;

            case HeadphoneSelectionWnd.HeadphoneModel.HEADPHONE_OEM_3:
                LabelHeadphoneSelection.Text = HeadphoneSelectionPanel.LabelHeadphoneOEM_3.Text;
                break;

            case HeadphoneSelectionWnd.HeadphoneModel.HEADPHONE_OEM_4:
                LabelHeadphoneSelection.Text = HeadphoneSelectionPanel.LabelHeadphoneOEM_4.Text;
                break;

            case HeadphoneSelectionWnd.HeadphoneModel.HEADPHONE_OEM_5:
                LabelHeadphoneSelection.Text = HeadphoneSelectionPanel.LabelHeadphoneOEM_5.Text;
                break;

            case HeadphoneSelectionWnd.HeadphoneModel.HEADPHONE_OEM_6:
                LabelHeadphoneSelection.Text = HeadphoneSelectionPanel.LabelHeadphoneOEM_6.Text;
                break;

            default:
                break;
            }
        }

        /// <summary>
        /// Reads the content mode to display; the result is always Entertainment, Communications,
        /// Games or Sports. With a control, it refreshes the parameter array and maps the operation
        /// mode. Without one, it keeps a previous Sports or Games choice and otherwise falls back
        /// to Entertainment.
        /// </summary>
        public ContentModeWnd.SupportedContentMode GetCurrentSelectedModeFromApo()
        {
            // use this APO CTRL to check for the main device latest status.
            m_apoCtrl = the_app.GetApoCtrl(FenvaZa.RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES);
            // Default result for both paths; any operation-mode value not matched below also ends
            // up here.
            ContentModeWnd.SupportedContentMode retCM = ContentModeWnd.SupportedContentMode.CONTENT_MODE_ENTERTAINMENT;

            // | if main DD device is not ready to get setting control, 
            // v then try this logic to figure out what content mode user has selected before, so the content mode button icon can be consistent.
            if (m_apoCtrl == null)
            {
                // Example: the device is unplugged after Games was shown, so Games is returned and
                // the icon does not change. A previous Communications would instead become
                // Entertainment.
                if ((CurrentSelectedContentMode == ContentModeWnd.SupportedContentMode.CONTENT_MODE_SPORTS) ||
                    (CurrentSelectedContentMode == ContentModeWnd.SupportedContentMode.CONTENT_MODE_GAMES))
                {
                    retCM = CurrentSelectedContentMode;
                }
            }

            // if main DD device is ready to get current status.
            if (m_apoCtrl != null)
            {
                //updates the apo parameter array with current Content Mode settings
                m_apoCtrl.ApoCommand(FenvaZa.RalmedexApoCtrl.EApoCommand.apoGetParams, 0);

                // Valid only after the apoGetParams call above, which refreshes apoParams. The
                // value is a long, so the switch compares against enum values cast to long.
                long lContentModeApo = m_apoCtrl.apoParams[(int)FenvaZa.RalmedexApoCtrl.ParamId.RALMEDEX_APO_OPERATION_MODE];

                switch (lContentModeApo)
                {
                    // The _eCount value is shown as Entertainment, as the trailing comment notes.
                    case (long)FenvaZa.RalmedexApoCtrl.OperatingMode._eCount:
                        retCM = ContentModeWnd.SupportedContentMode.CONTENT_MODE_ENTERTAINMENT;// always show ENTERTAINMENT for any AUTO content mode selections
                        break;
                    case (long)FenvaZa.RalmedexApoCtrl.OperatingMode._eContentModeCommunication:
                        retCM = ContentModeWnd.SupportedContentMode.CONTENT_MODE_COMMUNICATIONS;
                        break;
                    case (long)FenvaZa.RalmedexApoCtrl.OperatingMode._eContentModeGames:
                        retCM = ContentModeWnd.SupportedContentMode.CONTENT_MODE_GAMES;
                        break;
                    case (long)FenvaZa.RalmedexApoCtrl.OperatingMode._eContentModeSports:
                        retCM = ContentModeWnd.SupportedContentMode.CONTENT_MODE_SPORTS;
                        break;
                    default:
                        break;
                }
            }

            return retCM;
        }

        /// <summary>
        /// Updates the icon, background and label together for the mode read from the APO. An enum
        /// value not listed leaves all three as they were.
        /// </summary>
        public void SetupContentModeButton()
        {
            //get the current content mode from APO (may have been changed by Auto Content Mode)
            CurrentSelectedContentMode = GetCurrentSelectedModeFromApo();
            LabelContentMode.Text = the_app.rm.GetString("ContentMode");
            switch (CurrentSelectedContentMode)
            {
                case ContentModeWnd.SupportedContentMode.CONTENT_MODE_AUTO:
                    ImageSelectedContentMode.Source = BitmapImageContentModeAutomatic;
                    Background_Main.Source = BitmapImageBackgroundAutomatic;
                    LabelSelectedContentMode.Text = the_app.rm.GetString("Auto");
                    break;
                case ContentModeWnd.SupportedContentMode.CONTENT_MODE_COMMUNICATIONS:
                    ImageSelectedContentMode.Source = BitmapImageContentModeCommunications;
                    Background_Main.Source = BitmapImageBackgroundCommunications;
                    LabelSelectedContentMode.Text = the_app.rm.GetString("Communications");
                    break;
                case ContentModeWnd.SupportedContentMode.CONTENT_MODE_GAMES:
                    ImageSelectedContentMode.Source = BitmapImageContentModeGames;
                    Background_Main.Source = BitmapImageBackgroundGames;
                    LabelSelectedContentMode.Text = the_app.rm.GetString("Games");
                    break;
                case ContentModeWnd.SupportedContentMode.CONTENT_MODE_ENTERTAINMENT:
                    ImageSelectedContentMode.Source = BitmapImageContentModeEntertainment;
                    Background_Main.Source = BitmapImageBackgroundEntertainment;
                    LabelSelectedContentMode.Text = the_app.rm.GetString("Entertainment");
                    break;
                case ContentModeWnd.SupportedContentMode.CONTENT_MODE_MUSIC:
                    ImageSelectedContentMode.Source = BitMapImageContentModeMusic;
                    Background_Main.Source = BitmapImageBackgroundMusic;
                    LabelSelectedContentMode.Text = the_app.rm.GetString("Music");
                    break;
                case ContentModeWnd.SupportedContentMode.CONTENT_MODE_SPORTS:
                    ImageSelectedContentMode.Source = BitmapImageContentModeSports;
                    Background_Main.Source = BitmapImageBackgroundSports;
                    LabelSelectedContentMode.Text = the_app.rm.GetString("Sports");
                    break;

                default:
                    break;
            }
            
        }

        /// <summary>
        /// Asks the stereo panel to refresh itself, then reads the stereo parameter from
        /// m_apoCtrl's array, filled moments earlier by SetupContentModeButton. A value outside the
        /// three modes leaves the icon and label unchanged.
        /// </summary>
        public void SetupStereoModeButton()
        {
            StereoPreferencePanel.UpdateCurrentStereoModefromApo(true);//true: gets the stereo settings from the Main DD or Speaker DD

            if (m_apoCtrl != null)
            {
                // A plain cast with no range check; an unmatched value falls through to the
                // default case below. With a null control, the previous mode is kept.
                CurrentSelectedStereoMode = (StereoPreferenceWnd.SupportedStereoMode)m_apoCtrl.apoParams[(int)FenvaZa.RalmedexApoCtrl.ParamId.RALMEDEX_APO_STEREO_MODE_ID];
            }

            LabelStereoPref.Text = the_app.rm.GetString("StereoPref");
            
            switch (CurrentSelectedStereoMode)
            {
                case StereoPreferenceWnd.SupportedStereoMode.STEREO_MODE_WIDE:
                    ImageSelectedStereoMode.Source = BitmapImageSteremodeWide;
                    LabelSelectedStereoMode.Text = the_app.rm.GetString("StereoWide");
                    break;
                case StereoPreferenceWnd.SupportedStereoMode.STEREO_MODE_FRONT:
                    ImageSelectedStereoMode.Source = BitmapImageSteremodeFront;
                    LabelSelectedStereoMode.Text = the_app.rm.GetString("StereoInFront");
                    break;             
                case StereoPreferenceWnd.SupportedStereoMode.STEREO_MODE_TRADITIONAL:
                    ImageSelectedStereoMode.Source = BitmapImageSteremodeTraditional;
                    LabelSelectedStereoMode.Text = the_app.rm.GetString("StereoTraditional");
                    break;
                default:
                    break;
            }
        }

        // event handler for close button
        private void x_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // do not close if tray icon is selected, minimize to tray
            if (App.ShowTaskbarIcon)
            {
                ShowInTaskbar = false;//hide form taskbar and ALT+TAB
                // Tells the App the taskbar entry is off before hiding, so the window can later be
                // restored from the tray.
                the_app.SetTaskBarAppEnableStatus(false);
                Hide();
            }
            else
            {
                // Closes this window, then has the App shut down.
                Close();
                the_app.CloseTheApp();
            }

            // Marks the MouseUp as handled so it does not bubble further up the element tree.
            e.Handled = true;
        }

        // event handler for min button
        private void min_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Minimizes through the App rather than only this window.
            the_app.MinimizeAllWindow();
        }

        /// <summary>
        /// The localized label decides the direction: containing "Speakers" sends the speaker
        /// endpoint to external output, otherwise the headphone endpoint to headphone output.
        /// Either way the matching endpoint is enabled, and the App then switches to the speakers
        /// panel. A missing control for the chosen endpoint skips the APO calls, but the panel
        /// still switches.
        /// </summary>
        private void Speakers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (LabelSpeakers.Text.Contains(the_app.rm.GetString("Speakers")))
            {
                if (the_app.GetApoCtrl(FenvaZa.RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS) != null) 
                {
                    // Set the Speaker output route
                    the_app.GetApoCtrl(FenvaZa.RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS)
                            .DispatchSpeakerChange((int)FenvaZa.RalmedexApoCtrl.OutType.otExternal);
                    // The route is dispatched first, then processing is turned on (1) for the
                    // endpoint. Keep this order.
                    the_app.GetApoCtrl(FenvaZa.RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS)
                        .ApoCommand(FenvaZa.RalmedexApoCtrl.EApoCommand.apoPutEnable, 1);
                }
            }
            else // Going to Headphones 
            {
                // Same route-then-enable sequence as the speaker branch, on the headphone endpoint
                // with the headphone output type.
                if (the_app.GetApoCtrl(FenvaZa.RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES) != null) 
                {
                    the_app.GetApoCtrl(FenvaZa.RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES)
                            .DispatchSpeakerChange((int)FenvaZa.RalmedexApoCtrl.OutType.otHeadphone);
                    the_app.GetApoCtrl(FenvaZa.RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES)
                            .ApoCommand(FenvaZa.RalmedexApoCtrl.EApoCommand.apoPutEnable, 1);
                }
            }
            // The target panel id is assigned before SetPanelUI runs, so it is in place for that
            // call.
            the_app.m_targetPanel = FenvaZa.Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
            the_app.SetPanelUI();

            e.Handled = true;
        }

        private void onHeadphoneXWndClosed(object sender, EventArgs e)
        {
            // Closing the window from any source shuts down the whole application.
            the_app.CloseTheApp();
        }

        private void HeadphoneXWndMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The drag starts only away from the settings and power buttons, so presses on them
            // reach their own handlers instead of beginning a window move.
            if ((Button_Settings.IsMouseOver == false) &&
                (Button_Power.IsMouseOver == false))
            {
                this.DragMove();
            }
        }

        private void ContentMode_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Blocked while the device message is shown; see SetupUI for when it is visible.
            if (LabelUserMessage.Visibility == Visibility.Visible)
            {
                return;
            }

            // Blur stays visible after the dialog closes; in this file only SetupUI hides it
            // again.
            Background_MainBlurry.Visibility = Visibility.Visible;

            if (ContentModePanel == null)
            {
                // Created on first use. The Show/Hide pair gives the window its first display
                // off-screen in time, as ShowHeadphoneSelectionPanel's comment describes.
                ContentModePanel = new ContentModeWnd();
                ContentModePanel.Show();
                ContentModePanel.Hide();
            }
            
            // Fixed offset from this window, for example Left 200 and Top 100 place it at 312 and
            // 130.
            ContentModePanel.Left = this.Left + 112;
            ContentModePanel.Top = this.Top + 30;
            ContentModePanel.SetupUI();
            ContentModePanel.Owner = this;
            // Modal: the handler does not return until the panel closes, and Owner keeps it above
            // this window.
            ContentModePanel.ShowDialog();
        }

        private void StereoPreference_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (LabelUserMessage.Visibility == Visibility.Visible)
            {
                return;
            }
            Background_MainBlurry.Visibility = Visibility.Visible;

            // Unlike the content-mode panel, the hidden Show/Hide pair runs on every click here,
            // not only the first.
            StereoPreferencePanel.Show();
            StereoPreferencePanel.Hide();
            StereoPreferencePanel.Left = this.Left + 112;
            StereoPreferencePanel.Top = this.Top + 30;
            StereoPreferencePanel.SetupUI();
            StereoPreferencePanel.Owner = this;
            StereoPreferencePanel.ShowDialog();
        }

        /// <summary>
        /// Public so other windows can close the headphone selection dialog.
        /// </summary>
        public void HideHeadphoneSelectionPanel()
        {
            HeadphoneSelectionPanel.Hide();
        }

        /// <summary>
        /// Public entry for opening the headphone selection dialog, used by the click handler and
        /// available to other windows. It places the dialog at the same 112/30 offset as the other
        /// panels.
        /// </summary>
        public void ShowHeadphoneSelectionPanel()
        {
            Background_MainBlurry.Visibility = Visibility.Visible;

            //avoid delay for first time display, do a hidden pop and then correct it.
            if (bFirstRun)
            {
                HeadphoneSelectionPanel.Show();
                HeadphoneSelectionPanel.Hide();
                bFirstRun = false;
            }
            HeadphoneSelectionPanel.Left = this.Left + 112;
            HeadphoneSelectionPanel.Top = this.Top + 30;
            HeadphoneSelectionPanel.Owner = this;
            HeadphoneSelectionPanel.SetupUI();
            HeadphoneSelectionPanel.ShowDialog();
        }

        private void HeadphoneSelection_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Same message guard as the other mode buttons.
            if (LabelUserMessage.Visibility == Visibility.Visible)
            {
                return;
            }

            ShowHeadphoneSelectionPanel();
        }

        private void MenuRestoreDefaults_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover highlight, undone on mouse leave with the lighter gray.
            CanvasMenuRestoreDefaults.Background = darkGrayColor;
        }

        private void MenuRestoreDefaults_MouseLeave(object sender, MouseEventArgs e)
        {
            CanvasMenuRestoreDefaults.Background = lightGrayColor;
        }

        private void MenuAboutRALMEDEXAudio_MouseEnter(object sender, MouseEventArgs e)
        {
            CanvasMenuAboutRALMEDEXAudio.Background = darkGrayColor;
        }

        private void MenuAboutRALMEDEXAudio_MouseLeave(object sender, MouseEventArgs e)
        {
            CanvasMenuAboutRALMEDEXAudio.Background = lightGrayColor;
        }

        /// <summary>
        /// A press anywhere in the layout outside the settings menu closes it, so the menu behaves
        /// like a popup.
        /// </summary>
        private void layoutMouseDown(object sender, MouseButtonEventArgs e)
        {
            // If clicked off of the Setttings Menu, hide it
            if (CanvasSettingMenu.IsMouseOver == false)
            {
                CanvasSettingMenu.Visibility = Visibility.Hidden;
            }
        }

        private void Settings_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the menu; choosing either item, or clicking elsewhere, hides it again.
            CanvasSettingMenu.Visibility = Visibility.Visible;
        }

        private void RestoreDefaults_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Blocked while the device message is shown.
            if(LabelUserMessage.Visibility == Visibility.Visible)
            {
                return;
            }

            CanvasSettingMenu.Visibility = Visibility.Hidden;

            RestoreDefaultDlgPanel.Show();
            RestoreDefaultDlgPanel.Hide();
            // This dialog uses its own offset of 175/150 instead of 112/30.
            RestoreDefaultDlgPanel.Left = this.Left + 175;
            RestoreDefaultDlgPanel.Top = this.Top + 150;
            RestoreDefaultDlgPanel.SetupUI();
            RestoreDefaultDlgPanel.Owner = this;

            // Runs after the offset is set and before the dialog opens, so any position change it
            // makes takes effect when shown.
            the_app.PutWindowInValidLocation(RestoreDefaultDlgPanel);

            RestoreDefaultDlgPanel.ShowDialog();
        }

        /// <summary>
        /// Sends APO_POWER_OFF through apoPutEnable and then switches the App to the off panel.
        /// With top buttons hidden, only m_apoCtrl is powered off. Blocked while the device message
        /// is shown.
        /// </summary>
        private void Power_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (LabelUserMessage.Visibility == Visibility.Visible)
            {
                return;
            }

            // if this panel is hiding the top buttons, use this ApoCtrl to disable APO
            if (m_bIsHideTopButtons == false)
            {
                // Set all output mode of all the DD devices to Default
                if (LabelSpeakers.Text.Contains(the_app.rm.GetString("Speakers")))
                {   // Update the Speaker DD EPresult only
                    // With the top buttons shown, APO_POWER_OFF goes to whichever of the speaker or
                    // headphone endpoints the label selects, and then to the main endpoint. An
                    // endpoint without a control is skipped.
                    the_app.GetApoCtrl(FenvaZa.RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS)
                        ?.ApoCommand(FenvaZa.RalmedexApoCtrl.EApoCommand.apoPutEnable, (int)FenvaZa.RalmedexApoCtrl.ApoPowerParams.APO_POWER_OFF);

                }
                else //Currently in Headphone output 
                {   // Update the Headphone DD EPresult only
                    // Chosen when the label does not contain the "Speakers" string; the
                    // null-conditional call skips a missing control.
                    the_app.GetApoCtrl(FenvaZa.RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES)
                        ?.ApoCommand(FenvaZa.RalmedexApoCtrl.EApoCommand.apoPutEnable, (int)FenvaZa.RalmedexApoCtrl.ApoPowerParams.APO_POWER_OFF);
                }

                // Update the Main DD EPresult
                the_app.GetApoCtrl(FenvaZa.RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES)?.
                        ApoCommand(FenvaZa.RalmedexApoCtrl.EApoCommand.apoPutEnable, (int)FenvaZa.RalmedexApoCtrl.ApoPowerParams.APO_POWER_OFF);
            }
            else if (m_apoCtrl != null) // only update on the particular DD device.
            {
                // m_apoCtrl was last fetched for the headphone endpoint by SetupUI or
                // GetCurrentSelectedModeFromApo; when it is null no command is sent.
                m_apoCtrl.ApoCommand(FenvaZa.RalmedexApoCtrl.EApoCommand.apoPutEnable, (int)FenvaZa.RalmedexApoCtrl.ApoPowerParams.APO_POWER_OFF);
            }
            // Switches to the off panel whether or not a power command was sent, using otCount as
            // the output type argument.
            the_app.SwitchPanel(FenvaZa.Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_OFF, FenvaZa.RalmedexApoCtrl.OutType.otCount);
        }

        /// <summary>
        /// Unlike the other dialogs, this one has no message guard, so it opens even when the
        /// device is inactive. It takes this window's title and the same 112/30 offset.
        /// </summary>
        private void AboutRALMEDEXAudio_MouseUp(object sender, MouseButtonEventArgs e)
        {
            CanvasSettingMenu.Visibility = Visibility.Hidden;

            Background_MainBlurry.Visibility = Visibility.Visible;

            AboutRALMEDEXAudioPanel.Title = this.Title;
            AboutRALMEDEXAudioPanel.Show();
            AboutRALMEDEXAudioPanel.Hide();
            AboutRALMEDEXAudioPanel.Left = this.Left + 112;
            AboutRALMEDEXAudioPanel.Top = this.Top + 30;
            AboutRALMEDEXAudioPanel.Owner = this;
            AboutRALMEDEXAudioPanel.SetupUI();
            AboutRALMEDEXAudioPanel.ShowDialog();
        }

    }
}
