/*
 * Runs a dialog for choosing the headphone content mode. It reads the current mode from the
 * headphone APO controller and writes a new mode each time the user clicks one. SetupUI prepares
 * the dialog before it is shown: it re-reads the mode, snapshots it in
 * PreviousSelectedContentMode, fills in localized text and paints the selection without sending
 * anything to the APO. Each click repaints through SwitchUIToSelectedContentMode and pushes the
 * mode at once. Save keeps that mode by moving the snapshot forward, and Cancel writes the
 * snapshot back. Both then hide the window rather than close it, so it can be set up and shown
 * again.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace APO3GUI
{
    /// <summary>
    /// Interaction logic for contentmodewnd.xaml
    /// </summary>
    public partial class ContentModeWnd : Window
    {
        private App the_app;
        /// <summary>
        /// Fetched again from the app in SetupUI and GetCurrentSelectedModeFromApo, and may be
        /// null. When it is null, reading returns the default mode and writing does nothing.
        /// </summary>
        private FenvaZa.RalmedexApoCtrl m_apoCtrl;
        /// <summary>
        /// Re-read from Owner before each use, and every use checks it for null.
        /// </summary>
        private HeadphoneXWnd parent_wnd;
        /// <summary>
        /// Orange marks the selected mode's label. White is the unselected label colour set by
        /// SwitchUIToSelectedContentMode.
        /// </summary>
        private SolidColorBrush orangeColor = new SolidColorBrush(Color.FromRgb(241, 101, 33));
        private SolidColorBrush yellowColor = new SolidColorBrush(Color.FromRgb(253, 184, 19));
        private SolidColorBrush grayColor = new SolidColorBrush(Color.FromRgb(103, 103, 103));
        private SolidColorBrush whiteColor = new SolidColorBrush(Color.FromRgb(255, 255, 255));

        /// <summary>
        /// Modes offered in the dialog. Only Entertainment, Communications, Games and Sports have a
        /// matching APO operating mode in the read and write methods. Auto and Music exist only on
        /// the UI side.
        /// </summary>
        public enum SupportedContentMode
        {
            CONTENT_MODE_AUTO,
            CONTENT_MODE_ENTERTAINMENT,
            CONTENT_MODE_MUSIC,
            CONTENT_MODE_GAMES,
            CONTENT_MODE_COMMUNICATIONS,
            CONTENT_MODE_SPORTS
        }

        /// <summary>
        /// Save copies SelectedContentMode into this field. Cancel copies this field back and
        /// writes it to the APO.
        /// </summary>
        public SupportedContentMode PreviousSelectedContentMode;//use to close dialog to revert changes
        public SupportedContentMode SelectedContentMode;//use to reflect changes in current session

        /// <summary>
        /// Reads the current mode before InitializeComponent, so no named control is touched here.
        /// Painting is left to SetupUI.
        /// </summary>
        public ContentModeWnd()
        {
            this.the_app = (App)Application.Current;
            this.m_apoCtrl = this.the_app.GetApoCtrl(FenvaZa.RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES);

            this.parent_wnd = (HeadphoneXWnd)this.Owner;
            
            this.SelectedContentMode = GetCurrentSelectedModeFromApo();
            this.PreviousSelectedContentMode = this.SelectedContentMode;

            InitializeComponent();
        }


        /// <summary>
        /// Call before each showing. If the controller is null, the mode from the last session is
        /// kept. Passing false to SwitchUIToSelectedContentMode repaints without sending a command,
        /// so opening the dialog never changes the device.
        /// </summary>
        public void SetupUI()
        {
            this.m_apoCtrl = this.the_app.GetApoCtrl(FenvaZa.RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES);
            if (this.m_apoCtrl != null)
            {
                this.SelectedContentMode = GetCurrentSelectedModeFromApo();
            }
            this.PreviousSelectedContentMode = this.SelectedContentMode;

            SetupButtonDisplay();
            SwitchUIToSelectedContentMode(this.SelectedContentMode, false);
        }

        /// <summary>
        /// Sends apoGetParams first so apoParams holds fresh values, then maps the operation-mode
        /// slot. A null controller or any value outside the four cases gives Entertainment. For
        /// example, a stored _eContentModeGames yields CONTENT_MODE_GAMES. Auto and Music are never
        /// returned.
        /// </summary>
        public SupportedContentMode GetCurrentSelectedModeFromApo()
        {
            SupportedContentMode detectedMode = SupportedContentMode.CONTENT_MODE_ENTERTAINMENT;
            this.m_apoCtrl = this.the_app.GetApoCtrl(FenvaZa.RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES);
            if (this.m_apoCtrl != null)
            {
                //update some properties
                this.m_apoCtrl.ApoCommand(FenvaZa.RalmedexApoCtrl.EApoCommand.apoGetParams, 0);
                long content_mode = this.m_apoCtrl.apoParams[(int)FenvaZa.RalmedexApoCtrl.ParamId.RALMEDEX_APO_OPERATION_MODE];
                switch (content_mode)
                {
                    case (long)FenvaZa.RalmedexApoCtrl.OperatingMode._eContentModeEntertainment:
                        detectedMode = SupportedContentMode.CONTENT_MODE_ENTERTAINMENT;
                        break;
                    case (long)FenvaZa.RalmedexApoCtrl.OperatingMode._eContentModeCommunication:
                        detectedMode = SupportedContentMode.CONTENT_MODE_COMMUNICATIONS;
                        break;
                    case (long)FenvaZa.RalmedexApoCtrl.OperatingMode._eContentModeGames:
                        detectedMode = SupportedContentMode.CONTENT_MODE_GAMES;
                        break;
                    case (long)FenvaZa.RalmedexApoCtrl.OperatingMode._eContentModeSports:
                        detectedMode = SupportedContentMode.CONTENT_MODE_SPORTS;
                        break;
                }
            }
            return detectedMode;
        }
        /// <summary>
        /// Uses the controller held from the last read without fetching it again. Auto and Music
        /// have no case, so for them no command is sent, yet the owner's content mode button is
        /// still refreshed. Nothing at all happens when the controller is null.
        /// </summary>
        public void SetCurrentSelectedModeToApo(SupportedContentMode TargetContentMode)
        {
            if (this.m_apoCtrl != null)
            {
                switch (TargetContentMode)
                {
                    case SupportedContentMode.CONTENT_MODE_COMMUNICATIONS:
                        this.m_apoCtrl.ApoCommand(FenvaZa.RalmedexApoCtrl.EApoCommand.apoPutOperationMode, (int)FenvaZa.RalmedexApoCtrl.OperatingMode._eContentModeCommunication);
                        break;
                    case SupportedContentMode.CONTENT_MODE_GAMES:
                        this.m_apoCtrl.ApoCommand(FenvaZa.RalmedexApoCtrl.EApoCommand.apoPutOperationMode, (int)FenvaZa.RalmedexApoCtrl.OperatingMode._eContentModeGames);
                        break;
                    case SupportedContentMode.CONTENT_MODE_ENTERTAINMENT:
                        this.m_apoCtrl.ApoCommand(FenvaZa.RalmedexApoCtrl.EApoCommand.apoPutOperationMode, (int)FenvaZa.RalmedexApoCtrl.OperatingMode._eContentModeEntertainment);
                        break;
                    case SupportedContentMode.CONTENT_MODE_SPORTS:
                        this.m_apoCtrl.ApoCommand(FenvaZa.RalmedexApoCtrl.EApoCommand.apoPutOperationMode, (int)FenvaZa.RalmedexApoCtrl.OperatingMode._eContentModeSports);
                        break;
                }
                //Update main window content mode button
                this.parent_wnd = (HeadphoneXWnd)this.Owner;
                if (this.parent_wnd != null)
                {
                    this.parent_wnd.SetupContentModeButton();
                }
            }
        }

        /// <summary>
        /// Fills every caption by key from the app's resource manager, so the text is reloaded each
        /// time SetupUI runs.
        /// </summary>
        private void SetupButtonDisplay()
        {
            LableContentMode.Text = this.the_app.rm.GetString("ContentMode");
            LabelContentModeAutomatic.Text = this.the_app.rm.GetString("Automatic");
            LabelContentModeEntertainment.Text = this.the_app.rm.GetString("Entertainment");
            LabelContentModeMusic.Text = this.the_app.rm.GetString("Music");
            LabelContentModeGames.Text = this.the_app.rm.GetString("Games");
            LabelContentModeSports.Text = this.the_app.rm.GetString("Sports");
            LabelContentModeCommunications.Text = this.the_app.rm.GetString("Communications");
            ButtonSave.Content = this.the_app.rm.GetString("Save");
            ButtonCancel.Content = this.the_app.rm.GetString("Cancel");
            LabelContentModeDesc.Text = this.the_app.rm.GetString("ContentModeDesc");
        }

        /// <summary>
        /// Clears the blur overlay on the owner and hides this window. Hiding, unlike closing, does
        /// not raise the closed handler that calls CloseTheApp.
        /// </summary>
        private void BacktoParentWnd()
        {
            parent_wnd = (HeadphoneXWnd)this.Owner;
            if (this.parent_wnd != null)
            {
                this.parent_wnd.Background_MainBlurry.Visibility = Visibility.Hidden;
            }

            this.InvalidateVisual();

            this.Hide();
        }
        /// <summary>
        /// First returns all six entries to their unselected look: white label, plain image shown,
        /// selected image hidden. Then, for the target only, it swaps the images and turns the
        /// label orange, so exactly one entry looks selected. With updateApo true, the mode is also
        /// pushed to the device.
        /// </summary>
        private void SwitchUIToSelectedContentMode(SupportedContentMode targetContentMode, bool updateApo)
        {

            LabelContentModeAutomatic.Foreground = this.whiteColor;
            LabelContentModeCommunications.Foreground = this.whiteColor;
            LabelContentModeGames.Foreground = this.whiteColor;
            LabelContentModeEntertainment.Foreground = this.whiteColor;
            LabelContentModeMusic.Foreground = this.whiteColor;
            LabelContentModeSports.Foreground = this.whiteColor;

            ImageContentModeAutomaticSelected.Visibility = Visibility.Hidden;
            ImageContentModeEntertainmentSelected.Visibility = Visibility.Hidden;
            ImageContentModeMusicSelected.Visibility = Visibility.Hidden;
            ImageContentModeGamesSelected.Visibility = Visibility.Hidden;
            ImageContentModeSportsSelected.Visibility = Visibility.Hidden;
            ImageContentModeCommunicationsSelected.Visibility = Visibility.Hidden;

            ImageContentModeAutomatic.Visibility = Visibility.Visible;
            ImageContentModeEntertainment.Visibility = Visibility.Visible;
            ImageContentModeMusic.Visibility = Visibility.Visible;
            ImageContentModeGames.Visibility = Visibility.Visible;
            ImageContentModeSports.Visibility = Visibility.Visible;
            ImageContentModeCommunications.Visibility = Visibility.Visible;

            switch (targetContentMode)
            {
                case SupportedContentMode.CONTENT_MODE_AUTO:
                    ImageContentModeAutomatic.Visibility = Visibility.Hidden;
                    ImageContentModeAutomaticSelected.Visibility = Visibility.Visible;
                    LabelContentModeAutomatic.Foreground = this.orangeColor;
                    break;
                case SupportedContentMode.CONTENT_MODE_COMMUNICATIONS:
                    ImageContentModeCommunications.Visibility = Visibility.Hidden;
                    ImageContentModeCommunicationsSelected.Visibility= Visibility.Visible;
                    LabelContentModeCommunications.Foreground = this.orangeColor;
                    break;
                case SupportedContentMode.CONTENT_MODE_GAMES:
                    ImageContentModeGames.Visibility = Visibility.Hidden;
                    ImageContentModeGamesSelected.Visibility= Visibility.Visible;
                    LabelContentModeGames.Foreground = this.orangeColor;
                    break;
                case SupportedContentMode.CONTENT_MODE_ENTERTAINMENT:
                    ImageContentModeEntertainment.Visibility = Visibility.Hidden;
                    ImageContentModeEntertainmentSelected.Visibility= Visibility.Visible;
                    LabelContentModeEntertainment.Foreground = this.orangeColor;
                    break;
                case SupportedContentMode.CONTENT_MODE_MUSIC:
                    ImageContentModeMusic.Visibility = Visibility.Hidden;
                    ImageContentModeMusicSelected.Visibility= Visibility.Visible;
                    LabelContentModeMusic.Foreground = this.orangeColor;
                    break;
                case SupportedContentMode.CONTENT_MODE_SPORTS:
                    ImageContentModeSports.Visibility = Visibility.Hidden;
                    ImageContentModeSportsSelected.Visibility= Visibility.Visible;
                    LabelContentModeSports.Foreground = this.orangeColor;
                    break;
            }

            if (updateApo)
            {
                SetCurrentSelectedModeToApo(targetContentMode);
            }
        }
        /// <summary>
        /// Only an actual close of this window reaches here, since Save and Cancel only hide it.
        /// </summary>
        private void onContentModeWndClosed(object sender, EventArgs e)
        {
            the_app.CloseTheApp();
        }

        /// <summary>
        /// Each click has already written its mode to the device, so cancelling must write back the
        /// snapshot. For example, if the dialog opened on Games and the user clicked Sports, Cancel
        /// sends Games again.
        /// </summary>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.SelectedContentMode = this.PreviousSelectedContentMode;
            SetCurrentSelectedModeToApo(this.PreviousSelectedContentMode);
            BacktoParentWnd();
        }

        /// <summary>
        /// No APO write is needed because the mode was sent when it was clicked. Saving only moves
        /// the snapshot forward, so this mode becomes what Cancel restores.
        /// </summary>
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            this.PreviousSelectedContentMode= this.SelectedContentMode;
            BacktoParentWnd();
        }

        /// <summary>
        /// Auto is painted as selected, but it has no APO operating mode and sends no command. Only
        /// the owner's button is refreshed.
        /// </summary>
        private void AutomaticMode_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.SelectedContentMode= SupportedContentMode.CONTENT_MODE_AUTO;
            SwitchUIToSelectedContentMode(this.SelectedContentMode, true);//update apo immediately when switching mode is selected
        }

        private void SportsMode_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.SelectedContentMode = SupportedContentMode.CONTENT_MODE_SPORTS;
            SwitchUIToSelectedContentMode(this.SelectedContentMode, true);//update apo immediately when switching mode is selected
        }

        private void CommunicationMode_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.SelectedContentMode = SupportedContentMode.CONTENT_MODE_COMMUNICATIONS;
            SwitchUIToSelectedContentMode(this.SelectedContentMode, true);//update apo immediately when switching mode is selected

        }

        private void GameMode_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.SelectedContentMode = SupportedContentMode.CONTENT_MODE_GAMES;
            SwitchUIToSelectedContentMode(this.SelectedContentMode, true);//update apo immediately when switching mode is selected
        }

        /// <summary>
        /// As with Auto, Music sends no command to the device. When the dialog is reopened, it
        /// shows whatever mode the APO still holds, or Entertainment.
        /// </summary>
        private void MusicMode_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.SelectedContentMode = SupportedContentMode.CONTENT_MODE_MUSIC;
            SwitchUIToSelectedContentMode(this.SelectedContentMode, true);//update apo immediately when switching mode is selected
        }

        private void EntertainmentMode_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.SelectedContentMode = SupportedContentMode.CONTENT_MODE_ENTERTAINMENT;
            SwitchUIToSelectedContentMode(this.SelectedContentMode, true);//update apo immediately when switching mode is selected
        }

        /// <summary>
        /// Lets the user drag the window by its title label. DragMove needs the left button held
        /// down, which is the case in this handler.
        /// </summary>
        private void LableContentMode_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
