/*
 * Shows the screen for when the audio effect is turned off. It holds controllers for three
 * endpoints: speakers, headphones and internal speaker. The power button turns the effect back on
 * and then asks the app to switch panels. The window also has a settings menu with an About entry,
 * hover colours for that entry, dragging, minimize and close. SetupUI must be called before the
 * window is shown. It fetches the three controllers again and sets the localized text.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using static FenvaZa.RalmedexApoCtrl;

namespace APO3GUI
{
    /// <summary>
    /// Interaction logic for RALMEDEXAudioOffWnd.xaml
    /// </summary>
    public partial class RALMEDEXAudioOffWnd : Window
    {
        private App the_app;
        private FenvaZa.RalmedexApoCtrl m_apoCtrlSpeaker;
        private FenvaZa.RalmedexApoCtrl m_apoCtrlHeadphone;
        private FenvaZa.RalmedexApoCtrl m_apoCtrlIntSpk;
        /// <summary>
        /// Created once in the constructor and reused each time About is opened.
        /// </summary>
        private AboutRALMEDEXAudioWnd AboutRALMEDEXAudioPanel;        
        /// <summary>
        /// Hover colours for the About menu entry: darker while the mouse is over it, lighter
        /// otherwise.
        /// </summary>
        private SolidColorBrush darkGrayColor;
        private SolidColorBrush lightGrayColor;

        public RALMEDEXAudioOffWnd()
        {
            darkGrayColor = new SolidColorBrush(Color.FromRgb(180, 180, 180));
            lightGrayColor = new SolidColorBrush(Color.FromRgb(224, 224, 224));
            // Initialize logic
            the_app = (Application.Current as App);
            m_apoCtrlSpeaker = the_app.GetApoCtrl(RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS);
            m_apoCtrlHeadphone = the_app.GetApoCtrl(RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES);
            m_apoCtrlIntSpk = the_app.GetApoCtrl(RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_INTERNALSPEAKER);

            AboutRALMEDEXAudioPanel = new AboutRALMEDEXAudioWnd();
            InitializeComponent();
        }

        private void onRALMEDEXAudioOffClosed(object sender, EventArgs e)
        {
            the_app.CloseTheApp();
        }

        public void SetupUI()
        {
            // basic settings
            CanvasSettingMenu.Visibility = Visibility.Hidden;
            ImageRALMEDEXAudioOffArrow.Visibility = Visibility.Visible;
            SetupButtonDisplay();
            // The controllers are fetched again so the buttons act on whatever the app returns
            // now, not only on the ones fetched at construction. Any of them may be null.
            m_apoCtrlSpeaker = the_app.GetApoCtrl(RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS);
            m_apoCtrlHeadphone = the_app.GetApoCtrl(RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES);
            m_apoCtrlIntSpk = the_app.GetApoCtrl(RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_INTERNALSPEAKER);
        }
        private void SetupButtonDisplay()
        {
            LabelRALMEDEXAudioTitle.Text = the_app.rm.GetString("RALMEDEXAudio");
            LabelRALMEDEXAudioOff.Text = the_app.rm.GetString("ImmersiveAudioClarity");
            LabelRALMEDEXAudioDesc.Text = the_app.rm.GetString("AboutRALMEDEXAudioDesc");
            LabelRALMEDEXAudioOnDesc.Text = the_app.rm.GetString("RALMEDEXAudioOffDesc");
            LabelMenuAboutRALMEDEXAudio.Text = the_app.rm.GetString("AboutRALMEDEXAudio");
        }
        private void Settings_MouseUp(object sender, MouseButtonEventArgs e)
        {
            CanvasSettingMenu.Visibility = Visibility.Visible;
        }

        private void AboutRALMEDEXAudio_MouseUp(object sender, MouseButtonEventArgs e)
        {
            CanvasSettingMenu.Visibility = Visibility.Hidden;

            // The panel takes this window's title and is placed 112 px right and 30 px down from
            // this window's top-left corner. It then opens as a modal dialog owned by this window.
            AboutRALMEDEXAudioPanel.Title = this.Title;
            AboutRALMEDEXAudioPanel.Show();
            AboutRALMEDEXAudioPanel.Hide();
            AboutRALMEDEXAudioPanel.Left = Left + 112;
            AboutRALMEDEXAudioPanel.Top = Top + 30;
            AboutRALMEDEXAudioPanel.Owner = this;
            AboutRALMEDEXAudioPanel.SetupUI();
            ImageRALMEDEXAudioOffArrow.Visibility = Visibility.Hidden;
            AboutRALMEDEXAudioPanel.ShowDialog();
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
        /// A click anywhere outside the settings menu closes it.
        /// </summary>
        private void layoutMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (CanvasSettingMenu.IsMouseOver == false)
            {
                CanvasSettingMenu.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Only the first endpoint that is the default gets enabled, checked in the order speakers,
        /// headphones, internal speaker. If none is the default, every controller that is present
        /// is enabled. Either way the app then refreshes which panel is shown.
        /// </summary>
        private void Power_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (m_apoCtrlSpeaker != null && m_apoCtrlSpeaker.IsDefaultEndpoint())
                m_apoCtrlSpeaker.ApoCommand(EApoCommand.apoPutEnable,
                    1);
            else if (m_apoCtrlHeadphone != null && m_apoCtrlHeadphone.IsDefaultEndpoint())
                m_apoCtrlHeadphone.ApoCommand(EApoCommand.apoPutEnable,
                    1);
            else if (m_apoCtrlIntSpk != null && m_apoCtrlIntSpk.IsDefaultEndpoint())
                m_apoCtrlIntSpk.ApoCommand(EApoCommand.apoPutEnable,
                    1);
            else
            {
                if (m_apoCtrlIntSpk != null)
                    m_apoCtrlIntSpk.ApoCommand(EApoCommand.apoPutEnable,
                        1);
                if (m_apoCtrlHeadphone != null)
                    m_apoCtrlHeadphone.ApoCommand(EApoCommand.apoPutEnable,
                        1); 
                if (m_apoCtrlSpeaker != null)
                    m_apoCtrlSpeaker.ApoCommand(EApoCommand.apoPutEnable,
                        1);                 
            }
            the_app.SetPanelUI();
        }

        /// <summary>
        /// Dragging is skipped over the settings and power buttons, because DragMove would swallow
        /// the clicks those buttons need.
        /// </summary>
        private void RALMEDEXAudioOffWndMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!Button_Settings.IsMouseOver && !Button_Power.IsMouseOver)
            {
                DragMove();
            }
        }

        /// <summary>
        /// In taskbar-icon mode the window is only hidden and removed from the taskbar. Otherwise
        /// the app exits. Handled stops the mouse-up from reaching the parent elements.
        /// </summary>
        private void x_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (App.ShowTaskbarIcon)
            {
                ShowInTaskbar = false;
                the_app.SetTaskBarAppEnableStatus(false);
                Hide();
            }
            else
            {
                Close();
                the_app.CloseTheApp();
            }
            e.Handled = true;
        }

        private void min_MouseUp(object sender, MouseButtonEventArgs e)
        {
            the_app.MinimizeAllWindow();
        }
    }
}
