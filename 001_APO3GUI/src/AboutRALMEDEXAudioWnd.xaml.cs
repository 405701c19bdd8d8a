/*
 * Shows the About window with localized title, description and version text, and returns to the
 * panel that opened it. SetupUI must be called to fill the texts, since the constructor only binds
 * the app and builds the controls. Close hides the window and switches the app back to the
 * remembered panel.
 */
using System;
using System.Windows.Input;
using System.Windows.Navigation;

namespace APO3GUI
{
    public partial class AboutRALMEDEXAudioWnd
    {
        public AboutRALMEDEXAudioWnd()
        {
            the_app = (App)(System.Windows.Application.Current);
            InitializeComponent();
        }

        public void SetupUI()
        {
            SetupButtonDisplay();
        }

        /// <summary>
        /// For the speakers panel, the output type is chosen by matching the current speaker label
        /// against the localized speaker names. If neither name matches, no panel switch happens,
        /// but the window still hides. Any other panel is switched with otCount.
        /// </summary>
        private void BacktoParentWnd()
        {
            if (the_app.StudioSoundPanel != null && (FenvaZa.Constants.PanelId)the_app.iPanel == FenvaZa.Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS)
            {
                if (the_app.StudioSoundPanel.LabelSpeakerType.Text.Contains(the_app.rm.GetString("ExternalSpeakers")))
                    the_app.SwitchPanel((FenvaZa.Constants.PanelId)the_app.iPanel, FenvaZa.RalmedexApoCtrl.OutType.otExternal);
                else if (the_app.StudioSoundPanel.LabelSpeakerType.Text.Contains(the_app.rm.GetString("InternalSpeaker")))
                    the_app.SwitchPanel((FenvaZa.Constants.PanelId)the_app.iPanel, FenvaZa.RalmedexApoCtrl.OutType.otInternal);
            }
            else
            {
                the_app.SwitchPanel((FenvaZa.Constants.PanelId)the_app.iPanel, FenvaZa.RalmedexApoCtrl.OutType.otCount);
            }
            // The window is hidden rather than closed, because onAboutRALMEDEXAudioWndClosed shuts
            // down the whole app.
            Hide();
        }

        private void onAboutRALMEDEXAudioWndClosed(object sender, EventArgs e)
        {
            // App shutdown.
            the_app.CloseTheApp();
        }

        #region UI
        private void SetupButtonDisplay()
        {
            LabelAboutRALMEDEXAudio.Text = the_app.rm.GetString("AboutRALMEDEXAudio");
            ButtonClose.Content = the_app.rm.GetString("Close");
            LabelAboutRALMEDEXAudioDesc.Text = the_app.rm.GetString("AboutRALMEDEXAudioDesc");
            // The GUI version comes from App.AssemblyVersion, joined to the localized product name
            // by one space.
            LabelDTSGUIVersion.Text = the_app.rm.GetString("RALMEDEXAudio") + @" " + App.AssemblyVersion;
            LabelDTSAPOVersion.Text = @"";
        }

        private void ButtonClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            BacktoParentWnd();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void TextAbout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        #endregion

        #region member variables
        private App the_app;
        #endregion
    }
}
