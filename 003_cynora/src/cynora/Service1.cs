/*
 * Runs as a Windows service that, on start, asks the SRS APO system for its audio endpoints,
 * builds a DeviceSupport.AudioNotify notifier for each, switches every endpoint to DSP
 * configuration and picks an operating mode from each endpoint's form factor. A WMI watcher on one
 * registry value under the first endpoint's FxProperties key then switches endpoints between
 * docking-station and internal-stereo modes, unless any endpoint reports a headset.
 * audio_notify_list is the shared state: it is filled in OnStart, read by the watcher handler and
 * SpeakerTypeChangedInRegistry, and emptied in OnStop. StartRegistryWatcher must run after the
 * list is filled, since it sets sDockingStationKey, which IsDockingStationConnected reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Management;
using System.ServiceProcess;
using Microsoft.Win32;
using DeviceSupport;
using MelveVel;

namespace cynora
{
    public partial class Service1 : ServiceBase, DeviceSupport.NotificationCallback
    {
        /// <summary>
        /// Only the designer setup runs here; endpoint discovery waits until OnStart.
        /// </summary>
        public Service1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Pairs an enumerated endpoint with the notifier built from its registry path, so handlers
        /// can match an entry by path and still reach the endpoint to change its mode.
        /// </summary>
        private struct EndpointInfo
        {
            public SRSCOMEndpointInfo endpoint_info;
            public DeviceSupport.AudioNotify audio_notify;
        }

        /// <summary>
        /// An empty list keeps the watcher from starting and makes every handler loop do nothing.
        /// </summary>
        private List<EndpointInfo> audio_notify_list = new List<EndpointInfo>();

        private SRSAPOSystem apo_system = null;
        protected override void OnStart(string[] args)
	    {
            // Any setup failure is swallowed: entries added before the failure stay in the list,
            // and the watcher and mode setup below still run for them.
            try
            {
                // Initialize the controller.
                apo_system = new SRSAPOSystem();
                apo_system.InitializeSystem("");

                // Extract all the endpoints.
                SRSEndpointEnumerator ep_enumerator = apo_system.EnumerateSRSEndpoints();
                if (ep_enumerator != null)
                {
                    SRSCOMEndpointInfo ei = ep_enumerator.Next();
                    while (ei != null)
                    {
                        EndpointInfo internal_list_entry = new EndpointInfo();
                        // The service passes itself as the notification callback for this
                        // endpoint's registry path.
                        internal_list_entry.audio_notify = new DeviceSupport.AudioNotify(this, ei.RegistryPath, true, true);
                        internal_list_entry.audio_notify.SetupConfigFiles();
                        internal_list_entry.endpoint_info = ei;
                        audio_notify_list.Add(internal_list_entry);
                        // Move to the next endpoint
                        ei = ep_enumerator.Next();
                    }
                }
            }
            catch (System.Exception)
            {
            }
            // Must follow enumeration because it reads the first list entry; its false result is
            // ignored.
            StartRegistryWatcher();
            // DSP configuration is applied before the form-factor modes below are chosen.
            EnableAllDSPEndpoints();
            if (audio_notify_list.Count != 0)
            {
                foreach (EndpointInfo ei in audio_notify_list)
                {
                    string reg_path = ei.endpoint_info.RegistryPath;
                    // An UNKNOWN form factor is skipped, so that endpoint keeps whatever mode it
                    // already has.
                    DeviceSupport.FormFactor form_factor = ei.audio_notify.GetEndpointFormFactor(reg_path);
                    if (form_factor != DeviceSupport.FormFactor.UNKNOWN)
                        SpeakerTypeChangedInRegistry(ei.endpoint_info.RegistryPath, form_factor);
                }
            }
	    }
        /// <summary>
        /// Stays null when there are no endpoints or no GUID, which is why OnStop checks it.
        /// </summary>
        public ManagementEventWatcher watcher;

        bool StartRegistryWatcher()
        {
            if (audio_notify_list.Count == 0)
                return false;

            // Only the first endpoint's GUID is used, so a single key is watched for all
            // endpoints.
            EndpointInfo first_endpoint = audio_notify_list.ElementAt(0);
            DeviceSupport.AudioSupport audio_support = new DeviceSupport.AudioSupport();
            string guid = audio_support.GetEndpointGuidFromAPOEndpoint(first_endpoint.endpoint_info.RegistryPath);
            // Returning here leaves sDockingStationKey unset.
            if (guid == "")
                return false;
            
            // For a GUID g the watched key is
            // HKLM\Software\Microsoft\Windows\CurrentVersion\MMDevices\Audio\Render\g\FxProperties.
            sDockingStationKey = string.Format("Software\\Microsoft\\Windows\\CurrentVersion\\MMDevices\\Audio\\Render\\{0}\\FxProperties", guid);
            try
            {
                // WQL string literals need each backslash doubled, hence the Replace; the doubled
                // braces are format escapes that yield single braces in the value name, so only
                // changes to that one value raise events.
                string query = string.Format(@"SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE' AND KeyPath = '{0}' AND ValueName='{{3BA0CD54-830F-4551-A6EB-F3EAB68E3700}},13'", 
                    sDockingStationKey.Replace("\\", "\\\\"));
                WqlEventQuery dockingQuery = new WqlEventQuery(query);
                watcher = new ManagementEventWatcher(dockingQuery);
                watcher.EventArrived += new EventArrivedEventHandler(watcher_EventArrived);
                watcher.Start();
            }
            catch (ManagementException)
            {
            }
            
            // Also reached after a ManagementException, so true does not prove the watcher is
            // running.
            return true;
        }

        /// <summary>
        /// Puts every collected endpoint into DSP configuration. An endpoint that refuses is
        /// skipped, and the others are still set.
        /// </summary>
        void EnableAllDSPEndpoints()
        {
            foreach (EndpointInfo ei in audio_notify_list)
            {
                try
                {
                    ei.endpoint_info.SetConfig(SRSAPOEndpointConfig.kSRSAPO_EPCfg_DSP);
                }
                catch (System.Exception)
                {
                }
            }
        }

        public bool IsHeadsetConnected(SRSCOMEndpointInfo eif)
        {
            // Starts true, so an endpoint that cannot be cast to ISRSEndpointInfo4 counts as
            // having a headset, which makes the watcher handler leave all modes alone.
            bool headset_connected = true;
            DeviceSupport.AudioSupport audio_support = new DeviceSupport.AudioSupport();
            try
            {
                ISRSEndpointInfo4 ei = (ISRSEndpointInfo4)eif;
                headset_connected = (ei.HeadsetConnected != 0);
                // For endpoints with this vendor ID, a value under HKLM overrides the endpoint's
                // flag: exactly "1" means connected and anything else means not; a missing key or
                // value keeps the endpoint's flag.
                if(audio_support.IsVendorID(ei.RegistryPath, "VEN_111D"))
                {
                    // For VEN_111D check for HP Specific Keys
                    using (RegistryKey localkey = Registry.LocalMachine.OpenSubKey("Software\\IDT\\State", false))
                    {
                        if (localkey != null)
                        {
                            System.Object HP = localkey.GetValue("HP");
                            if (HP != null)
                            {
                                string HPstring = HP.ToString();
                                headset_connected = (HPstring.CompareTo("1") == 0);
                            }
                        }
                    }
                }
            }
            catch (System.InvalidCastException)
            {
            }
            return headset_connected;
        }
        
        /// <summary>
        /// Raised by the WMI watcher when the watched value changes; a headset on any endpoint ends
        /// the handler before any mode is changed.
        /// </summary>
        private void watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            string run_mode = "";
            string default_op = "";
            bool AltSpeaker = false;
            string opmode_path = "";

            foreach (EndpointInfo ei in audio_notify_list)
            {
                if(IsHeadsetConnected(ei.endpoint_info))
                    return;
            }
            // The docking state only chooses the suffix of the target mode name.
            if (IsDockingStationConnected())
            {
                AltSpeaker = true;
                run_mode = "Docking Station";
            }
            else
            {
                run_mode = "Internal Stereo";
            }

            using (RegistryKey key = GetAppRegKey(false))
            {
                foreach (EndpointInfo ei in audio_notify_list)
                {
                    if (key != null)
                    {
                        // The stored Internal mode name supplies the preset part of the target for
                        // every endpoint.
                        default_op = (string)key.GetValue(kRegInternal);
                        if (default_op != null)
                        {
                            // Takes the text between the last ':' and the last '/': for
                            // "ApoOpMode:UAPO3-Surround/UAPO3-Internal Stereo" this gives
                            // "UAPO3-Surround", so the docked target is
                            // "ApoOpMode:UAPO3-Surround/UAPO3-Docking Station".
                            int sourceIndex = default_op.LastIndexOf(':');
                            int lineIndex = default_op.LastIndexOf('/');
                            string subString = default_op.Substring(sourceIndex + 1, (lineIndex - sourceIndex) - 1);
                            if (AltSpeaker)
                            {
                                opmode_path = string.Format("ApoOpMode:{0}/UAPO3-Docking Station", subString);
                            }
                            else
                            {
                                opmode_path = string.Format("ApoOpMode:{0}/UAPO3-Internal Stereo", subString);
                            }
                        }
                        else
                        {
                            // With no stored Internal name, the Surround preset is paired with the
                            // run mode.
                            opmode_path = "ApoOpMode:UAPO3-Surround/UAPO3-" + run_mode;
                        }
                    }
                    else
                        opmode_path = "ApoOpMode:UAPO3-Surround/UAPO3-" + run_mode;
                    // Call the set opmode.
                    SRSAPOOpModeEnumerator opmode_enumerator = ei.endpoint_info.GetOpModeEnumerator();
                    SRSOperatingMode opmode;
                    // Exact-name linear search; if no mode matches, the endpoint keeps its current
                    // mode.
                    while ((opmode = opmode_enumerator.Next()) != null)
                    {
                        if (opmode.Name == opmode_path)
                        {
                            ei.endpoint_info.OpMode = opmode;
                            break;
                        }
                    }
                }
            }           
        }

        /// <summary>
        /// Reads the same value the watcher monitors, from the key StartRegistryWatcher built.
        /// </summary>
        public bool IsDockingStationConnected()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(sDockingStationKey, false))
            {
                if (key == null)
                {
					return false;
                }

				// A missing value defaults to 0; only a value equal to boxed int 0 means undocked,
				// so any other number or type counts as docked.
				object value = key.GetValue("{3BA0CD54-830F-4551-A6EB-F3EAB68E3700},13", 0);
				if(value.Equals(0))
				{
					return false;
				}
				return true;
            }
        }
        
        /// <summary>
        /// These callbacks are left empty; mode changes come from SpeakerTypeChangedInRegistry and
        /// the registry watcher.
        /// </summary>
        public void DefaultDeviceChanged(string device_id)
	    {
	    }
	    public void DeviceAdded(string device_id)
	    {
	    }
	    public void DeviceStateChanged(string device_id, DeviceSupport.EndpointDeviceState newState)
	    {
	    }
	    public void OnSpeakerConfigurationChanged(bool IsStereo, string device_id)
	    {
	    }
	    /// <summary>
	    /// A writable request creates the key if missing; a read-only request returns null when the
	    /// key is absent, which callers check.
	    /// </summary>
	    public Microsoft.Win32.RegistryKey GetAppRegKey(bool writable)
	    {
            string path = "Software\\PrilaLio\\APO\\APO GUI";
            if (writable) return Registry.LocalMachine.CreateSubKey(path);
            else return Registry.LocalMachine.OpenSubKey(path, false);
	    }
	    /// <summary>
	    /// Value names under the app key, one per form factor, each holding a full operating mode
	    /// name.
	    /// </summary>
	    private const string kRegInternal = "Internal";
        private const string kRegExternal = "External";
        private const string kRegHeadphones = "Headphones";

        /// <summary>
        /// Set by StartRegistryWatcher and read by IsDockingStationConnected.
        /// </summary>
        public string sDockingStationKey;

 	    /// <summary>
 	    /// Files the current mode name under a value chosen by substring, checked in the order
 	    /// Internal Stereo, External Stereo, Headphone; "ApoOpMode:UAPO3-Surround/UAPO3-Headphone"
 	    /// goes to Headphones, and names matching none are not stored.
 	    /// </summary>
 	    private void StoreCurrentOpModeInRegistry(EndpointInfo ei)
        {
            using (RegistryKey key = GetAppRegKey(true))
            {
                SRSOperatingMode opmode = ei.endpoint_info.OpMode;
                if (opmode != null)
                {
                    string str = opmode.Name;
                    string RegOpMode = null;
                    if (str.Contains("Internal Stereo"))
                    {
                        RegOpMode = kRegInternal;
                    }
                    else if (str.Contains("External Stereo"))
                    {
                        RegOpMode = kRegExternal;
                    }
                    else if (str.Contains("Headphone"))
                    {
                        RegOpMode = kRegHeadphones;
                    }
                    if (RegOpMode != null)
                    {
                        key.SetValue(RegOpMode, str);
                    }
                }
            }
       }

	    /// <summary>
	    /// Acts only on the entry whose notifier path equals reg_path; a name stored for the new
	    /// form factor wins over the default Surround preset, and form factors other than the three
	    /// handled leave run_mode empty so nothing changes.
	    /// </summary>
	    public void SpeakerTypeChangedInRegistry(string reg_path, DeviceSupport.FormFactor new_form_factor)
	    {
            using (RegistryKey key = GetAppRegKey(false))
            {
                foreach (EndpointInfo ei in audio_notify_list)
                {
                    if (ei.audio_notify.RegistryPath == reg_path)
                    {
                        string run_mode = "";
                        string default_op = null;
                        switch (new_form_factor)
                        {
                            case DeviceSupport.FormFactor.INTERNAL_SPEAKER:
                                run_mode = "Internal Stereo";
                                if (key != null)
                                    default_op = (string)key.GetValue(kRegInternal);
                                break;
                            case DeviceSupport.FormFactor.HEADPHONE:
                                run_mode = "Headphone";
                                if (key != null)
                                    default_op = (string)key.GetValue(kRegHeadphones);
                                break;
                            case DeviceSupport.FormFactor.EXTERNAL_SPEAKER:
                                run_mode = "External Stereo";
                                if (key != null)
                                    default_op = (string)key.GetValue(kRegExternal);
                                break;
                        }
                        if (run_mode != "")
                        {
                            string opmode_path;
                            // The outgoing mode is saved under its own form factor before the new
                            // one is set, so returning to that form factor later restores its last
                            // mode.
                            if (default_op != null)
                                opmode_path = default_op;
                            else
                                opmode_path = "ApoOpMode:UAPO3-Surround/UAPO3-" + run_mode;
                            // Store the current op mode.
                            StoreCurrentOpModeInRegistry(ei);
                            // Call the set opmode.
                            SRSAPOOpModeEnumerator opmode_enumerator = ei.endpoint_info.GetOpModeEnumerator();
                            SRSOperatingMode opmode;
                            // Same exact-name search as in the watcher handler; no match leaves
                            // the mode unchanged.
                            while ((opmode = opmode_enumerator.Next()) != null)
                            {
                                if (opmode.Name == opmode_path)
                                {
                                    ei.endpoint_info.OpMode = opmode;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
	    }

        /// <summary>
        /// The watcher is stopped first, so no docking event walks the list while it is torn down.
        /// Notifiers are disposed before the list is cleared, since the list holds the only
        /// references shown here.
        /// </summary>
        protected override void OnStop()
        {
            if (null != watcher)
                watcher.Stop();
            foreach (EndpointInfo ei in audio_notify_list)
            {
                ei.audio_notify.Dispose();
            }
            audio_notify_list.Clear();
        }
    }
}
