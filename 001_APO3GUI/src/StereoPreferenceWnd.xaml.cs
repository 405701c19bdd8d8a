/*
 * Lets the user choose one of three stereo modes for the headphone endpoint's controller and shows
 * the choice as highlighted images and labels. The current mode is read from the controller's
 * parameters at construction. SetupUI draws it and records it as the baseline. Each click sends
 * the new mode to the controller at once and redraws. Save keeps the new mode by moving the
 * baseline. Cancel restores the baseline and sends it again. Either way the owning HeadphoneXWnd
 * gets its stereo-mode button refreshed and its blurred backdrop collapsed, and the window hides.
 * Closing the window ends the app.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FenvaZa;

namespace APO3GUI
{
    /// <summary>
    /// Interaction logic for StereoPreferenceWnd.xaml
    /// </summary>
    public partial class StereoPreferenceWnd : Window
    {
        App the_app;
        private RalmedexApoCtrl m_apoCtrl;
        private HeadphoneXWnd parent_wnd;
        /// <summary>
        /// Orange marks the selected mode's label. White is the color of the other labels.
        /// </summary>
        private SolidColorBrush orangeColor = new SolidColorBrush(Color.FromRgb(241, 101, 33));
        private SolidColorBrush yellowColor = new SolidColorBrush(Color.FromRgb(253, 184, 19));
        private SolidColorBrush grayColor = new SolidColorBrush(Color.FromRgb(103, 103, 103));
        private SolidColorBrush whiteColor = new SolidColorBrush(Color.FromRgb(255, 255, 255));

        private BitmapImage BitmapImageSteremodeWide;
        private BitmapImage BitmapImageSteremodeFront;
        private BitmapImage BitmapImageSteremodeTraditional;
        private BitmapImage BitmapImageSteremodeWideSelected;
        private BitmapImage BitmapImageSteremodeFrontSelected;
        private BitmapImage BitmapImageSteremodeTraditionalSelected;
        /// <summary>
        /// The values 0, 1 and 2 are cast directly to and from the controller's integer stereo-mode
        /// parameter and the apoPutStereoMode argument, so their order must match the controller's
        /// numbering.
        /// </summary>
        public enum SupportedStereoMode
        {
            STEREO_MODE_TRADITIONAL,
            STEREO_MODE_FRONT,
            STEREO_MODE_WIDE
        };

        /// <summary>
        /// This is the baseline that Cancel restores. SelectedStereoMode is the mode currently
        /// shown and already sent to the controller.
        /// </summary>
        public StereoPreferenceWnd.SupportedStereoMode PreviousSelectedStereoMode;
        public StereoPreferenceWnd.SupportedStereoMode SelectedStereoMode;

        public StereoPreferenceWnd()
        {
            the_app = (App)App.Current;
            m_apoCtrl = the_app.GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES);

            parent_wnd = (HeadphoneXWnd)this.Owner;

            BitmapImageSteremodeWide = new BitmapImage(new Uri("ui_images/ralmedex_stereo-pref_wide_white_outline_72.png", UriKind.Relative));
            BitmapImageSteremodeFront = new BitmapImage(new Uri("ui_images/ralmedex_stereo-pref_infront_white_outline_72.png", UriKind.Relative));
            BitmapImageSteremodeTraditional = new BitmapImage(new Uri("ui_images/ralmedex_stereo-pref_traditional_white_outline_72.png", UriKind.Relative));
            BitmapImageSteremodeWideSelected = new BitmapImage(new Uri("ui_images/ralmedex_stereo-pref_wide_orange_fill_72.png", UriKind.Relative));
            BitmapImageSteremodeFrontSelected = new BitmapImage(new Uri("ui_images/ralmedex_stereo-pref_infront_orange_fill_72.png", UriKind.Relative));
            BitmapImageSteremodeTraditionalSelected = new BitmapImage(new Uri("ui_images/ralmedex_stereo-pref_traditional_orange_fill_72.png", UriKind.Relative));

            // Reads the mode before InitializeComponent, so no control is touched yet. The images
            // and highlights are applied later by SetupUI.
            UpdateCurrentStereoModefromApo(false);
            PreviousSelectedStereoMode = SelectedStereoMode;

            InitializeComponent();
        }

        public void SetupUI()
        {
            m_apoCtrl = the_app.GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES);
            SetupButtonDisplay();
            // Makes the mode shown at opening the baseline that a later Cancel returns to.
            PreviousSelectedStereoMode = SelectedStereoMode;
            SwitchToSelectedStereoMode(false);
        }

        /// <summary>
        /// apoGetParams refreshes apoParams, and the stereo-mode entry of that array becomes
        /// SelectedStereoMode. With set true, the same mode is written back to the controller. With
        /// no headphone controller, SelectedStereoMode is left unchanged, which is
        /// STEREO_MODE_TRADITIONAL (0) on first construction. A value outside 0 to 2 still casts,
        /// but it matches no case in SwitchToSelectedStereoMode, so no option is highlighted.
        /// </summary>
        public void UpdateCurrentStereoModefromApo(bool set = false)
        {
            m_apoCtrl = the_app.GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES);
            if (m_apoCtrl != null)
            {
                m_apoCtrl.ApoCommand(RalmedexApoCtrl.EApoCommand.apoGetParams, 0);
                SelectedStereoMode = (StereoPreferenceWnd.SupportedStereoMode)(int)m_apoCtrl.apoParams[(int)RalmedexApoCtrl.ParamId.RALMEDEX_APO_STEREO_MODE_ID];
                if(set)
                {
                    m_apoCtrl.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutStereoMode, (int)SelectedStereoMode);
                }
            }
        }

        private void onStereoPrefWndClosed(object sender, EventArgs e)
        {
            the_app.CloseTheApp();
        }

        private void SetupButtonDisplay()
        {
            LabelStereoPrefTitle.Text = the_app.rm.GetString("StereoPreference");

            LabelStereoModeWide.Text = the_app.rm.GetString("StereoWide");
            LabelStereoModeFront.Text = the_app.rm.GetString("StereoInFront");
            LabelStereoModeTraditional.Text = the_app.rm.GetString("StereoTraditional");
            LabelStereoModeTraditional.Text = the_app.rm.GetString("StereoTraditional");

            LabelStereoPrefDesc.Text = the_app.rm.GetString("StereoPrefDesc");
            LabelStereoPrefWideDesc.Text = the_app.rm.GetString("StereoPrefWideDesc");
            LabelStereoPrefInfrontDesc.Text = the_app.rm.GetString("StereoPrefInfrontDesc");
            LabelStereoPrefTraditionalDesc.Text = the_app.rm.GetString("StereoPrefTraditionalDesc");

            ButtonSave.Content = the_app.rm.GetString("Save");
            ButtonCancel.Content = the_app.rm.GetString("Cancel");
        }

        /// <summary>
        /// Resets all three options to white outline images and white labels, then highlights only
        /// the selected one. Passing updateApo false redraws without sending to the controller, as
        /// SetupUI needs.
        /// </summary>
        private void SwitchToSelectedStereoMode(bool updateApo)
        {
            ImageStereoModeWide.Source = BitmapImageSteremodeWide;
            ImageStereoModeFront.Source = BitmapImageSteremodeFront;
            ImageStereoModeTraditional.Source = BitmapImageSteremodeTraditional;
            LabelStereoModeWide.Foreground = whiteColor;
            LabelStereoModeFront.Foreground = whiteColor;
            LabelStereoModeTraditional.Foreground = whiteColor;

            switch (SelectedStereoMode)
            {
                case StereoPreferenceWnd.SupportedStereoMode.STEREO_MODE_WIDE:
                    ImageStereoModeWide.Source = BitmapImageSteremodeWideSelected;
                    LabelStereoModeWide.Foreground = orangeColor;
                    if(updateApo && m_apoCtrl !=null)
                    {
                        m_apoCtrl.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutStereoMode, (int)StereoPreferenceWnd.SupportedStereoMode.STEREO_MODE_WIDE);
                    }
                    break;
                case StereoPreferenceWnd.SupportedStereoMode.STEREO_MODE_FRONT:
                    ImageStereoModeFront.Source = BitmapImageSteremodeFrontSelected;
                    LabelStereoModeFront.Foreground = orangeColor;
                    if(updateApo && m_apoCtrl !=null)
                    {
                        m_apoCtrl.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutStereoMode, (int)StereoPreferenceWnd.SupportedStereoMode.STEREO_MODE_FRONT);
                    }
                 
                    break;
                case StereoPreferenceWnd.SupportedStereoMode.STEREO_MODE_TRADITIONAL:
                    ImageStereoModeTraditional.Source = BitmapImageSteremodeTraditionalSelected;
                    LabelStereoModeTraditional.Foreground = orangeColor;
                    if(updateApo && m_apoCtrl !=null)
                    {
                        m_apoCtrl.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutStereoMode, (int)StereoPreferenceWnd.SupportedStereoMode.STEREO_MODE_TRADITIONAL);
                    }
                    break;
            }

            // Owner is read again here rather than taken from the field, and the owner then
            // refreshes its stereo-mode button to match the selection.
            parent_wnd = (HeadphoneXWnd)Owner;
            //Update the corresponding button option
            if (parent_wnd != null)
            {
                parent_wnd.SetupStereoModeButton();
            }
        }

        /// <summary>
        /// Collapses the owner's blurred backdrop and hides rather than closes, keeping the
        /// instance for SetupUI to reuse, because onStereoPrefWndClosed ends the app.
        /// </summary>
        private void BacktoParentWnd()
        {
            parent_wnd = (HeadphoneXWnd)Owner;
            //Update the background to non-darkened version
            if (parent_wnd != null)
            {
                parent_wnd.Background_MainBlurry.Visibility = Visibility.Collapsed;
            }
            this.InvalidateVisual();
            this.Hide();
        }

        //Save Button
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // Mode clicks have already been sent to the controller, so saving only moves the
            // baseline.
            PreviousSelectedStereoMode = SelectedStereoMode;

            BacktoParentWnd();
        }

        //Cancel Button
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Reverts to the baseline and sends it again. Example: the window opens on FRONT, the
            // user clicks WIDE and WIDE is sent, then Cancel sets FRONT and sends FRONT.
            SelectedStereoMode = PreviousSelectedStereoMode;
            SwitchToSelectedStereoMode(true);

            BacktoParentWnd();
        }

        /// <summary>
        /// Each option click applies its mode to the headphone controller immediately as a live
        /// preview. Only Cancel undoes it.
        /// </summary>
        private void StereoModeWide_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SelectedStereoMode = StereoPreferenceWnd.SupportedStereoMode.STEREO_MODE_WIDE;
            SwitchToSelectedStereoMode(true);
        }

        private void StereoModeTraditional_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SelectedStereoMode = StereoPreferenceWnd.SupportedStereoMode.STEREO_MODE_TRADITIONAL;
            SwitchToSelectedStereoMode(true);
        }

        private void StereoModeFront_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SelectedStereoMode = StereoPreferenceWnd.SupportedStereoMode.STEREO_MODE_FRONT;
            SwitchToSelectedStereoMode(true);
        }

        /// <summary>
        /// Lets the user drag the window by its title label. DragMove needs the left button held
        /// down, which this event ensures.
        /// </summary>
        private void LabelStereoPrefTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
