/*
 * Hosts the WPF application object for an audio-effects control panel. At startup it keeps to a
 * single instance through a named mutex and finds the effect endpoint. It then reads the
 * endpoint's product name and default modes and builds the Basic and Advanced panels, plus a tray
 * icon on systems older than Windows 8. Effect settings are cached in apoParams, indexed by
 * ParamId, and are exchanged with the processing object through apoCommand, apoPullValues and the
 * Get/Set calls. Speaker changes arrive on other threads (audio notifications and a WMI registry
 * watcher) and are posted to the dispatcher, which re-selects the operating mode and refreshes the
 * panels. apoInit must succeed before anything reads apoParams, apoEndpoint or
 * apoCurrentOperatingMode.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;

using System.Diagnostics;

using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Microsoft.Win32;

using DeviceSupport;
using MelveVel;

using System.ComponentModel;

using System.Resources;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Management;

namespace APO3GUI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public sealed partial class App : Application, DeviceSupport.NotificationCallback, IDisposable
    {
        /// <summary>
        /// Show-window commands for ShowWindowAsync; SW_RESTORE is the one sent to an earlier
        /// instance's window to un-minimize it before it is brought to the foreground.
        /// </summary>
        private const int SW_HIDE = 0;
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;
        private const int SW_SHOWMAXIMIZED = 3;
        private const int SW_SHOWNOACTIVATE = 4;
        private const int SW_RESTORE = 9;
        private const int SW_SHOWDEFAULT = 10;
        /// <summary>
        /// Access-right masks for named kernel objects; apoMicrophoneThread opens the capture mutex
        /// with SYNCHRONIZE alone, which is enough to learn whether the object can be opened at
        /// all.
        /// </summary>
        private const uint DELETE = 0x00010000;
        private const uint READ_CONTROL = 0x00020000;
        private const uint SYNCHRONIZE = 0x00100000;
        private const uint WRITE_DAC = 0x00040000;
        private const uint WRITE_OWNER = 0x00080000;
        private const uint MUTEX_ALL_ACCESS = 0x001F0001;
        private const uint MUTEX_MODIFY_STATE = 0x00000001;
        /// <summary>
        /// Win32 error codes compared with Marshal.GetLastWin32Error in apoMicrophoneThread;
        /// ERROR_SUCCESS there leaves the panel width untouched.
        /// </summary>
        private const int ERROR_ACCESS_DENIED = 5;
        private const int ERROR_FILE_NOT_FOUND = 2;
        private const int ERROR_SUCCESS = 0;

        /// <summary>
        /// Set once at startup from IsGEQEnable; when true, App_Startup also sends apoPutGeqEnable
        /// with 1.
        /// </summary>
        private bool m_GeqEnable = false;
        public bool GeqEnable
        {
            get { return m_GeqEnable; }
            set { m_GeqEnable = value; }
        }

        /// <summary>
        /// Name shown in the tray tooltip, mapped in App_Startup from the endpoint's product name
        /// so that several product names share one display name.
        /// </summary>
        private string displayedProductName;

        /// <summary>
        /// Created only when ShowTaskbarIcon is true at startup, and set back to null by
        /// CloseTheApp, so every use outside startup must allow for null.
        /// </summary>
        private System.Windows.Forms.NotifyIcon nIcon;
        /// <summary>
        /// Shared with apoMicrophoneThread, whose polling loop ends once this is true; CloseTheApp
        /// and a failed endpoint lookup in apoInit set it.
        /// </summary>
        private bool bTimeToClose;
        private Basic basicPanel;
        private Advanced advancedPanel;
        /// <summary>
        /// Named mutex taken at startup; while this process holds it, a second launch finds it
        /// already owned, brings this window forward and exits.
        /// </summary>
        private Mutex singleton;
        private DeviceSupport.AudioNotify audioNotify;
        private System.Drawing.Icon iconEnabled;
        private System.Drawing.Icon iconDisabled;
        /// <summary>
        /// One-shot flag: when true, the next apoPutSpeakerType skips restoring the last speaker
        /// effect and then clears it.
        /// </summary>
        private bool resetAllJustPressed;
        /// <summary>
        /// HKLM path of the endpoint's FxProperties key, built in StartRegistryWatcher;
        /// IsDockingStationConnected reads this path, so the watcher must be started first.
        /// </summary>
        private string sDockingStationKey;
        private ManagementEventWatcher watcher;
        /// <summary>
        /// apoEndpoint is the endpoint picked by apoGetEndpoint, normally the default render
        /// endpoint; most calls below go through it.
        /// </summary>
        private SRSAPOSystem apoSystem;
        public ISRSEndpointInfo apoEndpoint;
        private ISRSEndpointInfo apoEndpointVoice;
        private IDTSAPOIntelDSP2 inteldspapo;
        /// <summary>
        /// Last effect per speaker group as a ParamId number, read from the registry in apoInit and
        /// used by apoPutSpeakerType; a value of 0 restores neither 3D nor Surround.
        /// </summary>
        private int LastOpModeInt;
        private int LastOpModeHp;
        private int LastOpModeExt;
        /// <summary>
        /// apoCurrentOperatingMode is the live mode whose controls GetUTSControl and SetUTSControl
        /// touch; the baseline, 3D and surround references are filled in by
        /// SetOperatingModeReferences for the current speaker type.
        /// </summary>
        private SRSOperatingMode apoPrevOperatingMode;
        private SRSOperatingMode apoCurrentOperatingMode;
        private SRSOperatingMode apoBaselineOperatingMode;
        private SRSOperatingMode apo3DOperatingMode;
        private SRSOperatingMode apoSurroundOperatingMode;
        /// <summary>
        /// Cache of effect parameters with PS2_COUNT (27) entries, indexed by ParamId; allocated in
        /// apoInit, so any property reading it before then throws.
        /// </summary>
        public long[] apoParams;
        /// <summary>
        /// Guard that makes CloseTheApp run its shutdown steps only on its first call.
        /// </summary>
        private bool app_closed = false;
        private bool bStartMinimized;
        /// <summary>
        /// Screen position copied by GetPos from the panel being left, so the panel being shown
        /// opens at the same place.
        /// </summary>
        private int iLeft;
        private int iTop;
        private DeviceSupport.AudioSupport audioSupport = new DeviceSupport.AudioSupport();
        private bool justLaunched = true;
        /// <summary>
        /// Name part used for headphone operating modes; SetOperatingModeReferences,
        /// SpeakerUAPOString and the default-mode lookup all build mode names from it.
        /// </summary>
        private string headphoneString = "UAPO3-Headphone";

        public Advanced AdvancedPanel
        {
            get { return advancedPanel; }
        }
        /// <summary>
        /// Which panel is active: 0 for Basic and 2 for Advanced; tray actions, help and GetPos
        /// branch on it, and any other value is treated as Advanced by the tray handlers.
        /// </summary>
        public int iPanel { get; set; }
        public bool bNoiseReductionOn { get; private set; }
        public bool bDualMic { get; private set; }
        public string DisplayedProductName
        {
            get { return displayedProductName; }
        }
        public bool ResetAllJustPressed
        {
            get { return resetAllJustPressed; }
            set { resetAllJustPressed = value; }
        }
        public bool JustLaunched
        {
            get { return justLaunched; }
            set { justLaunched = value; }
        }

        /// <summary>
        /// Releases the native and WMI resources this object owns; each field is checked for null
        /// because startup can stop early, and CloseTheApp may already have disposed audioNotify
        /// and nIcon and set them to null.
        /// </summary>
        public void Dispose()
        {
            if (audioNotify != null)
                audioNotify.Dispose();
            if (iconDisabled != null)
                iconDisabled.Dispose();
            if (nIcon != null)
                nIcon.Dispose();
            if (watcher != null)
                watcher.Dispose();
            if (singleton != null)
                singleton.Dispose();
            if (iconEnabled != null)
                iconEnabled.Dispose();
            if (audioSupport != null)
                audioSupport.Dispose();
        }

        /// <summary>
        /// Switches between the internal stereo and docking station operating modes
        /// when the docking state of the endpoint changes.
        /// </summary>
        public void SetUI()
        {
            // Acts only while the current mode is an internal-stereo or docking-station mode;
            // headphone and external modes are left as they are when the dock state changes.
            string speaker = "";
            string endpointName = "";
            // IndexOf > 0 requires the text past the first character; mode names start with
            // "ApoOpMode:", so a match is never at index 0.
            if (apoCurrentOperatingMode.Name.IndexOf("Internal") > 0 || apoCurrentOperatingMode.Name.IndexOf("Docking Station") > 0)
            {
                int speakerType;
                // The effect between ':' and '/' of the current mode, e.g. "UAPO3-Surround", as
                // Service1 cuts it, so the new speaker keeps the effect.
                int colonLoc = apoCurrentOperatingMode.Name.LastIndexOf(':');
                int slashLoc = apoCurrentOperatingMode.Name.LastIndexOf('/');
                // For "ApoOpMode:UAPO3-Surround/UAPO3-Internal Stereo" the colon is at 9 and the
                // slash at 24, so Substring(10, 14) yields "UAPO3-Surround".
                endpointName = apoCurrentOperatingMode.Name.Substring(colonLoc + 1, slashLoc - colonLoc - 1);
                // The registry value read here decides the target speaker, and the mode search
                // below keeps the effect while swapping the speaker part of the name.
                if (IsDockingStationConnected())
                {
                    speaker = "Docking Station";
                    speakerType = (int)OutType.otDockingStation;
                }
                else
                {
                    speaker = "Internal Stereo";
                    speakerType = (int)OutType.otInternal;
                }

                // Picks the first mode whose name contains both the speaker text and the effect,
                // for example "Docking Station" and "UAPO3-Surround"; if none matches, the current
                // mode is kept but the speaker type is still sent.
                SRSAPOOpModeEnumerator opModeEnumerator = apoEndpoint.GetOpModeEnumerator();
                SRSOperatingMode op_mode = opModeEnumerator.Next();
                while (op_mode != null)
                {
                    string name = op_mode.Name;
                    if (CheckName(name, speaker, endpointName))
                    {
                        apoPrevOperatingMode = apoCurrentOperatingMode;
                        apoCurrentOperatingMode = op_mode;
                        apoEndpoint.OpMode = op_mode;
                        break;
                    }
                    op_mode = opModeEnumerator.Next();
                }

                // apoPutSpeakerType sets iDeviceType and restores the stored effect; the values
                // are then pulled back and the Advanced panel redrawn from them.
                apoCommand(ApoCommand.apoPutSpeakerType, speakerType);
                apoPullValues();
                advancedPanel.SetUI();
            }
        }

        // Watches the endpoint's FX properties for docking station changes
        private bool StartRegistryWatcher()
        {
            // Returns false only when no endpoint GUID can be found for the endpoint's registry
            // path; a WMI failure while starting the watcher is swallowed and still returns true,
            // leaving watcher null.
            string endpointGuid;
            using (DeviceSupport.AudioSupport support = new DeviceSupport.AudioSupport())
            {
                endpointGuid = support.GetEndpointGuidFromAPOEndpoint(apoEndpoint.RegistryPath);
                if (string.IsNullOrEmpty(endpointGuid))
                    return false;
            }

            // The GUID fills the MMDevices render path; IsDockingStationConnected later opens this
            // same key.
            sDockingStationKey = string.Format("Software\\Microsoft\\Windows\\CurrentVersion\\MMDevices\\Audio\\Render\\{0}\\FxProperties", endpointGuid);
            try
            {
                // WQL string literals treat backslash as an escape, so each backslash in the key
                // path is doubled and quotes are escaped; the doubled braces are string.Format
                // escapes for the literal braces in the value name.
                string query = string.Format("SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE' AND KeyPath = '{0}' AND ValueName='{{3BA0CD54-830F-4551-A6EB-F3EAB68E3700}},13'", sDockingStationKey.Replace("\\", "\\\\").Replace("'", "\\'"));
                WqlEventQuery eventQuery = new WqlEventQuery(query);
                watcher = new ManagementEventWatcher(eventQuery);
                watcher.EventArrived += new EventArrivedEventHandler(watcher_EventArrived);
                // Events arrive on a WMI thread and call watcher_EventArrived until CloseTheApp
                // stops the watcher.
                watcher.Start();
            }
            catch (ManagementException)
            {
            }
            catch (Exception)
            {
            }
            return true;
        }

        private void watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            // Posts SetUI to the UI thread, since the WMI callback must not touch the panels
            // directly.
            Dispatcher.BeginInvoke(new DispatchSetUIDelegate(this.SetUI), new object[0]);
        }

        public bool IsDockingStationConnected()
        {
            bool bConnected = false;
            // Returns false when the key or value is missing: the default 0 given to GetValue
            // makes a missing value look like "not docked".
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(sDockingStationKey, false))
            {
                if (key != null)
                {
                    object val = key.GetValue("{3BA0CD54-830F-4551-A6EB-F3EAB68E3700},13", 0);
                    // Any stored value other than a boxed int 0 counts as connected, including
                    // values of other registry types.
                    if (val != null && !val.Equals(0))
                        bConnected = true;
                }
            }
            return bConnected;
        }

        public bool IsGEQEnable()
        {
            bool bEnable = true;
            // Defaults to enabled when the key is missing; when the key exists but EnableEQ is
            // absent, the default 0 makes the result false, and only an EnableEQ of exactly 1
            // gives true.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\RALMEDEX\\RALMEDEX Studio Sound", false))
            {
                if (key != null)
                {
                    object val = key.GetValue("EnableEQ", 0);
                    if (val != null)
                    {
                        bEnable = (int)val == 1;
                    }
                }
            }
            return bEnable;
        }

        public bool? IsHeadsetConnected()
        {
            bool? bConnected;
            // The nullable result is never null here; without an audioNotify the answer is false,
            // otherwise the endpoint's form factor must be Headset.
            if (audioNotify != null)
            {
                FormFactor ff = audioNotify.GetEndpointFormFactor(apoEndpoint.RegistryPath);
                bConnected = ff == FormFactor.Headset;
            }
            else
            {
                bConnected = false;
            }
            return bConnected;
        }

        private void ShowHelp()
        {
            // Invokes the active panel's mouse-up handler with null arguments; the Help command
            // binding set up in App_Startup routes here from any window.
            if (iPanel == 0)
                basicPanel.___MouseUp(null, null);
            else
                advancedPanel.___MouseUp(null, null);
        }

        public App()
        {
            // Noise reduction starts as on and dual microphone as off; apoPutNoiseReduction later
            // updates the former from the value sent.
            iPanel = 0;
            bNoiseReductionOn = true;
            bDualMic = false;
        }
        public static string AssemblyVersion
        {
            get
            {
                // Retrieve assembly file version
                System.Reflection.Assembly assy = System.Reflection.Assembly.GetEntryAssembly();
                System.Reflection.AssemblyName assemblyName = assy.GetName();
                System.Version assyVersion = assemblyName.Version;

                // Build version string
                return "v" + assyVersion.ToString();
            }
        }
        // This property determines if the program around which the GUI has been built includes system tray operation or not
        public static bool ShowTaskbarIcon
        {
            // To avoid the split personality look and feel problems on Windows 8, 
            // we must avoid showing the notification tray icon so that the taskbar area 
            // is hidden when running in the desktop and only shows when running in the Modern UI interface.
            // Windows 8 is Major=6 Minor=2.
            get
            {
                // Major 5 (any minor) and 6.0 or 6.1 give true; 6.2 and any later major give
                // false, which also turns off the tray icon and the earlier-instance restore logic
                // that depends on it.
                Version osVersion = Environment.OSVersion.Version;
                return osVersion.Major < 6 || (osVersion.Major == 6 && osVersion.Minor < 2);
            }
        }

        /// <summary>
        /// Delegate definitions for thread dispatches
        /// </summary>
        private delegate void DispatchSetUIDelegate();
        /// <summary>
        /// Dispatcher delegates used to move callbacks from notification threads onto the UI thread
        /// with their arguments.
        /// </summary>
        private delegate void DispatchSpeakerChangeDelegate(int speaker_change);
        private delegate void DispatchDefaultDeviceChangedDelegate(string device_id);

        // Implementing NotificationCallback interface 
        #region NotificationCallback Methods
        /// <summary>
        ///Every time the default endpoint is changed, this function is called from another thread.
        ///When executed, it dispatches a delegate that checks whether the changed endpoint is the APO endpoint,
        ///and if so, refreshes the UI interface.
        /// </summary>
        /// <param name="device_id">unique ID of the endpoint</param>
        public void DefaultDeviceChanged(string device_id)
        {
            // Only posts the device id to ChangeDefaultDevice on the UI thread; no endpoint check
            // happens on the calling thread.
            Dispatcher.BeginInvoke(new DispatchDefaultDeviceChangedDelegate(this.ChangeDefaultDevice), new object[] { device_id });
        }
        /// <summary>
        /// Unused, just to impement interface
        /// </summary>
        /// <param name="device_id">unique ID of the endpoint</param>
        public void DeviceAdded(string device_id)
        {
        }
        public void DeviceStateChanged(string device_id, EndpointDeviceState newState)
        {
        }
        public void OnSpeakerConfigurationChanged(bool IsStereo, string device_id)
        {
        }
        /// <summary>
        /// Prepares input parameters of a delegate call and Dispatches a delegate
        /// This callback comes from a thread other than the thread in which the main window was created.
        /// For the purposes of refreshing the 'OutputSelected' param, this thread must poke the GUI once it has sent
        /// it's output (speaker) selection to the APO.
        /// </summary>
        /// <param name="speaker_change">fed to the 'OutputSelected' param in the APO </param>
        private void DispatchSpeakerChange(int speaker_change)
        {
            // Poke the device so the propert stuff happens
            apoCommand(ApoCommand.apoPutSpeakerType, speaker_change);
            // Get the actual value of the 'OutputSelected' param and change the GUI if necessary
            apoPullValues();

            // refresh the UI
            basicPanel.SetUI();
            advancedPanel.SetUI();
        }

        /// <summary>
        /// This is a callback from the special Audio thread that we call the AudioNotify constructor with.
        /// This function refreshes the output in the GUI 
        /// </summary>
        /// <param name="reg_path">the mmdevice reg key for APO endpoint</param>
        /// <param name="new_form_factor">the new output that was selected in mmdevices</param>
        public void SpeakerTypeChangedInRegistry(string reg_path, FormFactor new_form_factor)
        {
            // Speakers map to internal, Headphones to external and Headset to headphone; any other
            // form factor leaves -1, and nothing is posted.
            int speaker_change = -1;
            switch (new_form_factor)
            {
                case FormFactor.Speakers:
                    speaker_change = (int)OutType.otInternal;
                    break;
                case FormFactor.Headphones:
                    speaker_change = (int)OutType.otExternal;
                    break;
                case FormFactor.Headset:
                    speaker_change = (int)OutType.otHeadpone;
                    break;
            }
            if (speaker_change != -1)
            {
                // The 400 ms sleep blocks the notification thread, not the UI, before the speaker
                // change is posted.
                System.Threading.Thread.Sleep(400);
                // since this callback is being executed in a thread other than the main thread
                // we must use an Invoke.  In order to carry needed parameter(s), a delegate
                // and an object array must also be passed.
                Dispatcher.BeginInvoke(new DispatchSpeakerChangeDelegate(this.DispatchSpeakerChange), new Object[] { speaker_change });
            }
        }
        #endregion // end NotificationCallback Methods

        public string ProductName { get; private set; } // product name (e.g. "Premium Sound 2 (R2)")
        public bool bIntelGui { get; set; }
        public bool bAPOEnabled { get; set; }

        public string DefaultInternal { get; private set; }
        public string DefaultExternal1 { get; private set; }
        public string DefaultExternal2{ get; private set; }

        private bool bWin81 { get; set; } // Win 8.1 RTM received

        /// <summary>
        /// Both tests compare the configured default mode for the output type exactly, so
        /// "UAPO3-3D" matches but "ApoOpMode:UAPO3-3D/..." does not.
        /// </summary>
        public bool Is3DDefaultOn(OutType out_type)
        {
            return (DefaultOpMode(out_type) == "UAPO3-3D");
        }
        public bool IsSurroundDefaultOn(OutType out_type)
        {
            return (DefaultOpMode(out_type) == "UAPO3-Surround");
        }
        public static int CurrentAPOOutputType(OutType out_type)
        {
            // Maps internal, external and headphone to their own numbers; docking station and
            // otCount fall through to 0, the internal value.
            int iOut = 0;
            switch (out_type)
            {
                case OutType.otInternal:
                    iOut = (int)OutType.otInternal;
                    break;
                case OutType.otExternal:
                    iOut = (int)OutType.otExternal;
                    break;
                case OutType.otHeadpone:
                    iOut = (int)OutType.otHeadpone;
                    break;
            }
            return iOut;
        }

        public string DefaultOpMode(OutType out_type)
        {
            // External uses DefaultExternal2 and headphone uses DefaultExternal1, matching the
            // config keys read in apoInit; docking station and other values return the empty
            // string.
            string out_string = "";
            switch (out_type)
            {
                case OutType.otInternal:
                    out_string = DefaultInternal;
                    break;
                case OutType.otExternal:
                    out_string = DefaultExternal2;
                    break;
                case OutType.otHeadpone:
                    out_string = DefaultExternal1;
                    break;
            }
            return out_string;
        }

        public OutType CurrentOutputType
        {
            get
            {
                OutType out_type = OutType.otInternal;
                // Only values 0 to 3 pass the range check, and the switch has no docking-station
                // case, so 3 also stays otInternal; for example 7 or -1 give otInternal too.
                long n = apoParams[(int)ParamId.PS2_OUT_TYPE];
                // if out of range, leave it on internal speakers
                if (n < (int)OutType.otCount && n >= 0)
                {
                    switch ((OutType)n)
                    {
                        case OutType.otInternal:
                            out_type = OutType.otInternal;
                            break;
                        case OutType.otExternal: // .. EXTERNAL
                            out_type = OutType.otExternal;
                            break;
                        case OutType.otHeadpone: // .. HEADSET
                            out_type = OutType.otHeadpone;
                            break;
                    }
                }
                return out_type;
            }
        }

        public string GetOpMode()
        {
            // Returns "" before apoInit sets the current mode, so IndexOf searches by callers on
            // the result simply find nothing.
            string op_mode_name = "";
            if (apoCurrentOperatingMode != null)
            {
                op_mode_name = apoCurrentOperatingMode.Name;
            }
            return op_mode_name;
        }
        public ResourceManager rm { get; private set; }

        public int iDeviceType { get; private set; }

        public bool bPowerOn
        {
            get
            {
                // These flags read the cached apoParams only; they reflect the processing object
                // only as of the last apoPullValues or Set.
                return (0 == apoParams[(int)ParamId.PS2_POWER]) ? false : true;
            }
        }
        public bool GeqOn
        {
            get
            {
                return (0 == apoParams[(int)ParamId.PS2_GEQ_ENABLE]) ? false : true;
            }
        }
        public bool Is3D
        {
            get
            {
                return (0 == apoParams[(int)ParamId.PS2_EFFECT_3D]) ? false : true;
            }
        }
        public bool IsSurround
        {
            get
            {
                return (0 == apoParams[(int)ParamId.PS2_EFFECT_SURR]) ? false : true;
            }
        }
        public bool IsOff
        {
            get
            {
                return (0 == apoParams[(int)ParamId.PS2_EFFECT_OFF]) ? false : true;
            }
        }
        
        public void CloseTheApp()
        {
            // The first call removes the tray icon, releases notifications, stops the watcher and
            // requests WPF shutdown; later calls do nothing because app_closed is set.
            if (app_closed == false)
            {
                // remove tray icon immediately
                if (nIcon != null)
                {
                    nIcon.Dispose();
                    nIcon = null;
                }

                app_closed = true;
                // Set before the notifier is released so the microphone polling loop ends on its
                // next pass.
                bTimeToClose = true; // let any active threads know it is time to quit
                if (audioNotify != null)
                {
                    audioNotify.Dispose();
                    audioNotify = null;
                }
                if (watcher != null)
                {
                    // The watcher is only stopped here; the object is released later in Dispose.
                    watcher.Stop();
                }

                Current.Shutdown();
            }
        }
        
        // This function redraws the windows if the app has moved to another display.
        public void PutWindowInValidLocation(Window w)
        {
            // the window is off the screen.  To get it back into view,
            // set the top left corner to the minimum display position.
            if (w.Left < 0 || w.Top < 0)
            {
                // Both edges are reset together, so a window above or left of the origin moves to
                // (0,0) even if only one coordinate was negative.
                w.Left = w.Top = 0;
            }

            // if the lower right is off the screen,
            // set the lower right to the max resolution of the display.
            if ((w.Left + w.Width) > SystemParameters.VirtualScreenWidth)
                w.Left = (SystemParameters.PrimaryScreenWidth - w.Width) / 2;

            // The overflow test uses the virtual desktop but the new position centers on the
            // primary screen; for a 1920 px screen and a 630 px panel placed at Left 1820, 1820 +
            // 630 > 1920, so Left becomes (1920 − 630) / 2 = 645.
            if ((w.Top + w.Height) > SystemParameters.VirtualScreenHeight)
                w.Top = (SystemParameters.PrimaryScreenHeight - w.Height) / 2;
        }
        /// <summary>
        /// Copies the configured run command into the current user's Run key
        /// so that the GUI starts on Windows logon.
        /// </summary>
        private static void InitStartupRegKey()
        {
            // Reads the 32-bit registry view of HKLM, so on 64-bit Windows the RunCmd value comes
            // from the WOW64 node.
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                if (baseKey != null)
                {
                    using (RegistryKey key = baseKey.OpenSubKey("Software\\RALMEDEX\\APO GUI", false))
                    {
                        if (key != null)
                        {
                            object val = key.GetValue("RunCmd");
                            if (val != null)
                            {
                                string valString = val.ToString();
                                using (RegistryKey autoKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true))
                                {
                                    if (autoKey != null)
                                    {
                                        // Written on every startup, so a changed RunCmd replaces
                                        // the earlier entry; a missing key or value at any level
                                        // leaves the Run key untouched.
                                        autoKey.SetValue("RALMEDEX_GUI", valString);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        void App_Startup(object sender, StartupEventArgs e)
        {
            ProcessCommandLine(e);

            // initialize check for single instance
            // 'true' value means "give us ownership" when looking for a prev instance
            // the out parameter calls WaitOne automatically and is set to true
            // if you already own this mutex
            bool bOwnedThisTime;
            // The out flag is true only when this call created the mutex and took ownership; false
            // means another process already has it.
            singleton = new Mutex(true, "RALMEDEX_APO_GUI_Mutex", out bOwnedThisTime);
            if (!bOwnedThisTime)
            {
                bool bMessaged = false;
                int iWaited = 0;
                // For the first other process with the same name, every path sets bMessaged and
                // breaks, so the loop ends after that process is handled.
                while (!bMessaged)
                {
                    // get the other running instance of the GUI
                    Process[] p = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
                    foreach (Process processTemp in p)
                    {
                        // On Windows 8 and later the window is always restored; on older systems a
                        // minimized window is restored, and otherwise the process's main window is
                        // restored or, when it has no main window handle, a broadcast is sent.
                        if (processTemp.Id != Process.GetCurrentProcess().Id)
                        {
                            // show/restore first since some windows are hidden and/or minimized
                            IntPtr hWnd = processTemp.MainWindowHandle;
                            if (ShowTaskbarIcon == false)
                            {
                                // if no taskbar icon then we cannot do an IsIconic check
                                // so just do a show
                                NativeMethods.ShowWindowAsync(hWnd, SW_RESTORE);
                                NativeMethods.SetForegroundWindow(hWnd);
                                bMessaged = true;
                                break;
                            }
                            else
                            {
                                // for a situation where the desktop accidentally gets totally minimized
                                // then the panels will be there, but minimized.  If that is the case, restore it
                                if (NativeMethods.IsIconic(hWnd))
                                {
                                    NativeMethods.ShowWindowAsync(hWnd, SW_RESTORE);
                                    NativeMethods.SetForegroundWindow(hWnd);
                                    bMessaged = true;
                                    break;
                                }
                            }
                            if (iWaited == 1)
                                bMessaged = true;
                            // A zero main window handle means the window cannot be addressed
                            // directly, so the registered message is broadcast and the earlier
                            // instance is expected to show itself.
                            if (hWnd == IntPtr.Zero)
                            {
                                // send message anyway (HWND_BROADCAST)
                                NativeMethods.PostMessage((IntPtr)0xFFFF, WM_SHOWFIRSTINSTANCE, IntPtr.Zero, IntPtr.Zero);
                                System.Threading.Thread.Sleep(1000); // wait 1 second to receive and process the message
                                ++iWaited;
                                bMessaged = true;
                                break;
                            }
                            else
                            {
                                NativeMethods.ShowWindowAsync(hWnd, SW_RESTORE);
                                NativeMethods.SetForegroundWindow(hWnd);
                                bMessaged = true;
                                break;
                            }
                        } // end of If-statement checking for unequal process IDs
                    } // end of loop enumerating the proccesses with the current process's name
                } // end of While looking for other instance
                // The second instance exits after notifying the first, skipping the rest of
                // startup.
                Shutdown();
                return;
            } // end of If-statement to latch on a prev instance's thread
            // The rest of startup runs only in the instance that owns the mutex.
            InitStartupRegKey();

            // set up a help handler to be the same as the dialog-help button
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(ApplicationCommands.Help, (x, y) => { ShowHelp(); }));

            // create one and only APO controller object
            if (apoInit() == false)
            {
                // On apoInit failure the app shuts down and shows a message; the message box still
                // appears because Shutdown only schedules the exit.
                Shutdown();
                MessageBox.Show("RALMEDEX GUI cannot run.", "RALMEDEX Sound");
                return;
            }

            string product_name_value = "";
            // Reads the endpoint's product name through the current mode; ProductName itself was
            // already set by apoInit from the same config property.
            GetUTSProperty(out product_name_value);

            // set Displayed product name
            if (ProductName == "RALMEDEX Sound")
            {

                displayedProductName = "RALMEDEX Sound";

            }
            else if (ProductName == "RALMEDEX Studio Sound")
            {

                displayedProductName = "RALMEDEX Studio Sound";

            }
            else if (ProductName == "SRS Premium Sound 2")
            {

                displayedProductName = "RALMEDEX Studio Sound";

            }
            else if (ProductName == "RALMEDEX Studio Sound (Win 7/8)")
            {

                displayedProductName = "RALMEDEX Studio Sound";

            }
            else
            {
                // Any product name other than the first four marks the system as Windows 8.1
                // before checking the three 8.1 names; an unmatched name ends the app.
                bWin81 = true;
                if (ProductName == "RALMEDEX Sound (Win 8.1)")
                {

                    displayedProductName = "RALMEDEX Sound";

                }
                else if (ProductName == "RALMEDEX Studio Sound (Win 8.1)")
                {

                    displayedProductName = "RALMEDEX Studio Sound";

                }
                else if (ProductName == "SRS Premium Sound 2 (Win 8.1)")
                {

                    displayedProductName = "RALMEDEX Studio Sound";

                }
                else
                {
                    string s = "This interface does not support the installed product (";
                    if (ProductName.Length > 0)
                    {
                        s += ProductName + ").";
                    }
                    else
                    {
                        s += "Unknown product).";
                    }
                    MessageBox.Show(s, "RALMEDEX");
                    CloseTheApp();

                    return;
                }
            }

            long SS3d_enable;
            // A missing control leaves SS3d_enable at 0, so it is treated the same as disabled
            // processing.
            GetUTSControl("SS3D-Process Enable", out SS3d_enable);

            // When processing is off, a non-headphone mode is switched to the Off effect and
            // re-enabled; headphone modes are left disabled.
            if (apoCurrentOperatingMode.APOEnable == 0 || SS3d_enable == 0)
            {
                string op_mode_name = GetOpMode();

                // If the new operating mode is not headphone
                // turn off 3d and frequency bypass, sync up the volume,
                // and enable the APO
                if (op_mode_name.IndexOf("UAPO3-Headphone", StringComparison.OrdinalIgnoreCase) == -1)
                {
                    apoParams[(int)ParamId.PS2_EFFECT_SURR] = 0; apoParams[(int)ParamId.PS2_EFFECT_3D] = 0; apoParams[(int)ParamId.PS2_EFFECT_OFF] = 1;
                    UpdateOpMode(true);
                    apoCurrentOperatingMode.APOEnable = 1;
                }
            }

            // get current value of APO params
            apoCommand(ApoCommand.apoGetParams, 0);

            // GEQ
            GeqEnable = IsGEQEnable();
            // Only enabling is sent; a false GeqEnable leaves the processor's GEQ state as it was.
            if (GeqEnable)
            {
                apoCommand(ApoCommand.apoPutGeqEnable, 1);
            }

            // speaker type (external, internal, headphone)
            iDeviceType = (int)apoParams[(int)ParamId.PS2_OUT_TYPE];
            // iDeviceType must be set first because the mode names are built from it.
            SetOperatingModeReferences();

            CultureInfo thread_culture_info = Thread.CurrentThread.CurrentCulture;
            // The UI culture follows the thread culture, which a /l= argument has already
            // replaced, so resources load in that language.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(thread_culture_info.Name);

            rm = new ResourceManager("APO3GUI.APO3GUI", Assembly.GetExecutingAssembly());

            // panels
            advancedPanel = new Advanced();
            // Each panel is shown and hidden once at zero width, which creates its window without
            // it appearing, and then its width is set back to 630.
            advancedPanel.Width = 0;
            advancedPanel.Show();
            advancedPanel.Hide();
            advancedPanel.Width = 630; // restore width if changed startmimimized


            basicPanel = new Basic();
            // move the app to location off screen to reduce the initial startup flicker
            basicPanel.Width = 0;
            // The panel is also kept off the taskbar and not activated while it is briefly shown.
            basicPanel.ShowInTaskbar = false;
            basicPanel.ShowActivated = false;
            basicPanel.Show();
            basicPanel.Hide();
            basicPanel.ShowInTaskbar = true;
            basicPanel.ShowActivated = true;
            basicPanel.Width = 630; // restore width if changed startmimimized

            // put it at the top right corner
            // place off screen horizontally.  SetUI with move it to the right location
            basicPanel.Left = SystemParameters.VirtualScreenWidth - 100;
            // Placing Left near the right edge makes the right side overflow, so this call
            // recenters the panel horizontally on the primary screen.
            PutWindowInValidLocation(basicPanel); // in case it is off screen

            // tray icon (non-Windows 8 only... W8 panels do not display with icon present)
            if (ShowTaskbarIcon)
            {
                nIcon = new System.Windows.Forms.NotifyIcon();
                nIcon.ContextMenu = new System.Windows.Forms.ContextMenu();
                nIcon.ContextMenu.Popup += this.onContextMenuPopup;
                
                // Four blank items are added first and then looked up by MenuItems index, so the
                // enum order must match these positions.
                System.Windows.Forms.MenuItem[] ar_mi = new System.Windows.Forms.MenuItem[] { new System.Windows.Forms.MenuItem(), new System.Windows.Forms.MenuItem(), new System.Windows.Forms.MenuItem(), new System.Windows.Forms.MenuItem() };
                nIcon.ContextMenu.MenuItems.AddRange(ar_mi);

                System.Windows.Forms.MenuItem mi = this.GetContextMenuItem(MenuItems.kCM_Enable);
                mi.Index = (int)MenuItems.kCM_Enable;
                mi.Click += new System.EventHandler(this.onEnableMenu_Click);

                mi = this.GetContextMenuItem(MenuItems.kCM_Restore);
                mi.Index = (int)MenuItems.kCM_Restore;
                mi.Text = rm.GetString("restore_panel");
                mi.Click += new System.EventHandler(this.onRestoreMenu_Click);

                mi = this.GetContextMenuItem(MenuItems.kCM_Sep);
                mi.Enabled = false;
                mi.Index = (int)MenuItems.kCM_Sep;
                mi.Text = "-";

                mi = this.GetContextMenuItem(MenuItems.kCM_Exit);
                mi.Index = (int)MenuItems.kCM_Exit;
                mi.Text = rm.GetString("exit");
                mi.Click += new System.EventHandler(this.onExitMenu_Click);

                this.nIcon.DoubleClick += new System.EventHandler(this.nIcon_DoubleClick);
                this.nIcon.MouseUp += new System.Windows.Forms.MouseEventHandler(this.nIcon_MouseUp);

                // Load the icons used inside a stream
                // This is needed when the icon is embedded as a resource rather than a file
                System.IO.Stream se = Application.GetResourceStream(new Uri("pack://application:,,,/APO3GUI;component/ralmedex.ico")).Stream;
                // Icons are loaded from embedded pack resources through streams rather than from
                // files.
                iconEnabled = new System.Drawing.Icon(se);

                System.IO.Stream sd = Application.GetResourceStream(new Uri("pack://application:,,,/APO3GUI;component/ralmedexDisabled.ico")).Stream;
                iconDisabled = new System.Drawing.Icon(sd);

                // Set notification tray icon
                if (bPowerOn)
                    nIcon.Icon = iconEnabled;
                else
                    nIcon.Icon = iconDisabled;

                // The tooltip shows the mapped display name rather than the raw product name.
                nIcon.Visible = true;
                nIcon.Text = this.displayedProductName;
            }

            // Set-up logic:
            if (bStartMinimized)
            {
                // With a tray icon the panel is prepared and hidden, leaving the tray as the way
                // back; without one it is minimized to the taskbar.
                if (ShowTaskbarIcon)
                {
                    basicPanel.SetUI();
                    basicPanel.Hide();
                }
                else
                {
                    basicPanel.WindowState = WindowState.Minimized;
                }
            }
            else
            {
                advancedPanel.SetUI();
                iPanel = 0;
                basicPanel.SetUI();
                basicPanel.Show();
            }

            // Run last, after the panels exist, because its events call SetUI, which refreshes the
            // Advanced panel.
            StartRegistryWatcher();
        }

        private void ProcessCommandLine(StartupEventArgs e)
        {
            // Only the first argument is examined, and both switches are tested on it.
            if (e.Args.Length > 0)
            {
                if (e.Args[0].Contains("/HIDEME"))
                {
                    bStartMinimized = true;
                }
                // note: operating system language track:
                // http://msdn.microsoft.com/en-us/library/ms776260.aspx
                if (e.Args[0].Contains("/l=")) // e.g. /l=de-DE to load german resources
                {
                    try
                    {
                        // Substring(3) takes everything after the first three characters, so
                        // "/l=de-DE" gives "de-DE"; an unknown name throws ArgumentException and
                        // the default culture stays.
                        CultureInfo style = new CultureInfo(e.Args[0].Substring(3));
                        Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(e.Args[0].Substring(3));
                        Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
                    }
                    catch (ArgumentException exc)
                    {
                        string message = "Unable to load the specified language.\n\n" + "Error: " + exc.Message + "\n\nDefaulting to English.";
                        MessageBox.Show(message, "Cannot create the specified language.");
                    }
                }
            }
        }

        private void onContextMenuPopup(object sender, System.EventArgs e)
        {
            // The first item reads "disable" only when PS2_POWER is exactly 1, so it reflects the
            // cached value at the time the menu opens.
            this.GetContextMenuItem(MenuItems.kCM_Enable).Text = rm.GetString((apoParams[(int)ParamId.PS2_POWER] == 1) ? "disable_process" : "enable_process");

            bool bEnableRestore = false;
            // is currently not in view
            if ((basicPanel.IsVisible && basicPanel.WindowState == WindowState.Minimized) ||
                (advancedPanel.IsVisible && advancedPanel.WindowState == WindowState.Minimized) ||
                (!basicPanel.IsVisible && !advancedPanel.IsVisible))
                bEnableRestore = true;
            // Restore is enabled when a visible panel is minimized or when both panels are hidden.
            this.GetContextMenuItem(MenuItems.kCM_Restore).Enabled = bEnableRestore;
        }
        enum MenuItems
        {
            kCM_Enable,
            kCM_Restore,
            kCM_Sep,
            kCM_Exit
        }; // must match order in menu creation

        private System.Windows.Forms.MenuItem GetContextMenuItem(MenuItems mi)
        {
            // Looks up an item by its position in the menu, so it relies on the order fixed in
            // App_Startup.
            return this.nIcon.ContextMenu.MenuItems[(int)mi];
        }
        private void nIcon_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Brings back the panel recorded in iPanel: Basic for 0, Advanced for any other value.
            if (iPanel == 0)
            {
                basicPanel.WindowState = WindowState.Normal;
                basicPanel.Visibility = Visibility.Visible;
            }
            else
            {
                advancedPanel.WindowState = WindowState.Normal;
                advancedPanel.Visibility = Visibility.Visible;
            }
            SetForegroundWindow();
        }
        /// <summary>
        /// Uses the first process with this executable name that has a main window, which may be
        /// another instance with the same name rather than this one.
        /// </summary>
        private static void SetForegroundWindow()
        {
            // attempt to set the foreground window
            // get the wrapper
            Process[] p = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
            foreach (Process processTemp in p)
            {
                IntPtr hWnd = processTemp.MainWindowHandle;
                if (hWnd != IntPtr.Zero)
                {
                    NativeMethods.SetForegroundWindow(hWnd);
                    break;
                }
            }
        }

        private void nIcon_DoubleClick(object sender, EventArgs e)
        {
            if (iPanel == 0)
            {
                basicPanel.WindowState = WindowState.Normal;
                basicPanel.Visibility = Visibility.Visible;
            }
            else
            {
                advancedPanel.WindowState = WindowState.Normal;
                advancedPanel.Visibility = Visibility.Visible;
            }
            SetForegroundWindow();
        }

        private void onExitMenu_Click(object sender, EventArgs e)
        {
            CloseTheApp();
        }

        /// <summary>
        /// Topmost is set and then cleared around Activate so the panel comes above other windows
        /// without staying on top.
        /// </summary>
        public void onRestoreMenu_Click(object sender, EventArgs e)
        {
            if (iPanel == 0)
            {
                basicPanel.WindowState = WindowState.Normal;
                basicPanel.Topmost = true;
                basicPanel.Show();
                basicPanel.Activate();
                basicPanel.Focus();
                basicPanel.Topmost = false;
            }
            else
            {
                advancedPanel.WindowState = WindowState.Normal;
                advancedPanel.Topmost = true;
                advancedPanel.Show();
                advancedPanel.Activate();
                advancedPanel.Focus();
                advancedPanel.Topmost = false;
            }
        }

        private void onEnableMenu_Click(object sender, EventArgs e)
        {
            // toggle the icons
            if (nIcon.ContextMenu.MenuItems[(int)MenuItems.kCM_Enable].Text == rm.GetString("enable_process")) // "Enable Process"
                nIcon.Icon = iconEnabled;
            else
                nIcon.Icon = iconDisabled;

            // Toggles power through the active panel's own button handler, so the panel updates
            // its UI and the processor in one place.
            if (iPanel == 0)
                basicPanel.PowerButton_MouseUp(null, null);
            else
                advancedPanel.Shape_29_copy_MouseUp(null, null);
        }
        public static RegistryKey GetAppRegKey(bool writable)
        {
            // Opens or creates the key under HKLM; creating it needs write access, and read-only
            // callers pass false and get null when the key is absent.
            String psSubkey = @"Software\PrilaLio\APO\APO GUI";

            if (writable)
                return Registry.LocalMachine.CreateSubKey(psSubkey);
            else
                return Registry.LocalMachine.OpenSubKey(psSubkey, false); // read only
        }
        public void SetLastModeRegistryKey(int InternalVal, int ExternalVal)
        {
            // Value names carry the endpoint registry path, so each endpoint keeps its own last
            // modes; write failures are ignored.
            string InternalOpModeRegKeyName = "InternalLastMode." + apoEndpoint.RegistryPath;
            string ExternalOpModeRegKeyName = "ExternalLastMode." + apoEndpoint.RegistryPath;
            try
            {
                using (RegistryKey hChildKey = GetAppRegKey(true))
                {
                    if (hChildKey != null)
                    {
                        hChildKey.SetValue(InternalOpModeRegKeyName, InternalVal);
                        hChildKey.SetValue(ExternalOpModeRegKeyName, ExternalVal);
                    }
                }
            }
            catch (Exception) { }
        }
        public void GetLastModeRegistryKey(ref int InternalVal, ref int ExternalVal)
        {
            string InternalOpModeRegKeyName = "InternalLastMode." + apoEndpoint.RegistryPath;
            string ExternalOpModeRegKeyName = "ExternalLastMode." + apoEndpoint.RegistryPath;
            try
            {
                // Opened read-only so that a standard user can read it; created only when missing.
                using (RegistryKey hChildKey = GetAppRegKey(false) ?? GetAppRegKey(true))
                {
                    if (hChildKey != null)
                    {
                        // Missing values default to 0; if the key cannot be opened or a value
                        // cannot be cast to int, the exception is swallowed and the ref arguments
                        // keep their earlier values.
                        object oInternalVal = hChildKey.GetValue(InternalOpModeRegKeyName, 0);
                        object oExternalVal = hChildKey.GetValue(ExternalOpModeRegKeyName, 0);
                        InternalVal = (int)oInternalVal;
                        ExternalVal = (int)oExternalVal;
                    }
                }
            }
            catch (Exception) { }
        }
        public void SetApoRegistryKey(string opMode)
        {
            // NOTE: USE DOTS (BACKSLASHES) SPARSINGLY AS THIS MSOFT API
            // DELIMITS WITH THEM AND WILL TREAT THEM AS SUBKEYS!!!!!!!!
            // IE USE "Speakers_3d" rather than "Speakers\3d">

            string Name = SpeakerString; // register under current speaker type (External/Internal/Headphones)
            // Name is the registry value for the speaker group, and opModeName is the speaker part
            // appended to bare effect names.
            string opModeName = SpeakerUAPOString;

            // A name without ':' is wrapped; for internal speakers "UAPO3-3D" becomes
            // "ApoOpMode:UAPO3-3D/UAPO3-Internal Stereo". A name with ':' is wrapped only if it
            // has no '/', and a full mode name is stored unchanged.
            int delimLoc = opMode.LastIndexOf(':');
            if (delimLoc != -1) // delimiter found
            {
                int delimLoc2 = opMode.LastIndexOf('/');
                if (delimLoc2 == -1) // delimiter not found
                {
                    opMode = "ApoOpMode:" + opMode + "/" + opModeName;
                }
            }
            else
            {
                opMode = "ApoOpMode:" + opMode + "/" + opModeName;
            }

            try
            {
                // The same mode is written twice: once under the plain speaker name and once under
                // that name suffixed with the endpoint path.
                using (RegistryKey hChildKey = GetAppRegKey(true))
                {
                    if (hChildKey != null)
                    {
                        hChildKey.SetValue(Name, opMode);
                    }
                }
            }
            catch (Exception) { }

            // Now set endppoint value too
            string apo_mode_bind_ep = "";
            apo_mode_bind_ep = Name + "." + apoEndpoint.RegistryPath;

            try
            {
                using (RegistryKey hChildKey = GetAppRegKey(true))
                {
                    if (hChildKey != null)
                    {
                        hChildKey.SetValue(apo_mode_bind_ep, opMode);
                    }
                }
            }
            catch (Exception) { }
        }

        private void SetApoModeFromRegistryKey()
        {
            // Read the last mode stored for the current speaker type
            // and set the effect parameters from it
            string opModeName = "";
            // Reads only the plain speaker-name value, not the endpoint-suffixed one written by
            // SetApoRegistryKey; the docking station shares the "Internal" value.
            string psKey = SpeakerString;
            try
            {
                // Opened read-only so that a standard user can read it; created only when missing.
                using (RegistryKey hChildKey = GetAppRegKey(false) ?? GetAppRegKey(true))
                {
                    if (hChildKey != null)
                    {
                        // A missing value comes back as the boxed default 0, which Equals(0)
                        // detects, so a default mode name is built from the configured defaults.
                        object v = hChildKey.GetValue(psKey, 0);
                        if (v.Equals(0) == true)
                        {
                            // registry value not found...build a default name for mode requested
                            switch (iDeviceType)
                            {
                                // An iDeviceType outside 0..3 leaves opModeName empty, which falls
                                // through to the last branch and clears all three effect flags.
                                case (int)OutType.otInternal: opModeName = "ApoOpMode:" + DefaultInternal + "/UAPO3-Internal Stereo"; break;
                                case (int)OutType.otHeadpone: opModeName = "ApoOpMode:" + DefaultExternal1 + "/"+ HeadphoneString; break;
                                case (int)OutType.otExternal: opModeName = "ApoOpMode:" + DefaultExternal2 + "/UAPO3-External"; break;
                                case (int)OutType.otDockingStation: opModeName = "ApoOpMode:UAPO3-Baseline/UAPO3-Docking Station"; break;
                            }
                        }
                        else
                        {
                            opModeName = v.ToString();
                        }
                    }
                }
            }
            catch (Exception) { }


            // The whole stored mode name is searched in the order 3D, Surround, Off;
            // "ApoOpMode:UAPO3-Surround/UAPO3-Internal Stereo" sets only Surround, and the docking
            // default "UAPO3-Baseline" clears all three flags.
            if (opModeName.IndexOf("3D") > 0)
            {
                apoParams[(int)ParamId.PS2_EFFECT_3D] = 1;
                apoParams[(int)ParamId.PS2_EFFECT_SURR] = 0;
                apoParams[(int)ParamId.PS2_EFFECT_OFF] = 0;
            }
            else if (opModeName.IndexOf("Surround") > 0)
            {
                apoParams[(int)ParamId.PS2_EFFECT_3D] = 0;
                apoParams[(int)ParamId.PS2_EFFECT_SURR] = 1;
                apoParams[(int)ParamId.PS2_EFFECT_OFF] = 0;
            }
            else if (opModeName.IndexOf("Off") > 0)
            {
                apoParams[(int)ParamId.PS2_EFFECT_3D] = 0;
                apoParams[(int)ParamId.PS2_EFFECT_SURR] = 0;
                apoParams[(int)ParamId.PS2_EFFECT_OFF] = 1;
            }
            else
            {
                apoParams[(int)ParamId.PS2_EFFECT_3D] = 0;
                apoParams[(int)ParamId.PS2_EFFECT_SURR] = 0;
                apoParams[(int)ParamId.PS2_EFFECT_OFF] = 0;
            }
        }
        public string SpeakerUAPOString
        {
            get
            {
                // Docking station gets its own mode suffix here, while SpeakerString and
                // OutputString group it with internal; an unknown iDeviceType yields "".
                string Name = "";
                switch (iDeviceType)
                {
                    case (int)OutType.otInternal: Name = "UAPO3-Internal Stereo"; break;
                    case (int)OutType.otHeadpone: Name = HeadphoneString; break;
                    case (int)OutType.otExternal: Name = "UAPO3-External"; break;
                    case (int)OutType.otDockingStation: Name = "UAPO3-Docking Station"; break;
                }
                return Name;
            }
        }
        public string SpeakerString
        {
            get
            {
                // Registry value name per speaker group; docking station returns "Internal", so it
                // shares stored modes with internal speakers.
                string Name = "";
                switch (iDeviceType)
                {
                    case (int)OutType.otInternal: Name = "Internal"; break;
                    case (int)OutType.otHeadpone: Name = "Headphones"; break;
                    case (int)OutType.otExternal: Name = "External"; break;
                    case (int)OutType.otDockingStation: Name = "Internal"; break;
                }
                return Name;
            }
        }

        public string OutputString
        {
            get
            {
                // Label per output; headphone is "EXTERNAL 1" and external is "EXTERNAL 2",
                // matching DefaultExternal1 and DefaultExternal2.
                string Name = "";
                switch (iDeviceType)
                {
                    case (int)OutType.otInternal: Name = "INTERNAL"; break;
                    case (int)OutType.otHeadpone: Name = "EXTERNAL 1"; break;
                    case (int)OutType.otExternal: Name = "EXTERNAL 2"; break;
                    case (int)OutType.otDockingStation: Name = "INTERNAL"; break;
                }
                return Name;
            }
        }

        public void apoMicrophoneThread()
        {
            // Polls every 200 ms on its own thread until bTimeToClose; only a change of error code
            // from the previous one triggers a width change.
            IntPtr hCaptureMutex = IntPtr.Zero;
            int err, last_error = 0;
            do
            {
                hCaptureMutex = NativeMethods.OpenMutex(App.SYNCHRONIZE, false, @"Global\com.prilalio.captureapo3mutex");
                err = Marshal.GetLastWin32Error();
                Win32Exception win32Exception = new Win32Exception(err);
                string message = win32Exception.Message; // formatted message

                // Success neither changes the panel nor updates last_error, so a repeat of the
                // error seen before a success causes no new change.
                if (err != ERROR_SUCCESS && err != last_error)
                {
                    last_error = err;
                    if (err == ERROR_ACCESS_DENIED) // access denied error is typically RDP
                    {
                        // Display the GUI...munge the width by 149
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                        {
                            // Widths are swapped only between exactly 600 and 749, so any other
                            // width is left alone; Invoke waits for the UI thread to run the
                            // change.
                            if (this.basicPanel.Width == 600)
                                this.basicPanel.Width = 749;
                        }));
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                        {
                            if (this.basicPanel.Width == 749)
                                this.basicPanel.Width = 600;
                        }));
                    }
                }

                // be good and close handle, if opened
                if (hCaptureMutex != IntPtr.Zero)
                    NativeMethods.CloseHandle(hCaptureMutex);

                // The named mutex is opened and closed on each pass, so this thread never holds
                // it.
                System.Threading.Thread.Sleep(200);
            } while (bTimeToClose == false);
        }

        /// <summary>
        /// Gets a value from the input configuration enumerator that 
        /// corresponds to the given property name. If the property
        /// cannot be loaded then 'default_mode' is returned
        /// </summary>
        /// <param name="ce">the configuration enumerator to use</param>
        /// <param name="prop_name">the name of the config property we are looking for</param>
        /// <param name="default_mode">returned if the config property could not be loaded</param>
        /// <returns></returns>
        static string GetDefaultFromConfigFile(SRSAPOConfigEnumerator ce, string prop_name, string default_mode)
        {
            // If the indexer throws ArgumentException for a missing property the given default is
            // returned; other exceptions reach the caller.
            try
            {
                SRSAPOConfigProperty cp = ce[prop_name];
                default_mode = cp.Value;
            }
            catch (System.ArgumentException)
            {
            }
            return default_mode;
        }

        public bool apoInit()
        {
            // Stays false unless the endpoint exposes the extended interface and its module
            // reports "SS3D".
            bIntelGui = false;

            // create APO Controller object
            try
            {
                apoSystem = new SRSAPOSystem();
            }
            catch (Exception) // Failed to create the APO
            {
                MessageBox.Show("Failed to create APO instance", "RALMEDEX Sound");
                return false;
            }

            try
            {
                apoSystem.InitializeSystem(null);
            }
            catch (Exception) // Failed to initialize the APO
            {
                MessageBox.Show("Exception initializing the APO", "RALMEDEX Sound");
                return false;
            }

            if (apoSystem == null)
            {
                MessageBox.Show("Failed to initialize the APO", "RALMEDEX Sound");
                return false;
            }

            // get endpoint name
            bool retval;
            // A temporary notifier, released right after the lookup, used only to test which
            // endpoint is the default.
            using (DeviceSupport.AudioNotify an = new DeviceSupport.AudioNotify(this, null, false, false))
            {
                try
                {
                    retval = apoGetEndpoint(an);
                }
                catch (Exception)
                {
                    MessageBox.Show("Exception getting APO endpoint.", "RALMEDEX Sound");
                    return false;
                }
            }

            if (retval == false)
            {
                MessageBox.Show("Failed to find APO endpoint.", "RALMEDEX Sound");
                // This path also requests shutdown and sets bTimeToClose; App_Startup then shuts
                // down again and shows its own message as well.
                bTimeToClose = true; Application.Current.Shutdown();
                return false;
            }
            else
            {
                bAPOEnabled = true;
            }
            
            try
            {
                if (apoEndpoint != null)
                {
                    // The extended interface is optional; without it the app continues with
                    // bIntelGui false.
                    ISRSEndpointInfo5 ep5 = apoEndpoint as ISRSEndpointInfo5;
                    if (ep5 != null)
                    {
                        bIntelGui = false;
                        try
                        {
                            IDTSAPOIntelDSP intelInterface = ep5.GetIntelInterface();
                            if (intelInterface != null)
                            {
                                inteldspapo = intelInterface as IDTSAPOIntelDSP2;
                                if (inteldspapo != null)
                                {
                                    string moduleName, moduleGuid;
                                    inteldspapo.GetModuleInfo(out moduleName, out moduleGuid);

                                    // Only an exact module name "SS3D" switches the endpoint to
                                    // the DSP config; any exception here just leaves bIntelGui
                                    // false.
                                    if (moduleName.Equals("SS3D"))
                                    {
                                        bIntelGui = true;
                                        apoEndpoint.SetConfig(SRSAPOEndpointConfig.kSRSAPO_EPCfg_DSP);
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            bIntelGui = false;
                        }
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("APO Endpoint access failed", "RALMEDEX Sound");
                return false;
            }

            const int NUM_APO_PARAMS = (int)ParamId.PS2_COUNT; // SEE:  PS2_PARAM_COUNT 
            // Must exist before the speaker-type command at the end of this method, which writes
            // effect flags into it.
            apoParams = new long[NUM_APO_PARAMS];

            try
            {
                SRSAPOConfigEnumerator ce = apoEndpoint.config_enum;
                SRSAPOConfigProperty sp;

                sp = ce["Product Name"];
                // A missing "Product Name" throws and fails initialization, unlike the default
                // modes, which fall back to built-in names.
                ProductName = sp.Value;

                // Default operating modes
                DefaultInternal = GetDefaultFromConfigFile(ce, "Default Internal", "UAPO3-Surround");
                DefaultExternal1 = GetDefaultFromConfigFile(ce, "Default External1", "UAPO3-Surround");
                DefaultExternal2 = GetDefaultFromConfigFile(ce, "Default External2", "UAPO3-Baseline");

                if (apoEndpoint != null)
                {
                    // The previous field is normally still null here, so only the current mode is
                    // really set.
                    apoPrevOperatingMode = apoCurrentOperatingMode;
                    apoCurrentOperatingMode = apoEndpoint.OpMode;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                MessageBox.Show("APO Endpoint access failed", "RALMEDEX Sound");
                return false;
            }


            // Long-lived notifier bound to this endpoint; its callbacks invoke the
            // NotificationCallback methods above.
            audioNotify = new DeviceSupport.AudioNotify(this, apoEndpoint.RegistryPath, true, false);
            FormFactor ff = audioNotify.GetEndpointFormFactor(apoEndpoint.RegistryPath);
            // Last speaker modes, read before the speaker-type command below may restore one.
            GetLastModeRegistryKey(ref LastOpModeInt, ref LastOpModeExt);

            // speaker type (external, internal, headphone)
            if (ff != FormFactor.Unknown)
            {
                // Same form-factor mapping as SpeakerTypeChangedInRegistry; an unknown form factor
                // sends no speaker type, so iDeviceType keeps its value.
                int speaker_change = -1;
                switch (ff)
                {
                    case FormFactor.Speakers:
                        speaker_change = (int)OutType.otInternal;
                        break;
                    case FormFactor.Headphones:
                        speaker_change = (int)OutType.otExternal;
                        break;
                    case FormFactor.Headset:
                        speaker_change = (int)OutType.otHeadpone;
                        break;
                }
                if (speaker_change != -1)
                {
                    apoCommand(ApoCommand.apoPutSpeakerType, speaker_change);
                }
            }

            return true;
        }

        // note: there are 2 endpoints
        // - "NON-APO" endpoint (i.e. endpoint without the DSP app running)
        // - "APO" endpoint (i.e. endpoint WITH DSP running)
        // ApoGetEndpoint() gets the APO enpoint so that we can talk to it
        // AudioNotify gets the NON-APO endpoint so that we can get FormFactor of endpoint
        // (AudioNotify.GetEndpointFormFactor(APO-Endpoint.RegistryPath));
        public bool apoGetEndpoint(AudioNotify audio_notify_temp)
        {
            // apoEndpointCheck keeps the first endpoint found, used as a fallback when none is the
            // default.
            SRSCOMEndpointInfo ep = null;
            SRSCOMEndpointInfo apoEndpointCheck = null;

            ISRSEndpointEnumerator se = apoSystem.EnumerateSRSEndpoints();
            if (se == null)
            {
                MessageBox.Show("EnumerateSRSEndpoints returned nothing");
                return false;
            }

            while (true)
            {
                if (se == null)
                {
                    if (apoEndpointCheck != null)
                    {
                        apoEndpoint = apoEndpointCheck;
                        return true;
                    }
                    break;
                }
                // At the end of the enumeration the first endpoint is returned if any was seen; an
                // empty enumeration returns false.
                ep = se.Next();
                if (ep == null)
                {
                    if (apoEndpointCheck != null)
                    {
                        apoEndpoint = apoEndpointCheck;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                // The first endpoint is recorded before the default test, so with a single
                // endpoint it is selected either way.
                if (apoEndpointCheck == null)
                {
                    apoEndpointCheck = ep;
                }

                string guid_temp = ep.RegistryPath;

                // we must compare to the endpoint GUID part of the name.
                // So first, get endpoint guid part from registry path
                int brace_loc = ep.RegistryPath.LastIndexOf('{'); // this method is apparently more flexible
                // Takes the text from the last '{' onward, so a path ending "...}.{X}" passes
                // "{X}" to the default-endpoint test; a path with no brace is used whole.
                if (brace_loc != -1)
                {
                    guid_temp = ep.RegistryPath.Substring(brace_loc);
                }

                // IsDefaultEndpoint returns true only for the default.
                if (audio_notify_temp.IsDefaultEndpoint(guid_temp) == true)
                {
                    // The default endpoint wins even if others were enumerated before it.
                    apoEndpoint = ep;
                    return true;
                }
            } // end of While

            return false;
        }

        public string HeadphoneString
        {
            get
            {
                return headphoneString;
            }
            set
            {
                headphoneString = value;
            }
        }
        // Define Operating Mode references relative to endpoint's output type
        public void SetOperatingModeReferences()
        {
            // The three target names are complete mode names; for external speakers the suffix is
            // "UAPO3-External Stereo".
            string baseline, s3d, surround;
            string epo = "";
            switch (iDeviceType)
            {
                case (int)OutType.otInternal: epo = "UAPO3-Internal Stereo"; break;
                case (int)OutType.otHeadpone: epo = HeadphoneString; break;
                case (int)OutType.otExternal: epo = "UAPO3-External Stereo"; break;
                case (int)OutType.otDockingStation: epo = "UAPO3-Docking Station"; break;
            }

            // An unknown iDeviceType gives empty suffixes such as "ApoOpMode:UAPO3-Baseline/",
            // which match no mode.
            baseline = "ApoOpMode:UAPO3-Baseline/" + epo;
            s3d = "ApoOpMode:UAPO3-3D/" + epo;
            surround="ApoOpMode:UAPO3-Surround/" + epo;

            string str;
            SRSAPOOpModeEnumerator opModeEnumerator = apoEndpoint.GetOpModeEnumerator();
            SRSOperatingMode op_mode = opModeEnumerator.Next();
            while (op_mode != null)
            {
                // get "Name" attribute for <OperatingMode> in APO XML's 'TheatreProcessingMode'
                str = op_mode.Name;
                // Exact comparison: a reference with no matching mode keeps the value from an
                // earlier call, or null.
                if (str == baseline)
                {
                    apoBaselineOperatingMode = op_mode;
                }
                else if (str == s3d)
                {
                    apo3DOperatingMode = op_mode;
                }
                else if (str == surround)
                {
                    apoSurroundOperatingMode = op_mode;
                }
                op_mode = opModeEnumerator.Next();
            }
        }
        public void apoPullValues()
        {
            const int NUM_APO_PARAMS = (int)ParamId.PS2_COUNT; // SEE:  PS2_PARAM_COUNT 
            // Calls Get once for each ParamId from 0 to PS2_COUNT − 1, passing the cached value of
            // each entry.
            for (int i = 0; i < NUM_APO_PARAMS; i++)
            {
                Get((ParamId)i, apoParams[i]);
            }
        }

        //
        // CheckName --
        // Check if the OpModeName contains Str1 and Str2.
        // Used for determining a mode with a particular headphone.
        //
        public static bool CheckName(string strCheck, string str1, string str2)
        {
            // Case-sensitive, culture-aware substring tests; an empty str1 or str2 matches every
            // name, since IndexOf("") returns 0.
            if (strCheck.IndexOf(str1) == -1)
                return false;

            if (strCheck.IndexOf(str2) == -1)
                return false;

            return true;
        }

        private static bool SetOperatingModeValue(SRSOperatingMode op_mode, string uts, long n)
        {
            // Returns false for a null mode, a missing control or a failed lookup; every exception
            // is swallowed.
            bool bRetval = false;
            try
            {
                if (op_mode != null)
                {
                    SRSAPOControlEnumerator ce = op_mode[SRSAPOControlType.kSRSAPO_Cont_Public];
                    ISRSAPOControlEnumerator2 ce2 = ce as ISRSAPOControlEnumerator2;
                    if (ce2 != null)
                    {
                        SRSAPOCOMControl sc;
                        try
                        {
                            sc = ce2.GetControlFromName(uts);
                        }
                        catch (Exception)
                        {
                            return (bRetval);
                        }
                        if (sc != null)
                        {
                            // The long is cast to int unchecked, so values outside the int range
                            // wrap; 4294967297 becomes 1.
                            sc.Value = (int)n;
                            bRetval = true;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return (bRetval);
        }

        /// <summary>
        /// These four wrappers differ only in the mode they write: the current mode or one of the
        /// references from SetOperatingModeReferences.
        /// </summary>
        public bool SetUTSControl(string uts, long n)
        {
            return (SetOperatingModeValue(apoCurrentOperatingMode, uts, n));
        }
        public bool SetUTSControlBaseline(string uts, long n)
        {
            return (SetOperatingModeValue(apoBaselineOperatingMode, uts, n));
        }
        public bool SetUTSControl3D(string uts, long n)
        {
            return (SetOperatingModeValue(apo3DOperatingMode, uts, n));
        }
        public bool SetUTSControlSurround(string uts, long n)
        {
            return (SetOperatingModeValue(apoSurroundOperatingMode, uts, n));
        }

        public void SetUTSControlForSameSpeakerType(string uts, long value)
        {
            string epo;
            // Speaker part chosen from the cached PS2_OUT_TYPE; any value other than headphone,
            // external or docking station counts as internal.
            if ((int)apoParams[(int)ParamId.PS2_OUT_TYPE] == (int)OutType.otHeadpone)
                epo = "UAPO3-Headphone";
            else if ((int)apoParams[(int)ParamId.PS2_OUT_TYPE] == (int)OutType.otExternal)
                epo = "UAPO3-External Stereo";
            else if ((int)apoParams[(int)ParamId.PS2_OUT_TYPE] == (int)OutType.otDockingStation)
                epo = "UAPO3-Docking Station";
            else
                epo = "UAPO3-Internal Stereo";

            // search through all operating modes
            // for those related to the active endpoint
            try
            {
                SRSAPOOpModeEnumerator opModeEnumerator = apoEndpoint.GetOpModeEnumerator();
                SRSOperatingMode op_mode = opModeEnumerator.Next();

                while (op_mode != null)
                {
                    // get "Name" attribute for <OperatingMode> in APO XML's 'TheatreProcessingMode'
                    string s = op_mode.Name;

                    // Writes to every Baseline, 3D and Surround mode for this speaker; because the
                    // test is by substring, "UAPO3-Headphone" also covers mode names that merely
                    // contain it.
                    if (CheckName(s, epo, "UAPO3-3D") || CheckName(s, epo, "UAPO3-Surround") || CheckName(s, epo, "UAPO3-Baseline"))
                    {
                        SRSAPOControlEnumerator ce = op_mode[SRSAPOControlType.kSRSAPO_Cont_Public];
                        ISRSAPOControlEnumerator2 ce2 = ce as ISRSAPOControlEnumerator2;
                        if (ce2 != null)
                        {
                            SRSAPOCOMControl sc = ce2.GetControlFromName(uts);
                            if (sc != null)
                            {
                                sc.Value = (int)value;
                            }
                        }
                    }
                    op_mode = opModeEnumerator.Next();
                }
            }
            catch (Exception)
            {
            }
        }

        public void SetGlobalDSPEnable(string uts, long value)
        {
            // search through all operating modes
            // for those related to the active endpoint
            try
            {
                // Writes the control in every mode of the endpoint, whatever its speaker; an
                // exception stops the loop, leaving earlier modes already updated.
                SRSAPOOpModeEnumerator opModeEnumerator = apoEndpoint.GetOpModeEnumerator();
                SRSOperatingMode op_mode = opModeEnumerator.Next();

                while (op_mode != null)
                {
                    SRSAPOControlEnumerator ce = op_mode[SRSAPOControlType.kSRSAPO_Cont_Public];
                    ISRSAPOControlEnumerator2 ce2 = ce as ISRSAPOControlEnumerator2;
                    if (ce2 != null)
                    {
                        SRSAPOCOMControl sc = ce2.GetControlFromName(uts);
                        if (sc != null)
                        {
                            sc.Value = (int)value;
                        }
                    }
                    op_mode = opModeEnumerator.Next();
                }
            }
            catch (Exception)
            {
            }
        }

        public bool GetUTSControl(string uts, out long n)
        {
            // n is 0 whenever false is returned; lookup exceptions are not caught here and reach
            // the caller.
            n = 0;

            if (apoCurrentOperatingMode == null)
                return false;

            bool bRetval = false;
            SRSAPOControlEnumerator ce = apoCurrentOperatingMode[SRSAPOControlType.kSRSAPO_Cont_Public];
            ISRSAPOControlEnumerator2 ce2 = ce as ISRSAPOControlEnumerator2;
            if (ce2 != null)
            {
                SRSAPOCOMControl sc = ce2.GetControlFromName(uts);
                if (sc != null)
                {
                    n = sc.Value;
                    bRetval = true;
                }
            }
            return (bRetval);
        }

        public bool GetUTSProperty(out string value)
        {
            if (apoCurrentOperatingMode == null)
            {
                value = "";
                return false;
            }

            // Guarded by the current mode but read from the endpoint config; a missing "Product
            // Name" throws to the caller.
            SRSAPOConfigEnumerator ce = apoEndpoint.config_enum;
            SRSAPOConfigProperty sp;

            sp = ce["Product Name"];
            value = sp.Value;
            return true;
        }

        public enum ApoCommand
        {
            /// <summary>
            /// Commands handled by apoCommand; apoNumCommands is a count and reaches the default
            /// branch.
            /// </summary>
            apoGetParams,
            apoPutEnable,
            apoPutSpeakerType,
            apoPutVoiceMode,
            apoPutDualMicrophone,
            apoPutAutoEchoCancel,
            apoPutNoiseReduction,
            apoPutSurround,
            apoPut3D,
            apoPutTruVolume,
            apoPutBassBoost,
            apoPutGeqEnable,
            apoPutBass,
            apoPutClarity,
            apoPutDefinition,
            apoPutGeq1,
            apoPutGeq2,
            apoPutGeq3,
            apoPutGeq4,
            apoPutGeq5,
            apoPutGeq6,
            apoPutGeq7,
            apoPutGeq8,
            apoPutGeq9,
            apoPutGeq10,
            apoNumCommands
        };

        public enum OperatingMode
        {
            /// <summary>
            /// Mode categories; _eCount equals the number of members before it, 10.
            /// </summary>
            _eInternal,
            _eHeadphone,
            _eExternal,
            _eDockingStation,
            _eBasic,
            _eSurround,
            _eThreeDee,
            _eOff,
            _eVoice,
            _eBassBoost,
            _eCount
        };

        public enum OutType
        {
            /// <summary>
            /// Numbering shared with PS2_OUT_TYPE and iDeviceType: internal 0, headphone 1,
            /// external 2, docking station 3; otCount (4) is the upper bound in CurrentOutputType.
            /// </summary>
            otInternal,
            otHeadpone,
            otExternal,
            otDockingStation,
            otCount
        };

        /// <summary>
        /// Speaker types the panels send with apoPutSpeakerType (OutType numbering).
        /// </summary>
        public enum SpeakerType
        {
            Internal = 0,
            Headphone = 1,
            External = 2
        };

        /// <summary>
        /// Values of iDeviceType; Omni is the docking station.
        /// </summary>
        public enum Device
        {
            Speaker = 0,
            Headphone = 1,
            External = 2,
            Omni = 3
        };

        /// <summary>
        /// iPanel values; NONE equals the basic panel's 0, so the tray restores a hidden Basic.
        /// </summary>
        public enum ADVPanel
        {
            NONE = 0
        };

        public enum ParamId
        {
            /// <summary>
            /// Indexes into apoParams; the order fixes each parameter's slot, and PS2_COUNT (27)
            /// sizes the array.
            /// </summary>
            PS2_POWER,
            PS2_EFFECT_SURR,
            PS2_EFFECT_OFF,
            PS2_EFFECT_VOL,
            PS2_EFFECT_3D,
            PS2_EFFECT_BASS_BOOST,
            PS2_OUT_TYPE,
            PS2_BASS,
            PS2_DEFINITION,
            PS2_CLARITY,
            PS2_GEQ_0,
            PS2_GEQ_1,
            PS2_GEQ_2,
            PS2_GEQ_3,
            PS2_GEQ_4,
            PS2_GEQ_5,
            PS2_GEQ_6,
            PS2_GEQ_7,
            PS2_GEQ_8,
            PS2_GEQ_9,
            PS2_GEQ_ENABLE,
            PS2_DEFAULT,
            PS2_PRODUCT,
            PS2_EFFECT_VOICE,
            PS2_NR,
            PS2_DUAL_MIC,
            PS2_AEC,
            PS2_COUNT
        };

        public enum ProductType
        {
            /// <summary>
            /// Product kinds; productCount is the number of members before it.
            /// </summary>
            PremiumSound,
            PremiumSound2,
            TruBassPlus,
            PremiumVoicePro2,
            productCount
        };

        /// <summary>
        /// Note: ALL values must be set explicitly
        /// OUTPUT: one of: HEADPHONE, EXTERNAL or INTERNAL
        /// VOICE: on or off; UI shows a setting 'voice' as a radio button
        /// </summary>
        /// <param name="iCommand"></param>
        /// <param name="iValue"></param>
        /// <returns></returns>
        public bool apoCommand(ApoCommand iCommand, int iValue)
        {
                try
                {
                    // Any exception from a Set or a mode operation returns false; an unknown
                    // command shows a message yet still returns true.
                    switch (iCommand)
                    {
                        case ApoCommand.apoGetParams:
                            apoPullValues();
                            break;
                        case ApoCommand.apoPutEnable:
                            Set(ParamId.PS2_POWER, iValue, true);
                            break;
                        case ApoCommand.apoPutSpeakerType:
                        {
                            // speaker ID (external, internal)  set param(iValue)
                            iDeviceType = iValue;
                            // The mode name is taken before SetApoModeFromRegistryKey rewrites the
                            // effect flags for the new iDeviceType.
                            string op_mode_name = GetOpMode();
                            SetApoModeFromRegistryKey();

                            // In an Off mode, non-headphone outputs get the Off effect with
                            // processing enabled, while headphones get processing disabled.
                            if (op_mode_name.IndexOf("UAPO3-Off", StringComparison.OrdinalIgnoreCase) != -1)
                            {
                                if (iDeviceType != (int)OutType.otHeadpone)
                                {
                                    apoParams[(int)ParamId.PS2_EFFECT_SURR] = 0; apoParams[(int)ParamId.PS2_EFFECT_3D] = 0; apoParams[(int)ParamId.PS2_EFFECT_OFF] = 1;
                                    apoCurrentOperatingMode.APOEnable = 1;
                                }
                                else
                                    apoCurrentOperatingMode.APOEnable = 0;
                            }
                            else if (iDeviceType != (int)OutType.otHeadpone && resetAllJustPressed == false) // switched from headphone mode to speaker
                            {
                                // restore the last speaker mode
                                apoParams[(int)ParamId.PS2_EFFECT_OFF] = 0;
                                // LastOpModeInt and LastOpModeExt hold ParamId values
                                // (PS2_EFFECT_3D is 4, PS2_EFFECT_SURR is 1). A docking station
                                // (3) matches neither test, so for it only the cleared Off flag
                                // applies. The whole branch is skipped once after Reset all, for
                                // its own speaker-type command.
                                if ((LastOpModeInt == (int)ParamId.PS2_EFFECT_3D && iDeviceType == (int)OutType.otInternal) ||
                                    (LastOpModeExt == (int)ParamId.PS2_EFFECT_3D && iDeviceType == (int)OutType.otExternal))
                                {
                                    apoParams[(int)ParamId.PS2_EFFECT_3D] = 1;
                                }
                                else if ((LastOpModeInt == (int)ParamId.PS2_EFFECT_SURR && iDeviceType == (int)OutType.otInternal) ||
                                    (LastOpModeExt == (int)ParamId.PS2_EFFECT_SURR && iDeviceType == (int)OutType.otExternal))
                                {
                                    apoParams[(int)ParamId.PS2_EFFECT_SURR] = 1;
                                }
                            }
                            // Cleared after every speaker-type command, so the skip after Reset
                            // all applies only once.
                            resetAllJustPressed = false;

                            // Only 0 to 3 are sent as PS2_OUT_TYPE; any other value has already
                            // changed iDeviceType but sends no output type.
                            switch (iValue)
                            {
                                case (int)OutType.otInternal: // internal stereo
                                    Set(ParamId.PS2_OUT_TYPE, (int)OutType.otInternal, true);
                                    break;
                                case (int)OutType.otHeadpone: // headphone
                                    Set(ParamId.PS2_OUT_TYPE, (int)OutType.otHeadpone, true);
                                    break;
                                case (int)OutType.otExternal: // external1
                                    Set(ParamId.PS2_OUT_TYPE, (int)OutType.otExternal, true);
                                    break;
                                case (int)OutType.otDockingStation: // Docking Station
                                    Set(ParamId.PS2_OUT_TYPE, (int)OutType.otDockingStation, true);
                                    break;
                            }
                            break;
                        }
                        case ApoCommand.apoPutVoiceMode:
                            Set(ParamId.PS2_EFFECT_VOICE, iValue, true);
                            break;
                        case ApoCommand.apoPutDualMicrophone:
                            Set(ParamId.PS2_DUAL_MIC, iValue, true);
                            break;
                        case ApoCommand.apoPutAutoEchoCancel:
                            Set(ParamId.PS2_AEC, iValue, true);
                            break;
                        case ApoCommand.apoPutNoiseReduction:
                            // Keeps bNoiseReductionOn in step with the value sent, treating any
                            // nonzero value as on.
                            Set(ParamId.PS2_NR, iValue, true);
                            if (iValue == 0)
                                bNoiseReductionOn = false;
                            else
                                bNoiseReductionOn = true;
                            break;
                        case ApoCommand.apoPutSurround:
                            Set(ParamId.PS2_EFFECT_SURR, iValue, true);
                            break;
                        case ApoCommand.apoPut3D:
                            Set(ParamId.PS2_EFFECT_3D, iValue, true);
                            break;
                        case ApoCommand.apoPutTruVolume:
                            Set(ParamId.PS2_EFFECT_VOL, iValue, true);
                            break;
                        case ApoCommand.apoPutBassBoost:
                            Set(ParamId.PS2_EFFECT_BASS_BOOST, iValue, true);
                            break;
                        case ApoCommand.apoPutGeqEnable:
                            Set(ParamId.PS2_GEQ_ENABLE, iValue, true);
                            break;
                        case ApoCommand.apoPutBass:
                            Set(ParamId.PS2_BASS, iValue, true);
                            break;
                        case ApoCommand.apoPutClarity:
                            Set(ParamId.PS2_CLARITY, iValue, true);
                            break;
                        case ApoCommand.apoPutDefinition:
                            Set(ParamId.PS2_DEFINITION, iValue, true);
                            break;
                        case ApoCommand.apoPutGeq1:
                            Set(ParamId.PS2_GEQ_0, iValue, true);
                            break;
                        case ApoCommand.apoPutGeq2:
                            Set(ParamId.PS2_GEQ_1, iValue, true);
                            break;
                        case ApoCommand.apoPutGeq3:
                            Set(ParamId.PS2_GEQ_2, iValue, true);
                            break;
                        case ApoCommand.apoPutGeq4:
                            Set(ParamId.PS2_GEQ_3, iValue, true);
                            break;
                        case ApoCommand.apoPutGeq5:
                            Set(ParamId.PS2_GEQ_4, iValue, true);
                            break;
                        case ApoCommand.apoPutGeq6:
                            Set(ParamId.PS2_GEQ_5, iValue, true);
                            break;
                        case ApoCommand.apoPutGeq7:
                            Set(ParamId.PS2_GEQ_6, iValue, true);
                            break;
                        case ApoCommand.apoPutGeq8:
                            Set(ParamId.PS2_GEQ_7, iValue, true);
                            break;
                        case ApoCommand.apoPutGeq9:
                            Set(ParamId.PS2_GEQ_8, iValue, true);
                            break;
                        case ApoCommand.apoPutGeq10:
                            Set(ParamId.PS2_GEQ_9, iValue, true);
                            break;
                        default:
                            MessageBox.Show("Unknown command");
                            break;
                    }
                }
                catch (Exception)
                {
                    // Returns false without rolling back; effect flags or iDeviceType changed
                    // before the exception stay changed.
                    return (false);
                }

            return (true);

        }

        // Remember the position of the visible panel
        public void GetPos()
        {
            // Only panels 0 and 2 are recorded; any other iPanel keeps the previous position.
            switch (iPanel)
            {
                case 0: iLeft = (int)basicPanel.Left; iTop = (int)basicPanel.Top; break;
                case 2: iLeft = (int)advancedPanel.Left; iTop = (int)advancedPanel.Top; break;
            }
        }

        /// <summary>
        /// RegisterWindowMessage gives the same id for the same string in every process, so the
        /// broadcast from a second instance is recognized by the first.
        /// </summary>
        public static readonly int WM_SHOWFIRSTINSTANCE = NativeMethods.RegisterWindowMessage("WM_SHOWFIRSTINSTANCE");
        public void ShowBasic()
        {
            // The position is taken while iPanel still names the panel being left, and iPanel is
            // set to 0 only after the swap.
            GetPos();


            // Query APO for current settings
            apoPullValues();

            // Move to previous window
            basicPanel.Left = iLeft;
            basicPanel.Top = iTop;

            basicPanel.SetUI();
            advancedPanel.InvalidateVisual();

            // Swap modes
            basicPanel.Show();
            advancedPanel.Hide();
            iPanel = 0;
        }
        public void ShowAdvanced()
        {
            GetPos();
            // ShowAdvanced sets iPanel right after GetPos, so the Basic panel's position is the
            // one recorded.
            iPanel = 2;

            // Query APO for current settings
            apoPullValues();

            // Move to previous window
            advancedPanel.Left = iLeft;
            advancedPanel.Top = iTop;

            advancedPanel.SetUI();
            advancedPanel.InvalidateVisual();

            // Swap modes
            advancedPanel.Show();
            basicPanel.Hide();
        }
        public void SetNotificationTrayIconState()
        {
            // nIcon exists only when ShowTaskbarIcon was true at startup, so the same test guards
            // against a null icon.
            if (ShowTaskbarIcon)
            {
                if (bPowerOn)
                    nIcon.Icon = iconEnabled;
                else
                    nIcon.Icon = iconDisabled;
            }
        }
        public Dictionary<string, string> getCustomHeadphoneNames()
        {
            Dictionary<string, string> hpNames = new Dictionary<string, string>();

            SRSAPOConfigEnumerator ce = apoEndpoint.config_enum;
            try
            {
                // Reads "Headphone 1", "Headphone 2" and so on until a lookup throws
                // ArgumentException; with entries 1, 2 and 4 only the first two are returned.
                int cnt = 1;
                while (true)
                {
                    string config_property_name = "Headphone " + cnt;

                    SRSAPOConfigProperty sp = ce[config_property_name];

                    // Keys are the config property names, which become the menu items'
                    // opModeValue; values are the names shown in the menu.
                    hpNames.Add(config_property_name, sp.Value);
                    ++cnt;
                }
            }
            catch (System.ArgumentException)
            {
            }

            return hpNames;
        }
        public Dictionary<string, string> getHeadphoneList()
        {
            Dictionary<string, string> hpNames = getCustomHeadphoneNames();
            // Added last, so in the menu the standard entry follows the custom ones; its key
            // "Headphone" cannot clash with the numbered keys.
            hpNames.Add("Headphone", "Standard Headphones");

            return hpNames;
        }
        public class HPMenuItem : MenuItem
        {
            /// <summary>
            /// A WPF menu item that carries the headphone key for the click handler.
            /// </summary>
            public HPMenuItem(string opModeValue_)
            {
                this.opModeValue = opModeValue_;
            }
            public string opModeValue { get; set; }
        }
        public ContextMenu createHeadphoneMenu(Dictionary<string, string> hpNames, RoutedEventHandler handler)
        {
            ContextMenu hpMenu = new ContextMenu();

            // opModeName stays null when there is no endpoint or mode; the EndsWith check below
            // then needs a non-null name whenever custom entries exist.
            string opModeName = null;
            if (apoEndpoint != null)
            {
                SRSOperatingMode om = apoEndpoint.OpMode;
                if (om != null)
                {
                    opModeName = om.Name;
                }
            }
            bool bHpChecked = false;
            int stdHpIndex = -1;

            // One brush is shared by all items, giving every entry the same bold colored text.
            SolidColorBrush scb = new SolidColorBrush(Color.FromRgb(241, 101, 33));

            foreach (KeyValuePair<string, string> hp in hpNames)
            {
                HPMenuItem mi = new HPMenuItem(hp.Key);
                mi.Header = hp.Value;
                mi.Foreground = scb;
                mi.FontWeight = FontWeights.Bold;

                mi.Click += handler;
                int added_at_index = hpMenu.Items.Add(mi);

                // The standard entry is recognized by its header text, and its index is kept for
                // the fallback.
                if (String.Compare(mi.Header.ToString(), "Standard Headphones") != 0)
                {
                    // A custom entry is checked when its key ends the current mode name, so
                    // "Headphone 1" does not match "Headphone 12".
                    if (opModeName.EndsWith(mi.opModeValue))
                    {
                        mi.IsChecked = true;
                        bHpChecked = true;
                    }
                }
                else
                {
                    stdHpIndex = added_at_index;
                }
            }

            // When no custom entry matches the current mode, the standard headphones entry is
            // checked instead, so at most one custom entry or the standard one is checked.
            if (!bHpChecked && stdHpIndex != -1)
            {
                HPMenuItem mi = (HPMenuItem)hpMenu.Items[stdHpIndex];
                mi.IsChecked = true;
            }

            return hpMenu;
        }
    }
}
