/*
 * Lets the user tune three tone bands (bass, voice and treble) for one audio endpoint, then keep
 * or roll back the changes. Each slider move is sent to the endpoint's APO control at once, while
 * Previous_ToneCtrlBandGains holds the snapshot that Cancel writes back. SetupUI binds the window
 * to an endpoint, sets the localized labels and loads the sliders from the APO. Save and Cancel
 * end by hiding the window rather than closing it, since closing shuts down the app, and Reset
 * reloads the window in place.
 */
using System;
using System.Windows.Input;

namespace APO3GUI
{
    public partial class AdvancedLevelsWnd
    {
        /// <summary>
        /// The gains are read from the APO before the controls exist. The slider handlers are
        /// attached only after InitializeComponent, so values set while the controls are built send
        /// nothing to the APO.
        /// </summary>
        public AdvancedLevelsWnd(FenvaZa.RalmedexApoCtrl.RalmedexDeviceEndpointType type)
        {
            the_app = (App)(System.Windows.Application.Current);
            m_apoCtrl = the_app.GetApoCtrl(type);
            parent_wnd = (StudioSoundWnd)Owner;
            Current_ToneCtrlBandGains = new int[TONECTRL_TOTAL_BANDS];
            Previous_ToneCtrlBandGains = new int[TONECTRL_TOTAL_BANDS];
            InitToneCtrlGains();
            InitializeComponent();
            BassSliderBar.ValueChanged += BassGain_ValueChanged;
            VoiceSliderBar.ValueChanged += VoiceGain_ValueChanged;
            TrebleSliderBar.ValueChanged += TrebleGain_ValueChanged;

            m_DevEpType = type;
        }

        /// <summary>
        /// Returns the endpoint type given to the constructor or to the latest SetupUI call.
        /// </summary>
        public FenvaZa.RalmedexApoCtrl.RalmedexDeviceEndpointType getDeviceEpType()
        {
            return m_DevEpType;
        }

        #region UI
        public void SetupUI(FenvaZa.RalmedexApoCtrl.RalmedexDeviceEndpointType type)
        {
            // Rebinding the APO control here lets one window instance serve a different endpoint
            // each time it is shown.
            m_apoCtrl = the_app.GetApoCtrl(type);
            m_DevEpType = type;
            SetupButtonDisplay();
            UpdateToneControlGains();
        }
        #endregion

        #region private member functions
        /// <summary>
        /// Values are read from apoParams after the three get commands. If there is no APO control,
        /// the arrays keep their previous contents. The slider labelled Voice maps to clarity, and
        /// Treble maps to definition.
        /// </summary>
        private void GetToneCtrlValueFromApo()
        {
            if (m_apoCtrl != null)
            {
                m_apoCtrl.ApoCommand(FenvaZa.RalmedexApoCtrl.EApoCommand.apoGetBass, 0);
                m_apoCtrl.ApoCommand(FenvaZa.RalmedexApoCtrl.EApoCommand.apoGetDefinition, 0);
                m_apoCtrl.ApoCommand(FenvaZa.RalmedexApoCtrl.EApoCommand.apoGetClarity, 0);
                Current_ToneCtrlBandGains[0] = (int)m_apoCtrl.apoParams[(int)FenvaZa.RalmedexApoCtrl.ParamId.RALMEDEX_APO_BASS];
                Current_ToneCtrlBandGains[1] = (int)m_apoCtrl.apoParams[(int)FenvaZa.RalmedexApoCtrl.ParamId.RALMEDEX_APO_CLARITY];
                Current_ToneCtrlBandGains[2] = (int)m_apoCtrl.apoParams[(int)FenvaZa.RalmedexApoCtrl.ParamId.RALMEDEX_APO_DEFINITION];
            }
        }

        private void SetToneCtrlValueToApo()
        {
            if (m_apoCtrl != null)
            {
                m_apoCtrl.ApoCommand(FenvaZa.RalmedexApoCtrl.EApoCommand.apoPutBass, Current_ToneCtrlBandGains[0]);
                m_apoCtrl.ApoCommand(FenvaZa.RalmedexApoCtrl.EApoCommand.apoPutClarity, Current_ToneCtrlBandGains[1]);
                m_apoCtrl.ApoCommand(FenvaZa.RalmedexApoCtrl.EApoCommand.apoPutDefinition, Current_ToneCtrlBandGains[2]);
            }
        }

        #region UI
        private void SetupButtonDisplay()
        {
            LabelAdvancedLevels.Text = the_app.rm.GetString("AdvancedLevels");
            ButtonSave.Content = the_app.rm.GetString("Save");
            ButtonCancel.Content = the_app.rm.GetString("Cancel");
            ButtonReset.Content = the_app.rm.GetString("Reset");
            Label_Bass.Text = the_app.rm.GetString("Bass");
            Label_Voice.Text = the_app.rm.GetString("Voice");
            Label_Treble.Text = the_app.rm.GetString("Treble");
        }

        /// <summary>
        /// Setting a slider's Value raises ValueChanged only when the value differs. The handler
        /// then writes the slider's value, as coerced into its range, back to Current and to the
        /// APO. The snapshot is copied afterwards, so Previous matches what the sliders show.
        /// </summary>
        private void UpdateToneControlGains()
        {
            GetToneCtrlValueFromApo();
            BassSliderBar.Value = Current_ToneCtrlBandGains[0];
            VoiceSliderBar.Value = Current_ToneCtrlBandGains[1];
            TrebleSliderBar.Value = Current_ToneCtrlBandGains[2];
            for (int i = 0; i < TONECTRL_TOTAL_BANDS; i++)
            {
                Previous_ToneCtrlBandGains[i] = Current_ToneCtrlBandGains[i];
            }
        }

        private void InitToneCtrlGains()
        {
            GetToneCtrlValueFromApo();
            for (int i = 0; i < TONECTRL_TOTAL_BANDS; i++)
            {
                Previous_ToneCtrlBandGains[i] = Current_ToneCtrlBandGains[i];
            }
        }

        private void BacktoParentWnd()
        {
            // Owner is read again here, so an owner assigned after construction is still found.
            // Without an owner, the window just hides.
            parent_wnd = (StudioSoundWnd)Owner;
            if (parent_wnd != null)
            {
                // The SPEAKERS role returns the parent to the internal-speaker view, and every
                // other endpoint type to the external-speaker view.
                parent_wnd.SetupUI(parent_wnd.m_bIsHideTopButtons, m_DevEpType == FenvaZa.RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS ? FenvaZa.RalmedexApoCtrl.OutType.otInternal : FenvaZa.RalmedexApoCtrl.OutType.otExternal);
            }
            // The window is hidden rather than closed, because onAdvancedLevelsWndClosed shuts
            // down the app.
            Hide();
        }
        #endregion

        #region add UI event here
        private void ButtonSave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The gains were already sent to the APO as the sliders moved, so saving only moves
            // the snapshot forward.
            for (int i = 0; i < TONECTRL_TOTAL_BANDS; i++)
            {
                Previous_ToneCtrlBandGains[i] = Current_ToneCtrlBandGains[i];
            }

            BacktoParentWnd();
        }

        private void ButtonCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            for (int i = 0; i < TONECTRL_TOTAL_BANDS; i++)
            {
                Current_ToneCtrlBandGains[i] = Previous_ToneCtrlBandGains[i];
            }
            // Writes the restored gains back to the APO, undoing every slider change since the
            // last save, reset or reload.
            SetToneCtrlValueToApo();

            BacktoParentWnd();
        }

        private void ButtonReset_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Firstly reset to default value
            if (m_apoCtrl != null)
            {
                m_apoCtrl.ApoCommand(FenvaZa.RalmedexApoCtrl.EApoCommand.apoPutAdvLevelsDefault, 1);
            }
            // Init will get the default values
            GetToneCtrlValueFromApo();
            for (int i = 0; i < TONECTRL_TOTAL_BANDS; i++)
            {
                Previous_ToneCtrlBandGains[i] = Current_ToneCtrlBandGains[i];
            }

            // SetupUI reads the defaults again and moves the sliders to them, which also replaces
            // the snapshot taken just above.
            SetupUI(m_DevEpType);
        }

        private void BassGain_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            System.Windows.Controls.Slider slider = sender as System.Windows.Controls.Slider;
            // The cast truncates toward zero, so a slider value of 3.7 is stored and sent as 3,
            // and -2.5 as -2.
            Current_ToneCtrlBandGains[0] = (int)slider.Value;
            if (m_apoCtrl != null)
            {
                m_apoCtrl.ApoCommand(FenvaZa.RalmedexApoCtrl.EApoCommand.apoPutBass, (int)slider.Value);
            }
        }

        private void onAdvancedLevelsWndClosed(object sender, EventArgs e)
        {
            // App shutdown.
            the_app.CloseTheApp();
        }

        private void VoiceGain_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            System.Windows.Controls.Slider slider = sender as System.Windows.Controls.Slider;
            Current_ToneCtrlBandGains[1] = (int)slider.Value;
            if (m_apoCtrl != null)
            {
                m_apoCtrl.ApoCommand(FenvaZa.RalmedexApoCtrl.EApoCommand.apoPutClarity, (int)slider.Value);
            }
        }

        private void TrebleGain_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            System.Windows.Controls.Slider slider = sender as System.Windows.Controls.Slider;
            Current_ToneCtrlBandGains[2] = (int)slider.Value;
            if (m_apoCtrl != null)
            {
                m_apoCtrl.ApoCommand(FenvaZa.RalmedexApoCtrl.EApoCommand.apoPutDefinition, (int)slider.Value);
            }
        }

        private void LabelAdvancedLevels_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        #endregion
        #endregion

        #region const
        /// <summary>
        /// Length of both gain arrays. Index 0 is bass, 1 is clarity (Voice slider) and 2 is
        /// definition (Treble slider).
        /// </summary>
        private const int TONECTRL_TOTAL_BANDS = 3;
        #endregion

        #region public member variables
        /// <summary>
        /// Current holds the gains last read from or written to the APO. Previous is the snapshot
        /// that Cancel restores.
        /// </summary>
        public int[] Current_ToneCtrlBandGains;
        public int[] Previous_ToneCtrlBandGains;
        #endregion

        #region private member variables
        private App the_app;
        private StudioSoundWnd parent_wnd;
        private FenvaZa.RalmedexApoCtrl m_apoCtrl;
        private FenvaZa.RalmedexApoCtrl.RalmedexDeviceEndpointType m_DevEpType;
        #endregion

    }   // class AdvancedLevelsWnd
}
