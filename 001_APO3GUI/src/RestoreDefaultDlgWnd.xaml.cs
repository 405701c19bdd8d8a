/*
 * Confirms and performs a reset to defaults for the controllers of three endpoints: speakers,
 * headphones and the internal speaker. The controllers come from the App in the constructor and
 * are fetched again in SetupUI, which also fills the labels with localized strings, so SetupUI
 * should run before each showing. OK first calls App.CleanUpApoGUIRegLocation, then sends
 * apoPutDefault once per distinct registry path. Both OK and Cancel then refresh the App's panel
 * and hide the dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FenvaZa;

namespace APO3GUI
{
    /// <summary>
    /// Interaction logic for RestoreDefaultDlgWnd.xaml
    /// </summary>
    public partial class RestoreDefaultDlgWnd : Window
    {
        private App the_app;
        private RalmedexApoCtrl m_apoCtrlSpeaker;
        private RalmedexApoCtrl m_apoCtrlHeadphone;
        private RalmedexApoCtrl m_apoCtrlIntSpk;

        public RestoreDefaultDlgWnd()
        {
            the_app = (App)App.Current;

            m_apoCtrlSpeaker = the_app.GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS);
            m_apoCtrlHeadphone = the_app.GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES);
            m_apoCtrlIntSpk = the_app.GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_INTERNALSPEAKER);

            InitializeComponent();
        }

        /// <summary>
        /// Re-fetches the controllers so the reset uses whatever the App holds when the dialog is
        /// shown, not at construction. Any of them may come back null, which ButtonOk_Click
        /// handles.
        /// </summary>
        public void SetupUI()
        {
            m_apoCtrlSpeaker = the_app.GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS);
            m_apoCtrlHeadphone = the_app.GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES);
            m_apoCtrlIntSpk = the_app.GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_INTERNALSPEAKER);

            SetupButtonDisplay();
        }

        /// <summary>
        /// Hides rather than closes, keeping this instance for reuse, because
        /// onRestoreDefaultsWndClosed ends the whole app, not just the dialog.
        /// </summary>
        private void BacktoParentWnd()
        {
            the_app.SetPanelUI();
            this.Hide();
        }

        private void SetupButtonDisplay()
        {
            LabelRestoreDefaultDlg.Text = the_app.rm.GetString("RestoreDefaultDlg");
            ButtonOk.Content = the_app.rm.GetString("Ok");
            ButtonCancel.Content = the_app.rm.GetString("Cancel");
        }

        private void RestoreDefaultDlgWndMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        // Yes Button
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            App.CleanUpApoGUIRegLocation();

            // Records that a controller earlier in speaker-then-headphone order exists and was
            // handled. Later endpoints compare their registry path against it so that one shared
            // endpoint is not reset twice.
            bool firstchecked = false;

            if (m_apoCtrlSpeaker != null)
            {
                m_apoCtrlSpeaker.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutDefault, 1);
                firstchecked = true;
            }

            if (m_apoCtrlHeadphone != null)
            {
                // When firstchecked is true here, the speaker controller is non-null, so its
                // registry path can be read.
                if ((!firstchecked) ||
                    (firstchecked && (m_apoCtrlHeadphone.apoEndpoint.RegistryPath != m_apoCtrlSpeaker.apoEndpoint.RegistryPath)))
                {
                    m_apoCtrlHeadphone.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutDefault, 1);
                }
                firstchecked = true;
            }

            if (m_apoCtrlIntSpk != null)
            {

                // firstchecked is false here only when both other controllers are null. Otherwise
                // each branch resets the internal speaker only if its path differs from every
                // existing controller's path. Example: with speakers and headphones on path A and
                // the internal speaker on B, speakers are reset, headphones are skipped and the
                // last branch resets B. If the internal speaker were also on A, no branch matches
                // and it is skipped.
                if (!firstchecked)
                {
                    m_apoCtrlIntSpk.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutDefault, 1);
                }
                else if ((m_apoCtrlHeadphone != null) && (m_apoCtrlSpeaker == null) &&
                          (m_apoCtrlHeadphone.apoEndpoint.RegistryPath != m_apoCtrlIntSpk.apoEndpoint.RegistryPath))
                {
                    m_apoCtrlIntSpk.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutDefault, 1);
                }
                else if ((m_apoCtrlHeadphone == null) && (m_apoCtrlSpeaker != null) &&
                         (m_apoCtrlSpeaker.apoEndpoint.RegistryPath != m_apoCtrlIntSpk.apoEndpoint.RegistryPath))
                {
                    m_apoCtrlIntSpk.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutDefault, 1);
                }
                else if ((m_apoCtrlHeadphone != null) && (m_apoCtrlSpeaker != null) &&
                         (m_apoCtrlHeadphone.apoEndpoint.RegistryPath != m_apoCtrlIntSpk.apoEndpoint.RegistryPath) &&
                         (m_apoCtrlIntSpk.apoEndpoint.RegistryPath != m_apoCtrlSpeaker.apoEndpoint.RegistryPath))
                {
                    m_apoCtrlIntSpk.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutDefault, 1);
                }            
            }            
            BacktoParentWnd();
        }

        /// <summary>
        /// Closing this dialog ends the application through the App.
        /// </summary>
        private void onRestoreDefaultsWndClosed(object sender, EventArgs e)
        {
            the_app.CloseTheApp();
        }

        // No Button
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            BacktoParentWnd();
        }
    }
}
