using System.Windows;

using FenvaZa;

namespace APO3GUI
{
    /// <summary>
    /// What the other version's windows (HeadphoneXWnd, StudioSoundWnd, RALMEDEXAudioOffWnd and
    /// their dialogs) call on App. Their APO side is FenvaZa's RalmedexApoProcessor, which holds
    /// most of these members under the same names. App_Startup opens none of these windows.
    /// </summary>
    public sealed partial class App
    {
        private HeadphoneXWnd headphoneXPanel;
        private StudioSoundWnd studioSoundPanel;
        private RALMEDEXAudioOffWnd ralmedexAudioOffPanel;
        private Window shownPanel;
        private RalmedexApoProcessor apoProcessor;

        public StudioSoundWnd StudioSoundPanel
        {
            get { return studioSoundPanel; }
        }

        /// <summary>
        /// The panel the windows ask for before SetPanelUI: the processor's own m_targetPanel.
        /// </summary>
        public Constants.PanelId m_targetPanel
        {
            get { return Processor.m_targetPanel; }
            set { Processor.m_targetPanel = value; }
        }

        private delegate void DispatchSwitchPanelDelegate(Constants.PanelId panel, RalmedexApoCtrl.OutType outType);

        /// <summary>
        /// Started the first time a window needs it: App_StartUp reads the endpoints and hands the
        /// processor OnSetupUI, where its panel decisions come from then on.
        /// </summary>
        private RalmedexApoProcessor Processor
        {
            get
            {
                if (apoProcessor == null)
                {
                    apoProcessor = RalmedexApoProcessor.GetRalmedexApoProcessorInstance();
                    apoProcessor.App_StartUp(OnSetupUI);
                }
                return apoProcessor;
            }
        }

        /// <summary>
        /// SetUI as the other version's windows mean it (App's SetUI is the docking switch): the
        /// processor decides the panel and sends it to OnSetupUI.
        /// </summary>
        public void SetPanelUI()
        {
            Processor.SetUI();
        }

        /// <summary>
        /// The processor calls this on the caller's thread, device changes on a worker thread, so
        /// the panel is switched through the dispatcher. NONE, SPK_CHANGE and errors show nothing.
        /// </summary>
        private void OnSetupUI(Constants.C_SetupUI SObj)
        {
            Dispatcher.BeginInvoke(new DispatchSwitchPanelDelegate(this.SwitchPanel), new object[] { SObj.Param_PanelId, SObj.Param_OutType });
        }

        public RalmedexApoCtrl GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType nType)
        {
            return Processor.GetApoCtrl(nType);
        }

        public static bool DisableExtSpkIcon
        {
            get { return RalmedexApoProcessor.DisableExtSpkIcon; }
        }

        public void DispatchSpeakerChangeFromHeadphoneSelectionPanel(int speaker_change, string reg_path)
        {
            Processor.DispatchSpeakerChangeFromHeadphoneSelectionPanel(speaker_change, reg_path);
        }

        public static void CleanUpApoGUIRegLocation()
        {
            RalmedexApoProcessor.GetRalmedexApoProcessorInstance().CleanUpApoGUIRegLocation();
        }

        /// <summary>
        /// Shows the window of the panel, made the first time, where the last one shown was, and
        /// hides that one. For SPEAKERS the output type picks the endpoint in StudioSoundWnd.SetupUI.
        /// Any other panel id shows nothing. iPanel keeps the panel for the About window.
        /// </summary>
        public void SwitchPanel(Constants.PanelId panel, RalmedexApoCtrl.OutType outType)
        {
            Window shown;
            switch (panel)
            {
                case Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_HEADPHONES:
                    if (headphoneXPanel == null)
                        headphoneXPanel = new HeadphoneXWnd();
                    headphoneXPanel.SetupUI(headphoneXPanel.m_bIsHideTopButtons);
                    shown = headphoneXPanel;
                    break;
                case Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS:
                    if (studioSoundPanel == null)
                        studioSoundPanel = new StudioSoundWnd();
                    studioSoundPanel.SetupUI(studioSoundPanel.m_bIsHideTopButtons, outType);
                    shown = studioSoundPanel;
                    break;
                case Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_OFF:
                    if (ralmedexAudioOffPanel == null)
                        ralmedexAudioOffPanel = new RALMEDEXAudioOffWnd();
                    ralmedexAudioOffPanel.SetupUI();
                    shown = ralmedexAudioOffPanel;
                    break;
                default:
                    return;
            }

            if (shownPanel != null && shownPanel != shown)
            {
                shown.Left = shownPanel.Left;
                shown.Top = shownPanel.Top;
                shownPanel.Hide();
            }
            shownPanel = shown;
            iPanel = (int)panel;
            SetTaskBarAppEnableStatus(true);
            shown.Show();
        }

        /// <summary>
        /// Puts the panels in the taskbar and ALT+TAB, or takes them out while the app sits in the
        /// tray.
        /// </summary>
        public void SetTaskBarAppEnableStatus(bool enable)
        {
            foreach (Window w in new Window[] { headphoneXPanel, studioSoundPanel, ralmedexAudioOffPanel })
            {
                if (w != null)
                    w.ShowInTaskbar = enable;
            }
        }

        /// <summary>
        /// Minimizes every window of the app that is on screen; hidden ones stay as they are.
        /// </summary>
        public void MinimizeAllWindow()
        {
            foreach (Window w in Windows)
            {
                if (w.IsVisible)
                    w.WindowState = WindowState.Minimized;
            }
        }
    }
}
