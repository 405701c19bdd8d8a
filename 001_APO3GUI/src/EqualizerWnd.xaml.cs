/*
 * Edits a five-band graphic equalizer for one audio endpoint and pushes each change to that
 * endpoint's controller at once, so the sliders change the sound live. Gains are held in
 * Current_GEQBandGains in slider units; the controller's values are ten times larger, so values
 * are divided by 10 on read and multiplied by 10 on write. Previous_GEQBandGains is the snapshot
 * that Cancel restores. SetupUI reloads the gains from the controller and takes a new snapshot.
 * Save keeps the live values, Cancel writes the snapshot back, and Reset sets every band to zero.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using static FenvaZa.RalmedexApoCtrl;

namespace APO3GUI
{
    /// <summary>
    /// Interaction logic for EqualizerWnd.xaml
    /// </summary>
    public partial class EqualizerWnd : Window
    {
        private App the_app;
        private FenvaZa.RalmedexApoCtrl m_apoCtrl;
        /// <summary>
        /// Endpoint this window edits; it picks the controller and, on leaving, whether the parent
        /// window shows internal or external output.
        /// </summary>
        private RalmedexDeviceEndpointType m_DevEpType;
        private StudioSoundWnd parent_wnd;
        private const int GEQ_TOTAL_BANDS = 5;

        /// <summary>
        /// One entry per band, lowest band first, in slider units; it tracks the sliders as they
        /// move.
        /// </summary>
        public int[] Current_GEQBandGains;
        /// <summary>
        /// Snapshot taken by SetupUI, InitGEQGains and Save; Cancel copies it back to the
        /// controller.
        /// </summary>
        public int[] Previous_GEQBandGains;

        public EqualizerWnd(RalmedexDeviceEndpointType type)
        {
            // Initialize logic
            the_app = (Application.Current as App);
            m_apoCtrl = the_app.GetApoCtrl(type);
            parent_wnd = (StudioSoundWnd)Owner;
            Current_GEQBandGains = new int[GEQ_TOTAL_BANDS];
            Previous_GEQBandGains = new int[GEQ_TOTAL_BANDS];
            // Runs before InitializeComponent, so it only fills the arrays; the sliders do not
            // exist yet.
            InitGEQGains();

            InitializeComponent();
            // The handlers are attached after InitializeComponent, so slider values set while the
            // XAML loads do not send commands to the controller.
            GeqSliderBar_100Hz.ValueChanged += new RoutedPropertyChangedEventHandler<double>(GEQ_100Hz_ValueChanged);
            GeqSliderBar_300Hz.ValueChanged += new RoutedPropertyChangedEventHandler<double>(GEQ_300Hz_ValueChanged);
            GeqSliderBar_1KHz.ValueChanged += new RoutedPropertyChangedEventHandler<double>(GEQ_1KHz_ValueChanged);
            GeqSliderBar_3KHz.ValueChanged += new RoutedPropertyChangedEventHandler<double>(GEQ_3KHz_ValueChanged);
            GeqSliderBar_10KHz.ValueChanged += new RoutedPropertyChangedEventHandler<double>(GEQ_10KHz_ValueChanged);
            m_DevEpType = type;
        }

        public RalmedexDeviceEndpointType getDeviceEpType()
        {
            return m_DevEpType;
        }

        /// <summary>
        /// Must be called before the window is shown, and again whenever the endpoint changes. It
        /// fetches the controller for the new endpoint and reads its gains.
        /// </summary>
        public void SetupUI(RalmedexDeviceEndpointType type)
        {
            m_apoCtrl = the_app.GetApoCtrl(type);
            m_DevEpType = type;
            SetupButtonDisplay();
            // Setting the sliders here raises their ValueChanged handlers, so each value read is
            // also written straight back to the controller.
            UpdateGEQBandGains();
            // Takes the snapshot after loading, so Cancel returns to the state the window opened
            // with.
            for (int i = 0; i < GEQ_TOTAL_BANDS; i++)
            {
                Previous_GEQBandGains[i] = Current_GEQBandGains[i];
            }
        }
        private void SetupButtonDisplay()
        {
            LabelEqTitle.Text = the_app.rm.GetString("Equalizer");
            ButtonSave.Content = the_app.rm.GetString("Save");
            ButtonCancel.Content = the_app.rm.GetString("Cancel");
            ButtonReset.Content = the_app.rm.GetString("Reset");
        }

        /// <summary>
        /// Closing this window closes the whole application; the normal exit goes through
        /// BacktoParentWnd, which only hides the window.
        /// </summary>
        private void onEqualizerWndClosed(object sender, EventArgs e)
        {
            the_app.CloseTheApp();
        }

        /// <summary>
        /// If there is no controller, Current_GEQBandGains keeps its old values.
        /// </summary>
        private void GetGEQValueFromApo()
        {
            if (m_apoCtrl != null)
            {
                // The five get commands run first, and the shared apoParams array is read only
                // after them.
                m_apoCtrl.ApoCommand(EApoCommand.apoGetGeq1, 0);
                m_apoCtrl.ApoCommand(EApoCommand.apoGetGeq2, 0);
                m_apoCtrl.ApoCommand(EApoCommand.apoGetGeq3, 0);
                m_apoCtrl.ApoCommand(EApoCommand.apoGetGeq4, 0);
                m_apoCtrl.ApoCommand(EApoCommand.apoGetGeq5, 0);
                // The cast applies to the array element, then integer division truncates toward
                // zero: 35 gives 3, and -35 gives -3.
                Current_GEQBandGains[0] = (int)m_apoCtrl.apoParams[(int)ParamId.RALMEDEX_APO_GEQ_0]/10;
                Current_GEQBandGains[1] = (int)m_apoCtrl.apoParams[(int)ParamId.RALMEDEX_APO_GEQ_1]/10;
                Current_GEQBandGains[2] = (int)m_apoCtrl.apoParams[(int)ParamId.RALMEDEX_APO_GEQ_2]/10;
                Current_GEQBandGains[3] = (int)m_apoCtrl.apoParams[(int)ParamId.RALMEDEX_APO_GEQ_3]/10;
                Current_GEQBandGains[4] = (int)m_apoCtrl.apoParams[(int)ParamId.RALMEDEX_APO_GEQ_4]/10; 
            }
        }
        private void SetGEQValueToApo()
        {
            if (m_apoCtrl != null)
            {
                // The values are scaled back up by 10, so a gain of -3 is sent as -30.
                m_apoCtrl.ApoCommand(EApoCommand.apoPutGeq1, Current_GEQBandGains[0] * 10);
                m_apoCtrl.ApoCommand(EApoCommand.apoPutGeq2, Current_GEQBandGains[1] * 10);
                m_apoCtrl.ApoCommand(EApoCommand.apoPutGeq3, Current_GEQBandGains[2] * 10);
                m_apoCtrl.ApoCommand(EApoCommand.apoPutGeq4, Current_GEQBandGains[3] * 10);
                m_apoCtrl.ApoCommand(EApoCommand.apoPutGeq5, Current_GEQBandGains[4] * 10);
            }
        }

        /// <summary>
        /// Loads the gains from the controller into the sliders and their value labels.
        /// </summary>
        private void UpdateGEQBandGains()
        {
            GetGEQValueFromApo();
            GeqSliderBar_100Hz.Value = Current_GEQBandGains[0];
            GeqSliderBar_300Hz.Value = Current_GEQBandGains[1];
            GeqSliderBar_1KHz.Value = Current_GEQBandGains[2];
            GeqSliderBar_3KHz.Value = Current_GEQBandGains[3];
            GeqSliderBar_10KHz.Value = Current_GEQBandGains[4];
            Text_Value_100Hz.Text = GeqSliderBar_100Hz.Value.ToString("0");
            Text_Value_300Hz.Text = GeqSliderBar_300Hz.Value.ToString("0");
            Text_Value_1KHz.Text = GeqSliderBar_1KHz.Value.ToString("0");
            Text_Value_3KHz.Text = GeqSliderBar_3KHz.Value.ToString("0");
            Text_Value_10KHz.Text = GeqSliderBar_10KHz.Value.ToString("0");            
        }

        private void InitGEQGains()
        {
                GetGEQValueFromApo();
                for (int i = 0; i < GEQ_TOTAL_BANDS; i++)
                {
                    Previous_GEQBandGains[i] = Current_GEQBandGains[i];
                }
        }
        /// <summary>
        /// Owner is read again here because it is set after the constructor runs. The speakers
        /// endpoint maps to internal output and every other endpoint maps to external output.
        /// </summary>
        private void BacktoParentWnd()
        {
            parent_wnd = (StudioSoundWnd)Owner;
            if (parent_wnd != null)
            {
                parent_wnd.SetupUI(parent_wnd.m_bIsHideTopButtons, 
                                    m_DevEpType == RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS ? OutType.otInternal : OutType.otExternal);   
            }
            Hide();
        }
        /// <summary>
        /// The sliders already pushed each change to the controller, so saving only moves the
        /// snapshot forward.
        /// </summary>
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            for(int i = 0; i < GEQ_TOTAL_BANDS; i++)
            {
                Previous_GEQBandGains[i] = Current_GEQBandGains[i];
            }
            BacktoParentWnd();
        }

        /// <summary>
        /// Restores the snapshot in the array and writes it to the controller, which undoes every
        /// slider change made since the last snapshot.
        /// </summary>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < GEQ_TOTAL_BANDS; i++)
            {
                Current_GEQBandGains[i] = Previous_GEQBandGains[i];
            }
            SetGEQValueToApo();            
            BacktoParentWnd();
        }
        /// <summary>
        /// SetupUI then reloads from the controller and takes a new snapshot, so a Cancel after
        /// Reset keeps the zeroed gains.
        /// </summary>
        private void ButtonReset_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < GEQ_TOTAL_BANDS; i++)
            {
                Current_GEQBandGains[i] = 0;
            }
            SetGEQValueToApo();
            SetupUI(m_DevEpType);
        }
        /// <summary>
        /// The five band handlers differ only in array index, label and put command.
        /// </summary>
        private void GEQ_100Hz_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double val = (sender as Slider).Value;
            // The (int) cast truncates toward zero, so a value of -2.6 stores -2 and sends -20.
            Current_GEQBandGains[0] = (int)val;
            Text_Value_100Hz.Text = val.ToString("0");
            if (m_apoCtrl != null)
            {
                m_apoCtrl.ApoCommand(EApoCommand.apoPutGeq1, (int)val * 10);
            }
        }
        private void GEQ_300Hz_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double val = (sender as Slider).Value;
            Current_GEQBandGains[1] = (int)val;
            Text_Value_300Hz.Text = val.ToString("0");
            if (m_apoCtrl != null)
            {
                m_apoCtrl.ApoCommand(EApoCommand.apoPutGeq2, (int)val * 10);
            }
        }
        private void GEQ_1KHz_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double val = (sender as Slider).Value;
            Current_GEQBandGains[2] = (int)val;
            Text_Value_1KHz.Text = val.ToString("0");
            if (m_apoCtrl != null)
            {
                m_apoCtrl.ApoCommand(EApoCommand.apoPutGeq3, (int)val * 10);
            }
        }
        private void GEQ_3KHz_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double val = (sender as Slider).Value;
            Current_GEQBandGains[3] = (int)val;
            Text_Value_3KHz.Text = val.ToString("0");
            if (m_apoCtrl != null)
            {
                m_apoCtrl.ApoCommand(EApoCommand.apoPutGeq4, (int)val * 10);
            }
        }
        private void GEQ_10KHz_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double val = (sender as Slider).Value;
            Current_GEQBandGains[4] = (int)val;
            Text_Value_10KHz.Text = val.ToString("0");
            if (m_apoCtrl != null)
            {
                m_apoCtrl.ApoCommand(EApoCommand.apoPutGeq5, (int)val * 10);
            }
        }

        private void PopUpTitleArea_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
