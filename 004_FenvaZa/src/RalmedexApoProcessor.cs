/*
 * Keeps up to three audio processor controllers, one per endpoint role (speakers, headphones,
 * internal speaker), and turns device notifications and UI calls into controller changes plus a
 * panel choice for the UI. Each notification callback sets a busy flag for its kind and queues a
 * worker through delegate BeginInvoke. The worker updates or rebuilds the controllers with
 * ApoInitEndpoint, calls SetUI, and clears its flag in finally. SetUI picks the panel and output
 * type from which controllers exist, which one is the default endpoint, their power state and
 * stored modes, and hands the result to the notifier given to App_StartUp. App_StartUp must run
 * before anything relies on the controllers or the notifier.
 */
using DeviceSupport;
using System;
using System.Threading;
using System.Runtime.CompilerServices;

namespace FenvaZa
{
    /// <summary>
    /// Implements the NotificationCallback methods, so AudioNotify watchers created with this
    /// instance can report default-device, state, arrival, channel-configuration and form-factor
    /// changes. The role fields, the temporary watcher and m_RalmedexEndpointNum are shared by
    /// every worker thread without a lock. Each notification kind is serialised only by its own
    /// busy flag, so workers of different kinds can run at the same time.
    /// </summary>
    public class RalmedexApoProcessor : NotificationCallback
    {
        #region Enumerations
        /// <summary>
        /// Bit flags: each member is a distinct power of two, so GetEffectSettingForApoEndPoint can
        /// OR several into one int. None (32) is the starting value and stays set, so bass boost
        /// plus surround comes out as 32 | 1 | 8 = 41.
        /// </summary>
        public enum RALMEDEX_APO_ENDPOINT_EFFECT
        {
            RALMEDEX_APO_ENDPOINT_EFFECT_BassBoost = 1,
            RALMEDEX_APO_ENDPOINT_EFFECT_VolumeLeveling = 2,
            RALMEDEX_APO_ENDPOINT_EFFECT_3DFx = 4,
            RALMEDEX_APO_ENDPOINT_EFFECT_SurroundSound = 8,
            RALMEDEX_APO_ENDPOINT_EFFECT_Baseline = 16,
            RALMEDEX_APO_ENDPOINT_EFFECT_None = 32,
        };
        #endregion

        /// <summary>
        /// Receives each C_SetupUI built by SetUI or by the speaker-change worker; the processor
        /// never reads back what the receiver does with it.
        /// </summary>
        public delegate void SpeakerTypeNotifier(Constants.C_SetupUI SObj);
        /// <summary>
        /// Speakers role slot. Together with the headphone and internal-speaker slots it is filled
        /// by ApoInitEndpoint and DeInit'd and nulled by the teardown paths. PowerOnRALMEDEX and
        /// RestoreApo overwrite the slots with GetApoCtrl results, so two slots can hold the same
        /// controller object.
        /// </summary>
        private RalmedexApoCtrl m_apoCtrlSpeaker;
        private RalmedexApoCtrl m_apoCtrlHeadphone;
        private RalmedexApoCtrl m_apoCtrlIntSpk;
        /// <summary>
        /// Controller used by the UI-facing getters and commands. InitApoCtrl,
        /// GetEffectSettingForApoEndPoint and ExternalSpeaker set it from GetApoCtrl, and the
        /// getters return -1 while it is null.
        /// </summary>
        private RalmedexApoCtrl m_apoCtrl;
        /// <summary>
        /// Endpoint count reported by the last controller that initialised in ApoInitEndpoint; it
        /// starts at 0. ChangeDefaultDevice compares it with the speakers-role count, and
        /// ChangeDevieStateDisabled treats a value of at most one as a condition for creating the
        /// temporary watcher.
        /// </summary>
        private int m_RalmedexEndpointNum;
        /// <summary>
        /// Last speaker-change value recorded; ApoInitEndpoint resets it to -1 along with the
        /// controllers.
        /// </summary>
        private int previous_speaker_change_value = -1;
        /// <summary>
        /// Device type of the controller last torn down by ChangeDevieStateDisabled; SetUI resets
        /// it to otCount at the end of every run.
        /// </summary>
        private RalmedexApoCtrl.OutType deviceFormFactor = RalmedexApoCtrl.OutType.otCount;
        /// <summary>
        /// Temporary watcher registered with this processor as its callback, used while role
        /// controllers are missing. It is created with false as the last argument, unlike the
        /// controllers' own watchers. ChangeDefaultDevice and AddDevice dispose and null it once a
        /// rebuild brings a controller back.
        /// </summary>
        private DeviceSupport.AudioNotify audio_notify_temp;
        /// <summary>
        /// Lazily created single instance; see GetRalmedexApoProcessorInstance.
        /// </summary>
        private static RalmedexApoProcessor RalmedexApoProcessorInstance;
        /// <summary>
        /// Panel chosen by the last default-device change or UI action. SetUI reads it only when
        /// several role slots are filled and none of them is the default endpoint.
        /// </summary>
        public Constants.PanelId m_targetPanel;
        /// <summary>
        /// Set to PANEL_NONE by App_StartUp; SetUI reads it in the disabled-speaker branch to
        /// decide between the headphones and speakers panels.
        /// </summary>
        private Constants.PanelId IPanel { get; set; }
        private Constants.PanelId IPrevPanel { get; set; }
        /// <summary>
        /// Null until App_StartUp stores the caller's notifier. Until then, SetUI and the
        /// speaker-change worker still build their C_SetupUI but deliver nothing.
        /// </summary>
        private SpeakerTypeNotifier ST_Notify;

        /// <summary>
        /// One busy flag per notification kind. The callback sets the flag before queueing its
        /// worker, and the worker clears it in finally. A notification of the same kind that
        /// arrives in between is dropped, not queued. Flags of different kinds are independent.
        /// </summary>
        private bool IsChangeDefaultDeviceExecuting = false;
        private bool IsChangeDeviceStateExecuting = false;
        private bool IsAddDeviceExecuting = false;
        private bool IsChangeSpeakerTypeExecuting = false;
        private bool IsDispatchSpeakerChangeExecuting = false;
        /// <summary>
        /// Private, so the only instance comes from GetRalmedexApoProcessorInstance. It sets no
        /// state, so App_StartUp has to build the controllers and store the notifier.
        /// </summary>
        private RalmedexApoProcessor()
        {
        }
        #region Notifications Functions
        /// <summary>
        /// Delegate types matching each worker's signature. They are used only to start the worker
        /// through BeginInvoke with no callback and no state object; the callers never call
        /// EndInvoke and never see a result.
        /// </summary>
        delegate void DispatchDefaultDeviceChangedDelegate(string device_id);
        delegate void DispatchDeviceStateChangedDelegate(string device_id, EndpointDeviceState newState);
        delegate void DispatchDeviceAddedDelegate(string device_id);
        delegate void DispatchSpeakerTypeChangedDelegate(bool IsStereo, string device_id);
        delegate void DispatchSpeakerChangeDelegate(int speaker_change, string reg_path);
        /// <summary>
        /// Queues ChangeDefaultDevice and returns at once. While an earlier default-device worker
        /// is still running, this call does nothing, so in a burst of changes only the first device
        /// id is handled.
        /// </summary>
        public void DefaultDeviceChanged(string device_id)
        {
            if (!IsChangeDefaultDeviceExecuting)
            {
                IsChangeDefaultDeviceExecuting = true;
                DispatchDefaultDeviceChangedDelegate pdcd = new DispatchDefaultDeviceChangedDelegate(this.ChangeDefaultDevice);
                pdcd.BeginInvoke(device_id, null, null);
            }
        }
        /// <summary>
        /// Queues ChangeDeviceState unless one is already running. A second state change arriving
        /// meanwhile is dropped, even when it concerns another device.
        /// </summary>
        public void DeviceStateChanged(string device_id, EndpointDeviceState newState)
        {
            if (!IsChangeDeviceStateExecuting)
            {
                IsChangeDeviceStateExecuting = true;
                DispatchDeviceStateChangedDelegate pdcd = new DispatchDeviceStateChangedDelegate(this.ChangeDeviceState);
                pdcd.BeginInvoke(device_id, newState, null, null);
            }
        }
        /// <summary>
        /// Queues AddDevice unless an arrival worker is already running.
        /// </summary>
        public void DeviceAdded(string device_id)
        {
            if (!IsAddDeviceExecuting)
            {
                IsAddDeviceExecuting = true;
                DispatchDeviceAddedDelegate pdcd = new DispatchDeviceAddedDelegate(this.AddDevice);
                pdcd.BeginInvoke(device_id, null, null);
            }
        }
        /// <summary>
        /// Queues ChangeSpeakerType with the stereo flag and device id unless a
        /// channel-configuration worker is already running.
        /// </summary>
        public void OnSpeakerConfigurationChanged(bool IsStereo, string device_id)
        {
            if (!IsChangeSpeakerTypeExecuting)
            {
                IsChangeSpeakerTypeExecuting = true;
                DispatchSpeakerTypeChangedDelegate pdcd = new DispatchSpeakerTypeChangedDelegate(this.ChangeSpeakerType);
                pdcd.BeginInvoke(IsStereo, device_id, null, null);
            }
        }
        /// <summary>
        /// Translates the new form factor into an OutType value and queues DispatchSpeakerChange
        /// with that value and the registry path as received. Example: FormFactor.Headphones
        /// becomes (int)OutType.otHeadphone.
        /// </summary>
        public void SpeakerTypeChangedInRegistry(string reg_path, FormFactor new_form_factor)
        {
            // When the form factor maps to no output type no worker runs, so the flag is cleared
            // here.
            if (!IsDispatchSpeakerChangeExecuting)
            {
                IsDispatchSpeakerChangeExecuting = true;
                // -1 marks "no mapping". Only Internal, Headphones and Speaker form factors are
                // forwarded.
                int speaker_change = -1;
                switch (new_form_factor)
                {
                    case FormFactor.Internal:
                        speaker_change = (int)RalmedexApoCtrl.OutType.otInternal;
                        break;
                    case FormFactor.Headphones:
                        speaker_change = (int)RalmedexApoCtrl.OutType.otHeadphone;
                        break;
                    case FormFactor.Speaker:
                        speaker_change = (int)RalmedexApoCtrl.OutType.otExternal;
                        break;
                }
                if (speaker_change != -1)
                {
                    DispatchSpeakerChangeDelegate pdcd = new DispatchSpeakerChangeDelegate(this.DispatchSpeakerChange);
                    pdcd.BeginInvoke(speaker_change, reg_path, null, null);
                }
                else
                    IsDispatchSpeakerChangeExecuting = false;
            }
        }

        /// <summary>
        /// Worker for a default-device change. It trims the id to its last '{' segment, then tears
        /// down or sets up watchers depending on whether the new default carries the processor. It
        /// rebuilds the role controllers, re-subscribes their watchers, and picks m_targetPanel
        /// from the controller whose registry path ends in that segment. It refreshes the UI only
        /// if a rebuild happened. Every exception is swallowed, and the busy flag is released in
        /// finally.
        /// </summary>
        private void ChangeDefaultDevice(string device_id)
        {
            // Besides delaying the work by 20 ms, this widens the window in which further
            // default-change notifications are dropped by the busy flag.
            Thread.Sleep(20);
            try
            {
                // Keeps the text from the last '{' on, the same form the registry-path suffixes
                // take below. An id with no '{' makes Substring(-1) throw
                // ArgumentOutOfRangeException; the empty catch swallows it, so nothing else in the
                // worker runs.
                device_id = device_id.Substring(device_id.LastIndexOf('{'));
                string reg_path_spk = "";
                string reg_path_headphone = "";
                string reg_path_intspk = "";
                int num_endpoints = 0;
                bool update_UI_required = false;

                using (AudioSupport audioSupport = new AudioSupport())
                {
                    // Only a new default without the processor leads to teardown or to a temporary
                    // watcher in this block. Otherwise the controllers are left for the rebuild
                    // below.
                    if (!audioSupport.IsAPOInstalledonMMDevice(device_id))
                    {
                        // With no controllers and no temporary watcher, it looks for any endpoint
                        // that has the processor and watches it temporarily. A null or empty path
                        // means none was found, and nothing is created.
                        if (m_apoCtrlHeadphone == null && m_apoCtrlSpeaker == null && m_apoCtrlIntSpk == null && audio_notify_temp == null)
                        {
                            string endpoint_registry_path = audioSupport.IsDTSAPOInstalledonAnyEndpointAndReturnApoRegPath();
                            if (endpoint_registry_path != null && endpoint_registry_path != "")
                            {
                                string endpoint_guid = audioSupport.GetEndpointGuidFromAPOEndpoint(endpoint_registry_path);
                                audio_notify_temp = new AudioNotify(this, endpoint_guid, true, false);
                            }
                        }
                        else
                        {
                            // A non-processor default while controllers exist releases the
                            // controllers' watchers and drops them. They are rebuilt by
                            // ApoInitEndpoint below when the re-init condition holds.
                            m_apoCtrlHeadphone?.DeInit();
                            m_apoCtrlSpeaker?.DeInit();
                            m_apoCtrlIntSpk?.DeInit();
                            m_apoCtrlHeadphone = null;
                            m_apoCtrlSpeaker = null;
                            m_apoCtrlIntSpk = null;
                        }
                    }
                }

                // The speakers-role lookup may return another slot's controller or null; with null
                // the count stays 0. That count is compared with the one stored at the last
                // rebuild.
                RalmedexApoCtrl pdapoctrl = GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS);
                if (pdapoctrl != null)
                    num_endpoints = pdapoctrl.GetEndpointNum();

                // In practice this is true unless the stored count is negative: equal zero counts
                // re-init, and any positive stored count re-inits. The branch only skips when
                // m_RalmedexEndpointNum is below zero.
                if (num_endpoints != m_RalmedexEndpointNum || (num_endpoints == 0 && m_RalmedexEndpointNum == 0) || m_RalmedexEndpointNum > 0)
                {
                    update_UI_required = true;
                    ApoInitEndpoint();
                    // After a rebuild that produced at least one controller, the temporary watcher
                    // is dropped. Each controller's own watcher is disposed and replaced by a new
                    // one on its endpoint guid, created with true as the last argument.
                    if (m_apoCtrlSpeaker != null || m_apoCtrlHeadphone != null || m_apoCtrlIntSpk != null)
                    {
                        if (audio_notify_temp != null)
                        {
                            audio_notify_temp.Dispose();
                            audio_notify_temp = null;
                        }
                        if (m_apoCtrlSpeaker != null)
                        {     
                            // The old watcher is disposed before the replacement is assigned, so
                            // the controller holds only the new one afterwards.
                            m_apoCtrlSpeaker.audioNotify.Dispose();
                            using (AudioSupport audioSupport = new AudioSupport())
                            {
                                string endpoint_guid = audioSupport.GetEndpointGuidFromAPOEndpoint(m_apoCtrlSpeaker.apoEndpoint.RegistryPath);
                                m_apoCtrlSpeaker.audioNotify = new AudioNotify(this, endpoint_guid, true, true);
                            }
                        }
                        if (m_apoCtrlHeadphone != null)
                        {
                            m_apoCtrlHeadphone.audioNotify.Dispose();
                            using (AudioSupport audioSupport = new AudioSupport())
                            {
                                string endpoint_guid = audioSupport.GetEndpointGuidFromAPOEndpoint(m_apoCtrlHeadphone.apoEndpoint.RegistryPath);
                                m_apoCtrlHeadphone.audioNotify = new AudioNotify(this, endpoint_guid, true, true);
                            }
                        }
                        if (m_apoCtrlIntSpk != null)
                        {
                            m_apoCtrlIntSpk.audioNotify.Dispose();
                            using (AudioSupport audioSupport = new AudioSupport())
                            {
                                string endpoint_guid = audioSupport.GetEndpointGuidFromAPOEndpoint(m_apoCtrlIntSpk.apoEndpoint.RegistryPath);
                                m_apoCtrlIntSpk.audioNotify = new AudioNotify(this, endpoint_guid, true, true);
                            }
                        }
                    }
                    else if (m_apoCtrlHeadphone == null && m_apoCtrlSpeaker == null && m_apoCtrlIntSpk == null && audio_notify_temp == null)
                    {
                        // The rebuild produced no controller, so this falls back to a temporary
                        // watcher on whatever endpoint still carries the processor, unless one
                        // already exists.
                        using (AudioSupport audioSupport = new AudioSupport())
                        {
                            string endpoint_registry_path = audioSupport.IsDTSAPOInstalledonAnyEndpointAndReturnApoRegPath();
                            if (endpoint_registry_path != null && endpoint_registry_path != "")
                            {
                                string endpoint_guid = audioSupport.GetEndpointGuidFromAPOEndpoint(endpoint_registry_path);
                                audio_notify_temp = new AudioNotify(this, endpoint_guid, true, false);
                            }  
                        }
                    }
                }

                // Each filled role contributes the part of its registry path from the last '{' on,
                // or the whole path when there is no '{'. This suffix is compared with the trimmed
                // device id, and empty roles keep an empty string.
                if (m_apoCtrlSpeaker != null)
                {
                    int index = m_apoCtrlSpeaker.apoEndpoint.RegistryPath.LastIndexOf('{');
                    if (index != -1)
                        reg_path_spk = m_apoCtrlSpeaker.apoEndpoint.RegistryPath.Substring(index);
                    else
                        reg_path_spk = m_apoCtrlSpeaker.apoEndpoint.RegistryPath;
                    num_endpoints = m_apoCtrlSpeaker.GetEndpointNum();
                }

                if (m_apoCtrlHeadphone != null)
                {
                    int index = m_apoCtrlHeadphone.apoEndpoint.RegistryPath.LastIndexOf('{');
                    if (index != -1)
                        reg_path_headphone = m_apoCtrlHeadphone.apoEndpoint.RegistryPath.Substring(index);
                    else
                        reg_path_headphone = m_apoCtrlHeadphone.apoEndpoint.RegistryPath;
                    num_endpoints = m_apoCtrlHeadphone.GetEndpointNum();
                }

                if (m_apoCtrlIntSpk != null)
                {
                    int index = m_apoCtrlIntSpk.apoEndpoint.RegistryPath.LastIndexOf('{');
                    if (index != -1)
                        reg_path_intspk = m_apoCtrlIntSpk.apoEndpoint.RegistryPath.Substring(index);
                    else
                        reg_path_intspk = m_apoCtrlIntSpk.apoEndpoint.RegistryPath;
                    num_endpoints = m_apoCtrlIntSpk.GetEndpointNum();
                }

                // Skipped when all three suffixes are equal, which covers having no controllers
                // (all empty) and all three controllers on one endpoint. The trimmed device id
                // starts with '{', so it never equals an empty suffix; the controller dereferenced
                // in a matching branch is therefore non-null.
                if (reg_path_headphone != reg_path_spk || reg_path_headphone != reg_path_intspk || reg_path_intspk != reg_path_spk)
                {
                    // Headphone is tested first, then speakers, then internal, so when two roles
                    // share an endpoint the earlier test decides. The comparison ignores case.
                    if (device_id.Equals(reg_path_headphone, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A headphone-role controller whose device type is not otHeadphone still
                        // leads to the speakers panel.
                        if (m_apoCtrlHeadphone.IDeviceType == (int)RalmedexApoCtrl.OutType.otHeadphone)
                        {
                            m_targetPanel = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_HEADPHONES;
                        }
                        else
                        {
                            m_targetPanel = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                        }
                    }
                    else if (device_id.Equals(reg_path_spk, StringComparison.InvariantCultureIgnoreCase))
                    {
                        m_targetPanel = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                    }
                    else if (device_id.Equals(reg_path_intspk, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Likewise, an internal-role controller not of type otInternal leads to
                        // the speakers panel.
                        if (m_apoCtrlIntSpk.IDeviceType == (int)RalmedexApoCtrl.OutType.otInternal)
                        {
                            m_targetPanel = Constants.PanelId.RALMEDEX_APO3_GUI_PANL_INT_SPK;
                        }
                        else
                        {
                            m_targetPanel = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                        }
                    }
                }
                // The UI is refreshed only after a rebuild; a new target panel on its own takes
                // effect at the next SetUI.
                if (update_UI_required)
                    SetUI();
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on every path, including after an exception, so the next default-device
                // notification is accepted.
                IsChangeDefaultDeviceExecuting = false;
            }
        }

        /// <summary>
        /// Tears down one controller whose endpoint stopped being active. It may first set up a
        /// temporary watcher on that endpoint. It then calls DeInit and nulls every role slot that
        /// holds this object.
        /// </summary>
        private void ChangeDevieStateDisabled(RalmedexApoCtrl apoCtrl)
        {
            if (apoCtrl != null)
            {
                // A temporary watcher is set up only when the last rebuild counted at most one
                // endpoint and none exists yet.
                if (m_RalmedexEndpointNum <= 1 && audio_notify_temp == null)
                {
                    // || means any one empty role slot is enough; the test fails only when all
                    // three slots are filled.
                    if (m_apoCtrlHeadphone == null || m_apoCtrlSpeaker == null || m_apoCtrlIntSpk == null)
                    {
                        using (AudioSupport audioSupport = new AudioSupport())
                        {
                            // The endpoint guid and device type are read before DeInit below
                            // releases the controller.
                            string endpoint_guid = audioSupport.GetEndpointGuidFromAPOEndpoint(apoCtrl.apoEndpoint.RegistryPath);
                            deviceFormFactor = (RalmedexApoCtrl.OutType)apoCtrl.IDeviceType;
                            audio_notify_temp = new AudioNotify(this, endpoint_guid, true, false);
                        }
                    }
                }
                apoCtrl.DeInit();
                // The separate checks clear every slot holding this same object. There can be more
                // than one after PowerOnRALMEDEX or RestoreApo have copied GetApoCtrl results into
                // the slots.
                if (apoCtrl == m_apoCtrlHeadphone)
                {
                    m_apoCtrlHeadphone = null;
                }
                if (apoCtrl == m_apoCtrlSpeaker)
                {
                    m_apoCtrlSpeaker = null;
                }
                if (apoCtrl == m_apoCtrlIntSpk)
                {
                    m_apoCtrlIntSpk = null;
                }
                apoCtrl = null;
            }
        }

        /// <summary>
        /// Worker for a device state change. It ignores devices without the processor, then checks
        /// the internal, speakers and headphones role controllers in that order. A controller whose
        /// endpoint maps to device_id, and whose stored state differs, takes the new state; a
        /// non-active state tears it down. Finally it may rebuild all controllers, and it refreshes
        /// the UI when anything changed. The early return still passes through finally, which
        /// clears the flag.
        /// </summary>
        private void ChangeDeviceState(string device_id, EndpointDeviceState newState)
        {
            try
            {
                using (AudioSupport audioSupport = new AudioSupport())
                {
                    // Uses the same '{' trimming as ChangeDefaultDevice; an id without '{' throws
                    // and ends the worker through the catch.
                    string reg_device_id = device_id.Substring(device_id.LastIndexOf('{'));
                    if (!audioSupport.IsAPOInstalledonMMDevice(reg_device_id))
                    {
                        return;
                    }
                }
                bool update_UI_required = false;
                string audio_guid = "";
                // Role lookups can return the same controller for two roles, or a controller from
                // another slot. For that reason the locals are compared by registry path below.
                RalmedexApoCtrl apoCtrl_Speaker = GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS);
                RalmedexApoCtrl apoCtrl_Headphone = GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES);
                RalmedexApoCtrl apoCtrl_Speaker_Internal = GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_INTERNALSPEAKER);

                if (apoCtrl_Speaker_Internal != null)
                {
                    // Skipped when the controller already holds this state, so a repeated
                    // notification changes nothing. device_id is compared ordinally and
                    // case-sensitively with the id derived from the controller's endpoint.
                    if (apoCtrl_Speaker_Internal.DeviceState != newState)
                    {
                        audio_guid = apoCtrl_Speaker_Internal.audioNotify.GetMMDevieIDFromApoEndpoint(apoCtrl_Speaker_Internal.apoEndpoint.RegistryPath);

                        if (device_id.Equals(audio_guid))
                        {
                            apoCtrl_Speaker_Internal.DeviceState = newState;
                            if (apoCtrl_Speaker_Internal.DeviceState != EndpointDeviceState.Active)
                            {
                                // On Disabled, the endpoint's current op mode name is saved under
                                // its registry path followed by "Unplug". SetUI reads that key
                                // back when no controllers remain.
                                if (apoCtrl_Speaker_Internal.DeviceState == EndpointDeviceState.Disabled)
                                {
                                    ApplicationStorage settingStoreObj = new ApplicationStorage();
                                    ApplicationStorage.Settings storeSettingsObj = settingStoreObj.GetSettings();
                                    string unplugKey = apoCtrl_Speaker_Internal.apoEndpoint.RegistryPath + "Unplug";
                                    storeSettingsObj.SetValue(unplugKey, apoCtrl_Speaker_Internal.apoEndpoint.OpMode.Name);
                                    settingStoreObj.SaveSettings(storeSettingsObj);
                                }
                                // Other locals on the same endpoint are dropped, so the later
                                // checks do not handle this endpoint again after it has been torn
                                // down.
                                if (apoCtrl_Speaker != null)
                                {
                                    if(apoCtrl_Speaker.apoEndpoint.RegistryPath == apoCtrl_Speaker_Internal.apoEndpoint.RegistryPath)
                                    {
                                        apoCtrl_Speaker = null;
                                    }
                                }
                                if (apoCtrl_Headphone != null)
                                {
                                    if (apoCtrl_Headphone.apoEndpoint.RegistryPath == apoCtrl_Speaker_Internal.apoEndpoint.RegistryPath)
                                    {
                                        apoCtrl_Headphone = null;
                                    }
                                } 
                                ChangeDevieStateDisabled(apoCtrl_Speaker_Internal);
                                apoCtrl_Speaker_Internal = null;
                            }
                            // Set for every matching change, including a change to Active, which
                            // keeps the controller.
                            update_UI_required = true;
                        }
                    }
                }

                // The same steps for the speakers-role controller, dropping the internal and
                // headphone locals that share its endpoint.
                if (apoCtrl_Speaker != null)
                {
                    if (apoCtrl_Speaker.DeviceState != newState)
                    {
                        audio_guid = apoCtrl_Speaker.audioNotify.GetMMDevieIDFromApoEndpoint(apoCtrl_Speaker.apoEndpoint.RegistryPath);
                        if (device_id.Equals(audio_guid))
                        {
                            apoCtrl_Speaker.DeviceState = newState;
                            if (apoCtrl_Speaker.DeviceState != EndpointDeviceState.Active)
                            {
                                if (apoCtrl_Speaker.DeviceState == EndpointDeviceState.Disabled)
                                {
                                    ApplicationStorage settingStoreObj = new ApplicationStorage();
                                    ApplicationStorage.Settings storeSettingsObj = settingStoreObj.GetSettings();
                                    string unplugKey = apoCtrl_Speaker.apoEndpoint.RegistryPath + "Unplug";
                                    storeSettingsObj.SetValue(unplugKey, apoCtrl_Speaker.apoEndpoint.OpMode.Name);
                                    settingStoreObj.SaveSettings(storeSettingsObj);
                                }
                                if (apoCtrl_Speaker_Internal != null)
                                {
                                    if (apoCtrl_Speaker_Internal.apoEndpoint.RegistryPath == apoCtrl_Speaker.apoEndpoint.RegistryPath)
                                    {
                                        apoCtrl_Speaker_Internal = null;
                                    }
                                }
                                if (apoCtrl_Headphone != null)
                                {
                                    if (apoCtrl_Headphone.apoEndpoint.RegistryPath == apoCtrl_Speaker.apoEndpoint.RegistryPath)
                                    {
                                        apoCtrl_Headphone = null;
                                    }
                                }
                                ChangeDevieStateDisabled(apoCtrl_Speaker);
                                apoCtrl_Speaker = null;
                            }
                            update_UI_required = true;
                        }
                    }
                }
                // The same steps for the headphone-role controller, dropping the internal and
                // speakers locals that share its endpoint.
                if (apoCtrl_Headphone != null)
                {
                    if (apoCtrl_Headphone.DeviceState != newState)
                    {
                        audio_guid = apoCtrl_Headphone.audioNotify.GetMMDevieIDFromApoEndpoint(apoCtrl_Headphone.apoEndpoint.RegistryPath);
                        if (device_id.Equals(audio_guid))
                        {
                            apoCtrl_Headphone.DeviceState = newState;
                            if (apoCtrl_Headphone.DeviceState != EndpointDeviceState.Active)
                            {
                                if (apoCtrl_Headphone.DeviceState == EndpointDeviceState.Disabled)
                                {
                                    ApplicationStorage settingStoreObj = new ApplicationStorage();
                                    ApplicationStorage.Settings storeSettingsObj = settingStoreObj.GetSettings();
                                    string unplugKey = apoCtrl_Headphone.apoEndpoint.RegistryPath + "Unplug";
                                    storeSettingsObj.SetValue(unplugKey, apoCtrl_Headphone.apoEndpoint.OpMode.Name);
                                    settingStoreObj.SaveSettings(storeSettingsObj);
                                }
                                if (apoCtrl_Speaker_Internal != null)
                                {
                                    if (apoCtrl_Speaker_Internal.apoEndpoint.RegistryPath == apoCtrl_Headphone.apoEndpoint.RegistryPath)
                                    {
                                        apoCtrl_Speaker_Internal = null;
                                    }
                                }
                                if (apoCtrl_Speaker != null)
                                {
                                    if (apoCtrl_Speaker.apoEndpoint.RegistryPath == apoCtrl_Headphone.apoEndpoint.RegistryPath)
                                    {
                                        apoCtrl_Speaker = null;
                                    }
                                }
                                ChangeDevieStateDisabled(apoCtrl_Headphone);
                                apoCtrl_Headphone = null;
                            }
                            update_UI_required = true;
                        }
                    }
                }

                // && binds tighter than ||. This runs when all three locals are now null, or when
                // all three role slots are empty.
                if (apoCtrl_Headphone == null && apoCtrl_Speaker == null && apoCtrl_Speaker_Internal == null || (m_apoCtrlHeadphone == null && m_apoCtrlSpeaker == null && m_apoCtrlIntSpk == null))
                {
                    using (AudioSupport audioSupport = new AudioSupport())
                    {
                        // Continues for an activation, or for a non-active state when the
                        // processor is also on another device.
                        if (newState == EndpointDeviceState.Active || (newState != EndpointDeviceState.Active && audioSupport.IsDTSAPOInstalledOnAnotherMMDevice(device_id)))
                        {
                            string reg_device_id = device_id.Substring(device_id.LastIndexOf('{'));
                            if (audioSupport.IsAPOInstalledonMMDevice(reg_device_id))
                            {
                                // Rebuilds when an active device is not the default endpoint, or
                                // when a non-active device leaves another device carrying the
                                // processor. Activation of the default endpoint rebuilds nothing
                                // here.
                                if ((!audioSupport.IsDefaultEndpoint(device_id) && newState == EndpointDeviceState.Active) ||
                                    (newState != EndpointDeviceState.Active && audioSupport.IsDTSAPOInstalledOnAnotherMMDevice(device_id)))
                                {
                                    ApoInitEndpoint();
                                    update_UI_required = true;
                                }
                            }
                        }
                    }
                }
                if (update_UI_required)
                    SetUI();
            }
            catch (Exception)
            {
            }
            finally
            {
                IsChangeDeviceStateExecuting = false;
            }
        }

        /// <summary>
        /// Worker for a device arrival. It rebuilds only when all role slots are empty, and
        /// disposes the temporary watcher if that yields a controller. SetUI runs in every case,
        /// even when nothing was rebuilt.
        /// </summary>
        private void AddDevice(string device_id)
        {
            try
            {
                if (m_apoCtrlHeadphone == null && m_apoCtrlIntSpk == null && m_apoCtrlSpeaker == null)
                {
                    ApoInitEndpoint();
                    if (m_apoCtrlHeadphone != null || m_apoCtrlIntSpk != null || m_apoCtrlSpeaker != null)
                    {
                        if (audio_notify_temp != null)
                        {
                            audio_notify_temp.Dispose();
                            audio_notify_temp = null;
                        }
                    }
                }

                SetUI();
            }
            catch (Exception)
            {
            }
            finally
            {
                IsAddDeviceExecuting = false;
            }
        }

        /// <summary>
        /// Worker for a speaker-configuration change. Every role controller whose endpoint maps to
        /// device_id gets kSTEREO when IsStereo is true and kMulitCh otherwise. The UI is refreshed
        /// only if a value actually changed. When two roles return the same object, the second
        /// match sees the value already set and adds nothing.
        /// </summary>
        private void ChangeSpeakerType(bool IsStereo, string device_id)
        {
            try
            {
                bool update_UI_required = false;
                string audio_guid = "";

                RalmedexApoCtrl apoCtrl_Speaker = GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS);
                RalmedexApoCtrl apoCtrl_Headphone = GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES);
                RalmedexApoCtrl apoCtrl_Speaker_Internal = GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_INTERNALSPEAKER);

                if (apoCtrl_Speaker != null)
                {
                    audio_guid = apoCtrl_Speaker.audioNotify.GetMMDevieIDFromApoEndpoint(apoCtrl_Speaker.apoEndpoint.RegistryPath);
                    if (device_id.Equals(audio_guid))
                    {
                        RalmedexApoCtrl.EndpointChannelConfiguration endpointCH = IsStereo ? RalmedexApoCtrl.EndpointChannelConfiguration.kSTEREO :
                                                                       RalmedexApoCtrl.EndpointChannelConfiguration.kMulitCh;
                        if (apoCtrl_Speaker.DeviceEpChCfg != endpointCH)
                        {
                            apoCtrl_Speaker.DeviceEpChCfg = endpointCH;
                            update_UI_required = true;
                        }
                    }
                }

                if (apoCtrl_Headphone != null)
                {
                    audio_guid = apoCtrl_Headphone.audioNotify.GetMMDevieIDFromApoEndpoint(apoCtrl_Headphone.apoEndpoint.RegistryPath);
                    if (device_id.Equals(audio_guid))
                    {
                        RalmedexApoCtrl.EndpointChannelConfiguration endpointCH = IsStereo ? RalmedexApoCtrl.EndpointChannelConfiguration.kSTEREO :
                                                                       RalmedexApoCtrl.EndpointChannelConfiguration.kMulitCh;
                        if (apoCtrl_Headphone.DeviceEpChCfg != endpointCH)
                        {
                            apoCtrl_Headphone.DeviceEpChCfg = endpointCH;
                            update_UI_required = true;
                        }
                    }
                }

                if (apoCtrl_Speaker_Internal != null)
                {
                    audio_guid = apoCtrl_Speaker_Internal.audioNotify.GetMMDevieIDFromApoEndpoint(apoCtrl_Speaker_Internal.apoEndpoint.RegistryPath);
                    if (device_id.Equals(audio_guid))
                    {
                        RalmedexApoCtrl.EndpointChannelConfiguration endpointCH = IsStereo ? RalmedexApoCtrl.EndpointChannelConfiguration.kSTEREO :
                                                                       RalmedexApoCtrl.EndpointChannelConfiguration.kMulitCh;
                        if (apoCtrl_Speaker_Internal.DeviceEpChCfg != endpointCH)
                        {
                            apoCtrl_Speaker_Internal.DeviceEpChCfg = endpointCH;
                            update_UI_required = true;
                        }
                    }
                }
                if (update_UI_required)
                    SetUI();
            }
            catch (Exception)
            {
            }
            finally
            {
                IsChangeSpeakerTypeExecuting = false;
            }
        }

        /// <summary>
        /// Worker for a form-factor change. It first tells the UI a change is under way, waits,
        /// then offers the change to the speakers, internal and headphones slots in that order. The
        /// first slot that matches reg_path and has a different device type receives the change
        /// after the remapping below, and later slots are skipped. SetUI runs afterwards unless a
        /// return skips it.
        /// </summary>
        private void DispatchSpeakerChange(int speaker_change, string reg_path)
        {
            Thread.Sleep(200); //wait for audio service to restart
            try
            {
                if (speaker_change != previous_speaker_change_value)
                {
                    previous_speaker_change_value = speaker_change;
                }

                // Sent before any controller is touched, with the SPK_CHANGE panel and type
                // otCount. On a normal path a second C_SetupUI from SetUI follows at the end.
                Constants.C_SetupUI SObj = new Constants.C_SetupUI();

                if (SObj != null)
                {
                    SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPK_CHANGE;
                    SObj.Param_OutType = RalmedexApoCtrl.OutType.otCount;
                    if (ST_Notify != null)
                    {
                        ST_Notify(SObj);
                    }
                }

                Thread.Sleep(400); //wait before updating the UI again
                string endpointGuid = "";
                bool processed = false;
                bool IsRTK = false;

                using (AudioSupport audioSupport = new AudioSupport())
                {
                    // A slot matches when its registry path contains reg_path, ignoring case, or
                    // when its endpoint guid equals reg_path exactly. reg_path can therefore be a
                    // path fragment or an endpoint guid.
                    if (m_apoCtrlSpeaker != null)
                    {
                        endpointGuid = audioSupport.GetEndpointGuidFromAPOEndpoint(m_apoCtrlSpeaker.apoEndpoint.RegistryPath);
                        if (m_apoCtrlSpeaker.apoEndpoint.RegistryPath.ToUpper().Contains(reg_path.ToUpper()) || endpointGuid.Equals(reg_path))
                        {
                            // When the controller already has the requested type nothing is
                            // dispatched and processed stays false, so the next slot is tried.
                            if (m_apoCtrlSpeaker.IDeviceType != speaker_change)
                            {
                                string strMMDevEpId = audioSupport.GetMMDevieIDFromApoEndpoint(m_apoCtrlSpeaker.apoEndpoint.RegistryPath);
                                IsRTK = audioSupport.IsRTKCodec(strMMDevEpId);

                                // A request for external output on a disabled endpoint ends the
                                // worker here, with no dispatch and no SetUI; finally still clears
                                // the busy flag.
                                if (audioSupport.GetDeviceStatus(strMMDevEpId) == EndpointDeviceState.Disabled && speaker_change == (int)RalmedexApoCtrl.OutType.otExternal)
                                {
                                    return;
                                }
                                else if(speaker_change == (int)RalmedexApoCtrl.OutType.otHeadphone && !IsRTK && m_apoCtrlSpeaker.apoEndpoint.OpMode.Name.Contains("UAPO3-External Stereo"))
                                {
                                    // When IsRTKCodec is false, the current op mode overrides the
                                    // request. A headphone request on an endpoint in
                                    // "UAPO3-External Stereo" mode is sent as external, and an
                                    // external request in "UAPO3-Headphone" mode is sent as
                                    // headphone.
                                    speaker_change = (int)RalmedexApoCtrl.OutType.otExternal;
                                }
                                else if (speaker_change == (int)RalmedexApoCtrl.OutType.otExternal && !IsRTK && m_apoCtrlSpeaker.apoEndpoint.OpMode.Name.Contains("UAPO3-Headphone"))
                                {
                                    speaker_change = (int)RalmedexApoCtrl.OutType.otHeadphone;
                                }
                                else if (IsRTK && speaker_change == (int)RalmedexApoCtrl.OutType.otHeadphone)
                                {
                                    //For RTK the only reliable way to detect force speaker setting is reading from APO registry
                                    //Apo will update the format to speaker only when the speaker is forced
                                    string strMode = "";
                                    ApplicationStorage settingStoreObj = new ApplicationStorage();
                                    // A missing key yields the int 0. Equals(0) on the boxed value
                                    // detects that and leaves strMode empty, so the request stays
                                    // headphone.
                                    object apo_storedvalue = settingStoreObj.GetSettings().GetValue(m_apoCtrlSpeaker.apoEndpoint.RegistryPath, 0);
                                    if (!apo_storedvalue.Equals(0))
                                    {
                                        strMode = apo_storedvalue.ToString();
                                    }
                                    if (strMode.Contains("UAPO3-External Stereo"))
                                    {
                                        speaker_change = (int)RalmedexApoCtrl.OutType.otExternal;
                                    }
                                }

                                // Setting processed stops the internal and headphone slots from
                                // receiving the same change.
                                m_apoCtrlSpeaker.DispatchSpeakerChange(speaker_change);
                                processed = true;
                            }
                        }
                    }

                    // The same matching and remapping for the internal-speaker slot, tried only
                    // when the speakers slot did not take the change.
                    if (m_apoCtrlIntSpk != null && processed == false)
                    {
                        endpointGuid = audioSupport.GetEndpointGuidFromAPOEndpoint(m_apoCtrlIntSpk.apoEndpoint.RegistryPath);
                        if (m_apoCtrlIntSpk.apoEndpoint.RegistryPath.ToUpper().Contains(reg_path.ToUpper()) || endpointGuid.Equals(reg_path))
                        {
                            if (m_apoCtrlIntSpk.IDeviceType != speaker_change)
                            {
                                string strMMDevEpId = audioSupport.GetMMDevieIDFromApoEndpoint(m_apoCtrlIntSpk.apoEndpoint.RegistryPath);
                                IsRTK = audioSupport.IsRTKCodec(strMMDevEpId);

                                if (audioSupport.GetDeviceStatus(strMMDevEpId) == EndpointDeviceState.Disabled && speaker_change == (int)RalmedexApoCtrl.OutType.otExternal)
                                {
                                    return;
                                }
                                else if (speaker_change == (int)RalmedexApoCtrl.OutType.otHeadphone && !IsRTK && m_apoCtrlIntSpk.apoEndpoint.OpMode.Name.Contains("UAPO3-External Stereo"))
                                {
                                    speaker_change = (int)RalmedexApoCtrl.OutType.otExternal;
                                }
                                else if (speaker_change == (int)RalmedexApoCtrl.OutType.otExternal && !IsRTK && m_apoCtrlIntSpk.apoEndpoint.OpMode.Name.Contains("UAPO3-Headphone"))
                                {
                                    speaker_change = (int)RalmedexApoCtrl.OutType.otHeadphone;
                                }
                                else if (IsRTK && speaker_change == (int)RalmedexApoCtrl.OutType.otHeadphone)
                                {
                                    //For RTK the only reliable way to detect force speaker setting is reading from APO registry
                                    //Apo will update the format to speaker only when the speaker is forced
                                    string strMode = "";
                                    ApplicationStorage settingStoreObj = new ApplicationStorage();
                                    object apo_storedvalue = settingStoreObj.GetSettings().GetValue(m_apoCtrlIntSpk.apoEndpoint.RegistryPath, 0);
                                    if (!apo_storedvalue.Equals(0))
                                    {
                                        strMode = apo_storedvalue.ToString();
                                    }
                                    if (strMode.Contains("UAPO3-External Stereo"))
                                    {
                                        speaker_change = (int)RalmedexApoCtrl.OutType.otExternal;
                                    }
                                }
                                m_apoCtrlIntSpk.DispatchSpeakerChange(speaker_change);
                                processed = true;
                            }
                        }
                    }

                    // The headphone slot is the last candidate, so no processed flag is set after
                    // it.
                    if (m_apoCtrlHeadphone != null && processed == false)
                    {
                        endpointGuid = audioSupport.GetEndpointGuidFromAPOEndpoint(m_apoCtrlHeadphone.apoEndpoint.RegistryPath);
                        if (m_apoCtrlHeadphone.apoEndpoint.RegistryPath.ToUpper().Contains(reg_path.ToUpper()) || endpointGuid.Equals(reg_path))
                        {
                            if (m_apoCtrlHeadphone.IDeviceType != speaker_change)
                            {
                                string strMMDevEpId = audioSupport.GetMMDevieIDFromApoEndpoint(m_apoCtrlHeadphone.apoEndpoint.RegistryPath);
                                IsRTK = audioSupport.IsRTKCodec(strMMDevEpId);

                                if (audioSupport.GetDeviceStatus(strMMDevEpId) == EndpointDeviceState.Disabled && speaker_change == (int)RalmedexApoCtrl.OutType.otExternal)
                                {
                                    return;
                                }
                                else if (speaker_change == (int)RalmedexApoCtrl.OutType.otHeadphone && !IsRTK && m_apoCtrlHeadphone.apoEndpoint.OpMode.Name.Contains("UAPO3-External Stereo"))
                                {
                                    speaker_change = (int)RalmedexApoCtrl.OutType.otExternal;
                                }
                                else if (speaker_change == (int)RalmedexApoCtrl.OutType.otExternal && !IsRTK && m_apoCtrlHeadphone.apoEndpoint.OpMode.Name.Contains("UAPO3-Headphone"))
                                {
                                    speaker_change = (int)RalmedexApoCtrl.OutType.otHeadphone;
                                }
                                else if (IsRTK && speaker_change == (int)RalmedexApoCtrl.OutType.otHeadphone)
                                {
                                    //For RTK the only reliable way to detect force speaker setting is reading from APO registry
                                    //Apo will update the format to speaker only when the speaker is forced
                                    string strMode = "";
                                    ApplicationStorage settingStoreObj = new ApplicationStorage();
                                    object apo_storedvalue = settingStoreObj.GetSettings().GetValue(m_apoCtrlHeadphone.apoEndpoint.RegistryPath, 0);
                                    if (!apo_storedvalue.Equals(0))
                                    {
                                        strMode = apo_storedvalue.ToString();
                                    }
                                    if (strMode.Contains("UAPO3-External Stereo"))
                                    {
                                        speaker_change = (int)RalmedexApoCtrl.OutType.otExternal;
                                    }
                                }
                                m_apoCtrlHeadphone.DispatchSpeakerChange(speaker_change);
                            }
                        }
                    }
                }
                // Runs even when no slot matched, so a second C_SetupUI always follows the
                // SPK_CHANGE notice on this path.
                SetUI();
            }
            catch (Exception)
            {
            }
            finally
            {
                IsDispatchSpeakerChangeExecuting = false;
            }
        }
        #endregion
        #region EndPoint Management

        /// <summary>
        /// Releases every filled role slot, speakers first. m_apoCtrl and the temporary watcher are
        /// left untouched.
        /// </summary>
        private void ReleaseApoCtrl()
        {
            if (m_apoCtrlSpeaker != null)      
            {   
                m_apoCtrlSpeaker.DeInit();    
                m_apoCtrlSpeaker = null;           
            }
            if (m_apoCtrlHeadphone != null)
            {
                m_apoCtrlHeadphone.DeInit();
                m_apoCtrlHeadphone = null;
            }
            if (m_apoCtrlIntSpk != null)
            {
                m_apoCtrlIntSpk.DeInit();
                m_apoCtrlIntSpk = null;
            }
        }

        /// <summary>
        /// Rebuilds all three role controllers from scratch: internal, then speakers, then
        /// headphones. m_RalmedexEndpointNum ends up holding the count from the last controller
        /// that initialised.
        /// </summary>
        private void ApoInitEndpoint()
        {
            // The old controllers are released before the new set is built, and the speaker-change
            // memory is reset with them.
            ReleaseApoCtrl();
            previous_speaker_change_value = -1;
            // Each role gets a new controller bound to this processor. ApoInit reports whether an
            // endpoint exists for that role; on failure the controller is DeInit'd and the slot
            // left null.
            m_apoCtrlIntSpk = new RalmedexApoCtrl(this);
            if (m_apoCtrlIntSpk != null)
            {
                if (!m_apoCtrlIntSpk.ApoInit(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_INTERNALSPEAKER))
                {
                    if (m_apoCtrlIntSpk != null)
                    {
                        m_apoCtrlIntSpk.DeInit();
                        m_apoCtrlIntSpk = null;
                    }
                }
                else
                {
                    m_RalmedexEndpointNum = m_apoCtrlIntSpk.GetEndpointNum();

                    if (m_apoCtrlIntSpk != null)
                    {
                        // Seeds the channel configuration and device state from the endpoint.
                        // ChangeSpeakerType and ChangeDeviceState later compare against these
                        // values.
                        bool isStereo = m_apoCtrlIntSpk.audioNotify.IsStereoSpeakerConfiguration(m_apoCtrlIntSpk.apoEndpoint.RegistryPath);
                        m_apoCtrlIntSpk.DeviceEpChCfg = isStereo ? RalmedexApoCtrl.EndpointChannelConfiguration.kSTEREO : RalmedexApoCtrl.EndpointChannelConfiguration.kMulitCh;
                        m_apoCtrlIntSpk.DeviceState = m_apoCtrlIntSpk.audioNotify.GetDeviceStatus(m_apoCtrlIntSpk.apoEndpoint.RegistryPath);
                    }
                }
            }

            m_apoCtrlSpeaker = new RalmedexApoCtrl(this);
            if (m_apoCtrlSpeaker != null)
            {
                if (!m_apoCtrlSpeaker.ApoInit(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS))
                {
                    if (m_apoCtrlSpeaker != null)
                    {
                        m_apoCtrlSpeaker.DeInit();
                        m_apoCtrlSpeaker = null;
                    }
                }
                else
                {
                    m_RalmedexEndpointNum = m_apoCtrlSpeaker.GetEndpointNum();
                    if (m_apoCtrlSpeaker != null)
                    {
                        bool isStereo = m_apoCtrlSpeaker.audioNotify.IsStereoSpeakerConfiguration(m_apoCtrlSpeaker.apoEndpoint.RegistryPath);
                        m_apoCtrlSpeaker.DeviceEpChCfg = isStereo ? RalmedexApoCtrl.EndpointChannelConfiguration.kSTEREO : RalmedexApoCtrl.EndpointChannelConfiguration.kMulitCh;
                        m_apoCtrlSpeaker.DeviceState = m_apoCtrlSpeaker.audioNotify.GetDeviceStatus(m_apoCtrlSpeaker.apoEndpoint.RegistryPath);
                    }
                }
            }     
            m_apoCtrlHeadphone = new RalmedexApoCtrl(this);
            if (m_apoCtrlHeadphone != null)
            {
                if (!m_apoCtrlHeadphone.ApoInit(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES))
                {
                    if (m_apoCtrlHeadphone != null)
                    {       
                        m_apoCtrlHeadphone.DeInit(); 
                        m_apoCtrlHeadphone = null;
                        // Headphones is the last role, so this return ends the method just as
                        // falling through would.
                        return;         
                    }
                }
                else
                {       
                    m_RalmedexEndpointNum = m_apoCtrlHeadphone.GetEndpointNum();
                    if (m_apoCtrlHeadphone != null)
                    {
                        bool isStereo = m_apoCtrlHeadphone.audioNotify.IsStereoSpeakerConfiguration(m_apoCtrlHeadphone.apoEndpoint.RegistryPath);
                        m_apoCtrlHeadphone.DeviceEpChCfg = isStereo ? RalmedexApoCtrl.EndpointChannelConfiguration.kSTEREO : RalmedexApoCtrl.EndpointChannelConfiguration.kMulitCh;
                        m_apoCtrlHeadphone.DeviceState = m_apoCtrlHeadphone.audioNotify.GetDeviceStatus(m_apoCtrlHeadphone.apoEndpoint.RegistryPath);
                    }
                }
            }
        }
        /// <summary>
        /// Resolves a role to a controller. It borrows another slot's controller when the role's
        /// own slot is empty, or when another slot fits better. It returns null for an unknown role
        /// or when nothing fits, and never creates controllers.
        /// </summary>
        public RalmedexApoCtrl GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType nType)
        {
            switch (nType)
            {
                case RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_INTERNALSPEAKER:
                    // Internal role: its own slot wins when set. Otherwise it takes the
                    // headphone-slot, then speakers-slot controller whose device type is
                    // otInternal, else null.
                    if (m_apoCtrlIntSpk == null)
                    {
                        if (m_apoCtrlHeadphone != null && m_apoCtrlHeadphone.IDeviceType == (int)RalmedexApoCtrl.OutType.otInternal)
                        {
                            return m_apoCtrlHeadphone;
                        }
                        if (m_apoCtrlSpeaker != null && m_apoCtrlSpeaker.IDeviceType == (int)RalmedexApoCtrl.OutType.otInternal)
                        {
                            return m_apoCtrlSpeaker;
                        }
                    }
                    return m_apoCtrlIntSpk;
                case RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS:
                    // Speakers role with an empty slot. If at most one other slot is filled, an
                    // otExternal controller is preferred, headphone slot first, then any
                    // controller at all. Example: a lone headphone controller of type otHeadphone
                    // is returned for speakers.
                    if (m_apoCtrlSpeaker == null)
                    {
                        if (m_apoCtrlIntSpk == null || m_apoCtrlHeadphone == null)
                        {
                            if (m_apoCtrlHeadphone != null && m_apoCtrlHeadphone.IDeviceType == (int)RalmedexApoCtrl.OutType.otExternal)
                            {
                                return m_apoCtrlHeadphone;
                            }
                            if (m_apoCtrlIntSpk != null && m_apoCtrlIntSpk.IDeviceType == (int)RalmedexApoCtrl.OutType.otExternal)
                            {
                                return m_apoCtrlIntSpk;
                            }
                            if (m_apoCtrlHeadphone != null)
                            {
                                return m_apoCtrlHeadphone;
                            }
                            if (m_apoCtrlIntSpk != null)
                            {
                                return m_apoCtrlIntSpk;
                            }
                        }
                        else if (m_apoCtrlIntSpk != null || m_apoCtrlHeadphone != null)
                        {
                            // Reached only with both other slots filled, so the else-if test
                            // always holds and neither slot is null here. The order is:
                            // default-endpoint external headphone, default-endpoint external
                            // internal, any external headphone, any external internal. Otherwise
                            // the return below yields null.
                            if (m_apoCtrlHeadphone.IsDefaultEndpoint() && m_apoCtrlHeadphone.IDeviceType == (int)RalmedexApoCtrl.OutType.otExternal)
                            {
                                return m_apoCtrlHeadphone;
                            }
                            else if (m_apoCtrlIntSpk.IsDefaultEndpoint() && m_apoCtrlIntSpk.IDeviceType == (int)RalmedexApoCtrl.OutType.otExternal)
                            {
                                return m_apoCtrlIntSpk;
                            }
                            else if (m_apoCtrlHeadphone.IDeviceType == (int)RalmedexApoCtrl.OutType.otExternal)
                            {
                                return m_apoCtrlHeadphone;
                            }
                            else if (m_apoCtrlIntSpk.IDeviceType == (int)RalmedexApoCtrl.OutType.otExternal)
                            {
                                return m_apoCtrlIntSpk;
                            }
                        } 
                    }
                    else
                    {
                        // Speakers slot filled: it is returned when it is the only filled slot.
                        // Otherwise a default-endpoint otExternal controller is looked for in
                        // speakers, headphone, internal order, with the speakers slot as the
                        // fallback even when it is not external.
                        if (m_apoCtrlIntSpk == null && m_apoCtrlHeadphone == null)
                        {
                            return m_apoCtrlSpeaker;
                        }
                        else if (m_apoCtrlSpeaker.IsDefaultEndpoint() && m_apoCtrlSpeaker.IDeviceType == (int)RalmedexApoCtrl.OutType.otExternal)
                        {
                            return m_apoCtrlSpeaker;
                        }
                        else if (m_apoCtrlHeadphone != null && m_apoCtrlHeadphone.IsDefaultEndpoint() && m_apoCtrlHeadphone.IDeviceType == (int)RalmedexApoCtrl.OutType.otExternal)
                        {
                            return m_apoCtrlHeadphone;
                        }
                        else if (m_apoCtrlIntSpk != null && m_apoCtrlIntSpk.IsDefaultEndpoint() && m_apoCtrlIntSpk.IDeviceType == (int)RalmedexApoCtrl.OutType.otExternal)
                        {
                            return m_apoCtrlIntSpk;
                        }
                    }
                    return m_apoCtrlSpeaker;
                case RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES:
                    // Headphones role mirrors the speakers role, with the speakers and internal
                    // slots as donors. With an empty slot and at most one donor, it takes an
                    // otHeadphone donor (internal first), then any donor. With both donors, a
                    // default-endpoint otHeadphone comes first, then any otHeadphone.
                    if (m_apoCtrlHeadphone == null)
                    {
                        if (m_apoCtrlIntSpk == null || m_apoCtrlSpeaker == null)
                        {
                            if (m_apoCtrlIntSpk != null && m_apoCtrlIntSpk.IDeviceType == (int)RalmedexApoCtrl.OutType.otHeadphone)
                            {
                                return m_apoCtrlIntSpk;
                            }
                            if (m_apoCtrlSpeaker != null && m_apoCtrlSpeaker.IDeviceType == (int)RalmedexApoCtrl.OutType.otHeadphone)
                            {
                                return m_apoCtrlSpeaker;
                            }
                            if (m_apoCtrlSpeaker != null)
                            {
                                return m_apoCtrlSpeaker;
                            }
                            if (m_apoCtrlIntSpk != null)
                            {
                                return m_apoCtrlIntSpk;
                            }
                        }
                        else if (m_apoCtrlSpeaker != null && m_apoCtrlIntSpk != null)
                        {
                            if (m_apoCtrlSpeaker.IsDefaultEndpoint() && m_apoCtrlSpeaker.IDeviceType == (int)RalmedexApoCtrl.OutType.otHeadphone)
                            {
                                return m_apoCtrlSpeaker;
                            }
                            else if (m_apoCtrlIntSpk.IsDefaultEndpoint() && m_apoCtrlIntSpk.IDeviceType == (int)RalmedexApoCtrl.OutType.otHeadphone)
                            {
                                return m_apoCtrlIntSpk;
                            }
                            else if (m_apoCtrlSpeaker.IDeviceType == (int)RalmedexApoCtrl.OutType.otHeadphone)
                            {
                                return m_apoCtrlSpeaker;
                            }
                            else if (m_apoCtrlIntSpk.IDeviceType == (int)RalmedexApoCtrl.OutType.otHeadphone)
                            {
                                return m_apoCtrlIntSpk;
                            }
                        }
                    }
                    else
                    {
                        // Headphone slot filled: it wins when it is the only filled slot.
                        // Otherwise a default-endpoint otHeadphone controller is looked for in
                        // headphone, internal, speakers order, falling back to the headphone slot.
                        if (m_apoCtrlIntSpk == null && m_apoCtrlSpeaker == null)
                        {                           
                            return m_apoCtrlHeadphone;
                        }
                        else if (m_apoCtrlHeadphone.IsDefaultEndpoint() && m_apoCtrlHeadphone.IDeviceType == (int)RalmedexApoCtrl.OutType.otHeadphone)
                        {
                            return m_apoCtrlHeadphone;
                        }
                        else if (m_apoCtrlIntSpk != null && m_apoCtrlIntSpk.IsDefaultEndpoint() && m_apoCtrlIntSpk.IDeviceType == (int)RalmedexApoCtrl.OutType.otHeadphone)
                        {
                            return m_apoCtrlIntSpk;
                        }
                        else if (m_apoCtrlSpeaker != null && m_apoCtrlSpeaker.IsDefaultEndpoint() && m_apoCtrlSpeaker.IDeviceType == (int)RalmedexApoCtrl.OutType.otHeadphone)
                        {
                            return m_apoCtrlSpeaker;
                        }
                    }
                    return m_apoCtrlHeadphone;
                default:
                    return null;
            }
        }
        #endregion
         
        

        /// <summary>
        /// Builds one C_SetupUI with the panel, output type or error to show, and sends it through
        /// ST_Notify. The case depends on which role slots are filled: none; exactly one; several
        /// with a default endpoint among them, checked speakers, internal, headphones; or several
        /// with no default, where m_targetPanel decides. Fields a path does not assign keep the
        /// values a new C_SetupUI starts with.
        /// </summary>
        public void SetUI()
        {
            Constants.C_SetupUI SObj = new Constants.C_SetupUI();

            // No controllers: the panel is inferred from the stored state of whatever endpoint
            // still has the processor, and a temporary watcher is created if none exists.
            if (m_apoCtrlHeadphone == null && m_apoCtrlSpeaker == null && m_apoCtrlIntSpk == null)
            {
                using (AudioSupport audioSupport = new AudioSupport())
                {
                    #region Error Dialog
                    // A null or empty path means no endpoint has the processor; the outer else
                    // handles that case.
                    string endpoint_registry_path = audioSupport.IsDTSAPOInstalledonAnyEndpointAndReturnApoRegPath();

                    if (endpoint_registry_path != null && endpoint_registry_path != "")
                    {
                        FormFactor formfact = FormFactor.Determining;
                        string strMMDevEpIdLocal = null;
                        string strMMDevEpIdRemote = null;
                        string strRemoteApoEp = null;
                        string strEndpointId = null;
                        string apoMode = null;
                        //find the mmdevice id of the apo endpoint
                        strMMDevEpIdLocal = audioSupport.GetMMDevieIDFromApoEndpoint(endpoint_registry_path);

                        // Looks for the processor on a second audio device; that device's MM id is
                        // fetched only if one is found.
                        if (strMMDevEpIdLocal != null && strMMDevEpIdLocal != "")
                            strRemoteApoEp = audioSupport.GetDTSAPOEnpointApoRegPathInstalledOnAnotherMMDevice(strMMDevEpIdLocal);

                        if (strRemoteApoEp != null && strRemoteApoEp != "")
                            strMMDevEpIdRemote = audioSupport.GetMMDevieIDFromApoEndpoint(strRemoteApoEp);

                        formfact = audioSupport.GetEndpointFormFactorFromApoEpRegPath(endpoint_registry_path);
                        strEndpointId = audioSupport.GetEndpointGuidFromAPOEndpoint(endpoint_registry_path);
                        apoMode = audioSupport.GetCurrentModeFromAPOEndpoint(endpoint_registry_path);

                        // The second device takes over when it is the default endpoint and not
                        // unplugged. Example: the local path is an internal speaker and the remote
                        // path a plugged-in default headset, so form factor, guid, mode and path
                        // all come from the remote endpoint.
                        if (strRemoteApoEp != null && strMMDevEpIdRemote != null &&
                            audioSupport.IsDefaultEndpoint(strMMDevEpIdRemote) && audioSupport.GetDeviceStatus(strMMDevEpIdRemote) != EndpointDeviceState.Unplugged)
                        {
                            strMMDevEpIdLocal = strMMDevEpIdRemote;
                            formfact = audioSupport.GetEndpointFormFactorFromApoEpRegPath(strRemoteApoEp);
                            strEndpointId = audioSupport.GetEndpointGuidFromAPOEndpoint(strRemoteApoEp);
                            apoMode = audioSupport.GetCurrentModeFromAPOEndpoint(strRemoteApoEp);
                            endpoint_registry_path = strRemoteApoEp;
                        }
                        else
                        {
                            // Otherwise the second device still takes over when the local endpoint
                            // is internal, still determining its form factor, or unplugged, and
                            // the second device exists and is not unplugged.
                            if ((formfact == FormFactor.Internal || formfact == FormFactor.Determining || audioSupport.GetDeviceStatus(strMMDevEpIdLocal) == EndpointDeviceState.Unplugged) &&
                                (strRemoteApoEp != null && strMMDevEpIdRemote != null && audioSupport.GetDeviceStatus(strMMDevEpIdRemote) != EndpointDeviceState.Unplugged))
                            {
                                strMMDevEpIdLocal = strMMDevEpIdRemote;
                                formfact = audioSupport.GetEndpointFormFactorFromApoEpRegPath(strRemoteApoEp);
                                strEndpointId = audioSupport.GetEndpointGuidFromAPOEndpoint(strRemoteApoEp);
                                apoMode = audioSupport.GetCurrentModeFromAPOEndpoint(strRemoteApoEp);
                                endpoint_registry_path = strRemoteApoEp;
                            }
                        }

                        // The registry path alone holds the stored mode, and the path plus
                        // "Unplug" holds the op mode saved by ChangeDeviceState on disable. A
                        // missing key yields the int 0, which leaves the matching string empty.
                        bool IsRTK = audioSupport.IsRTKCodec(strMMDevEpIdLocal);
                        string strMode = "";
                        string strUnplugMode = "";

                        ApplicationStorage settingStoreObj = new ApplicationStorage();
                        ApplicationStorage.Settings storeSettingsObj = settingStoreObj.GetSettings();
                        string unplugKey = endpoint_registry_path + "Unplug";
                        object apo_storedvalue = storeSettingsObj.GetValue(endpoint_registry_path, 0);
                        object apo_unplug_storedvalue = storeSettingsObj.GetValue(unplugKey, 0);
                        if (!apo_storedvalue.Equals(0))
                        {
                            strMode = apo_storedvalue.ToString();
                        }
                        if (!apo_unplug_storedvalue.Equals(0))
                        {
                            strUnplugMode = apo_unplug_storedvalue.ToString();
                        }
                        //Function to determine which panel to display based on the form factor and the mode in which the APO was played when it got unplugged
                        if (formfact != FormFactor.Determining)
                        {
                            // Headphone form factor: an "UAPO3-External Stereo" stored mode shows
                            // speakers as external. Otherwise the output type is headphone, with
                            // the speakers panel when the stored mode mentions Surround, Baseline
                            // or 3D, and the headphones panel otherwise.
                            if (formfact == FormFactor.Headphones)
                            {
                                if (strMode.Contains("UAPO3-External Stereo"))
                                {
                                    SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                                    SObj.Param_OutType = RalmedexApoCtrl.OutType.otExternal;
                                }
                                else
                                {
                                    if (strMode.Contains("Surround") || strMode.Contains("Baseline") || strMode.Contains("3D"))
                                    {
                                        SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                                    }
                                    else
                                    {
                                        SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_HEADPHONES;
                                    }
                                    SObj.Param_OutType = RalmedexApoCtrl.OutType.otHeadphone;
                                }
                            }
                            else if (formfact == FormFactor.Speaker)
                            {
                                // A null local MM device id skips these checks and shows external
                                // speakers.
                                if (strMMDevEpIdLocal != null)
                                {
                                    EndpointDeviceState localDeviceState = audioSupport.GetDeviceStatus(strMMDevEpIdLocal);
                                    // Here Surround is tested in the endpoint's current mode,
                                    // while Baseline and 3D are tested in the stored mode. Output
                                    // type is left as the new C_SetupUI holds it.
                                    if (apoMode.Contains("UAPO3-Headphone"))
                                    {
                                        if (apoMode.Contains("Surround") || strMode.Contains("Baseline") || strMode.Contains("3D"))
                                        {
                                            SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                                        }
                                        else
                                        {
                                            SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_HEADPHONES;
                                        }
                                    }
                                    else
                                    {
                                        /*
                                        * if hdmi/DP/Headphone are is connected and if APO unplugged at the time when it playing stereo or surround then
                                        * based on the selected UI output type headphone/speaker needs to be displayed
                                        */
                                        if (localDeviceState == EndpointDeviceState.Disabled && IsRTK)
                                        {
                                            // For a disabled endpoint when IsRTKCodec is true: the
                                            // headphones panel, unless the saved unplug mode
                                            // contains "UAPO3-External Stereo" and IPanel is not
                                            // headphones. When IPanel is headphones, the unplug
                                            // key is also rewritten to "UAPO3-Headphone".
                                            if (!strUnplugMode.Contains("UAPO3-External Stereo") || IPanel == Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_HEADPHONES)
                                            {
                                                if (IPanel == Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_HEADPHONES)
                                                {
                                                    unplugKey = endpoint_registry_path + "Unplug";
                                                    storeSettingsObj = settingStoreObj.GetSettings();
                                                    storeSettingsObj.SetValue(unplugKey, "UAPO3-Headphone");
                                                    settingStoreObj.SaveSettings(storeSettingsObj);
                                                }
                                                SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_HEADPHONES;
                                            }
                                            else
                                            {
                                                SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                                                SObj.Param_OutType = RalmedexApoCtrl.OutType.otExternal;
                                            }
                                        }
                                        else
                                        {
                                            SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                                            SObj.Param_OutType = RalmedexApoCtrl.OutType.otExternal;
                                        }
                                    }
                                }
                                else
                                {
                                    SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                                    SObj.Param_OutType = RalmedexApoCtrl.OutType.otExternal;
                                }
                            }
                            else
                            {
                                // Any other known form factor, such as Internal, shows the
                                // speakers panel, with output type internal for Internal and
                                // external otherwise.
                                SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                                SObj.Param_OutType = formfact == FormFactor.Internal ? RalmedexApoCtrl.OutType.otInternal : RalmedexApoCtrl.OutType.otExternal;
                            }
                            // The temporary watcher is created on the chosen endpoint's guid only
                            // if none exists; an existing one keeps its original endpoint.
                            if (audio_notify_temp == null)
                                audio_notify_temp = new AudioNotify(this, strEndpointId, true, false);
                        }
                        else
                        {
                            // Form factor still Determining: report the device as unavailable as
                            // an error instead of choosing a panel.
                            if (audio_notify_temp == null)
                                audio_notify_temp = new AudioNotify(this, strEndpointId, true, false);

                            SObj.IsErrorOccured = true;
                            SObj.ErrorType = Constants.ErrorSetupUI.RALMEDEX_Audio_Is_Unavailable_For_The_Specified_Audio_Device_CloseAllWindow;
                        }
                    }
                    else
                    {
                        // No endpoint has the processor, so a watcher with an empty guid is
                        // created if none exists.
                        if(audio_notify_temp == null)
                            audio_notify_temp = new AudioNotify(this, "", true, false);
                            
                        // The vendor key under HKLM is opened read-only only to test its presence.
                        // If present, the controllers are rebuilt and the driver-uninstalled error
                        // is reported; if absent, the headphones panel is shown.
                        const string subKey = @"Software\RALMEDEX Audio";
                        Microsoft.Win32.RegistryKey vendorKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey,false);
                        if (vendorKey != null)
                        {
                            vendorKey.Close();
                            ApoInitEndpoint();
                            SObj.IsErrorOccured = true;
                            SObj.ErrorType = Constants.ErrorSetupUI.Audio_Driver_Uninstalled_Please_Reinstall_The_Audio_Driver_App_Exits;
                        }
                        else
                        {
                            SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_HEADPHONES;
                            SObj.Param_OutType = RalmedexApoCtrl.OutType.otHeadphone;
                        }
                    }
                    #endregion
                }
            }
            else if (m_apoCtrlIntSpk != null && m_apoCtrlHeadphone == null && m_apoCtrlSpeaker == null)
            {
                // Only the internal slot is filled. Powered on: otInternal shows
                // speakers/internal; otExternal with SS3D installed for "UAPO3-External Stereo"
                // shows speakers/external; SS3D for "UAPO3-Headphone" shows speakers/headphone;
                // anything else shows headphones. Powered off shows OFF with output type external.
                if (m_apoCtrlIntSpk.BPowerOn)
                {
                    if (m_apoCtrlIntSpk.IDeviceType == (int)RalmedexApoCtrl.OutType.otInternal)
                    {
                        SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                        SObj.Param_OutType = RalmedexApoCtrl.OutType.otInternal;
                    }
                    #region external support
                    else if (m_apoCtrlIntSpk.IDeviceType == (int)RalmedexApoCtrl.OutType.otExternal && m_apoCtrlIntSpk.IsTechInstalledOnEndPoint(m_apoCtrlIntSpk.apoEndpoint, "SS3D", "UAPO3-External Stereo"))
                    {
                        SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                        SObj.Param_OutType = RalmedexApoCtrl.OutType.otExternal;
                    }
                    #endregion
                    else if (m_apoCtrlIntSpk.IsTechInstalledOnEndPoint(m_apoCtrlIntSpk.apoEndpoint, "SS3D", "UAPO3-Headphone"))
                    {
                        SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                        SObj.Param_OutType = RalmedexApoCtrl.OutType.otHeadphone;
                    }
                    else
                    {
                        SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_HEADPHONES;
                        SObj.Param_OutType = RalmedexApoCtrl.OutType.otHeadphone;
                    }
                }
                else
                {
                    SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_OFF;
                    SObj.Param_OutType = RalmedexApoCtrl.OutType.otExternal;
                }
            }
            else if (m_apoCtrlSpeaker != null && m_apoCtrlIntSpk == null && m_apoCtrlHeadphone == null)
            {
                // Only the speakers slot is filled. The same rules apply, with the internal and
                // SS3D-external cases merged and the output type copied from the device type.
                // Example: IDeviceType otInternal, powered on, gives the speakers panel with
                // Param_OutType otInternal.
                if (m_apoCtrlSpeaker.BPowerOn)
                {
                    if (m_apoCtrlSpeaker.IDeviceType == (int)RalmedexApoCtrl.OutType.otInternal || (m_apoCtrlSpeaker.IDeviceType == (int)RalmedexApoCtrl.OutType.otExternal
                        && m_apoCtrlSpeaker.IsTechInstalledOnEndPoint(m_apoCtrlSpeaker.apoEndpoint, "SS3D", "UAPO3-External Stereo")))
                    {
                        SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                        SObj.Param_OutType = (RalmedexApoCtrl.OutType)(m_apoCtrlSpeaker.IDeviceType);
                    }
                    else if (m_apoCtrlSpeaker.IsTechInstalledOnEndPoint(m_apoCtrlSpeaker.apoEndpoint, "SS3D", "UAPO3-Headphone"))
                    {
                        SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                        SObj.Param_OutType = RalmedexApoCtrl.OutType.otHeadphone;
                    }
                    else
                    {
                        SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_HEADPHONES;
                        SObj.Param_OutType = RalmedexApoCtrl.OutType.otHeadphone;
                    }
                }
                else
                {
                    SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_OFF;
                    SObj.Param_OutType = RalmedexApoCtrl.OutType.otExternal;
                }
            }
            else if (m_apoCtrlHeadphone != null && m_apoCtrlSpeaker == null && m_apoCtrlIntSpk == null)
            {
                // Only the headphone slot is filled. The same rules apply, but the headphones and
                // OFF panels leave the output type as initialised.
                if (m_apoCtrlHeadphone.BPowerOn)
                {
                    if (m_apoCtrlHeadphone.IDeviceType == (int)RalmedexApoCtrl.OutType.otInternal || (m_apoCtrlHeadphone.IDeviceType == (int)RalmedexApoCtrl.OutType.otExternal
                        && m_apoCtrlHeadphone.IsTechInstalledOnEndPoint(m_apoCtrlHeadphone.apoEndpoint, "SS3D", "UAPO3-External Stereo")))
                    {
                        SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                        SObj.Param_OutType = (RalmedexApoCtrl.OutType)(m_apoCtrlHeadphone.IDeviceType);

                    }
                    else if (m_apoCtrlHeadphone.IsTechInstalledOnEndPoint(m_apoCtrlHeadphone.apoEndpoint, "SS3D", "UAPO3-Headphone"))
                    {
                        SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                        SObj.Param_OutType = RalmedexApoCtrl.OutType.otHeadphone;

                    }
                    else
                    {
                        SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_HEADPHONES;
                    }
                }
                else
                {
                    SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_OFF;
                }
            }
            else if (m_apoCtrlSpeaker != null && m_apoCtrlSpeaker.IsDefaultEndpoint() == true)
            {
                // Several slots filled: the first default endpoint among speakers, internal and
                // headphones decides, using the single-slot rules. Its headphones and OFF panels
                // leave the output type unset.
                if (m_apoCtrlSpeaker.BPowerOn)
                {
                    if (m_apoCtrlSpeaker.IDeviceType == (int)RalmedexApoCtrl.OutType.otInternal || (m_apoCtrlSpeaker.IDeviceType == (int)RalmedexApoCtrl.OutType.otExternal
                        && m_apoCtrlSpeaker.IsTechInstalledOnEndPoint(m_apoCtrlSpeaker.apoEndpoint, "SS3D", "UAPO3-External Stereo")))
                    {
                        SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                        SObj.Param_OutType = (RalmedexApoCtrl.OutType)(m_apoCtrlSpeaker.IDeviceType);
                    }
                    else if (m_apoCtrlSpeaker.IsTechInstalledOnEndPoint(m_apoCtrlSpeaker.apoEndpoint, "SS3D", "UAPO3-Headphone"))
                    {
                        SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                        SObj.Param_OutType = RalmedexApoCtrl.OutType.otHeadphone;
                    }
                    else
                    {
                        SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_HEADPHONES;
                    }
                }
                else
                {
                    SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_OFF;
                }
            }
            else if (m_apoCtrlIntSpk != null && m_apoCtrlIntSpk.IsDefaultEndpoint() == true)
            {
                if (m_apoCtrlIntSpk.BPowerOn)
                {
                    #region external support
                    if (m_apoCtrlIntSpk.IDeviceType == (int)RalmedexApoCtrl.OutType.otInternal || (m_apoCtrlIntSpk.IDeviceType == (int)RalmedexApoCtrl.OutType.otExternal
                        && m_apoCtrlIntSpk.IsTechInstalledOnEndPoint(m_apoCtrlIntSpk.apoEndpoint, "SS3D", "UAPO3-External Stereo")))
                    {
                        SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                        SObj.Param_OutType = (RalmedexApoCtrl.OutType)(m_apoCtrlIntSpk.IDeviceType);
                    }
                    #endregion
                    else if (m_apoCtrlIntSpk.IsTechInstalledOnEndPoint(m_apoCtrlIntSpk.apoEndpoint, "SS3D", "UAPO3-Headphone"))
                    {
                        SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                        SObj.Param_OutType = RalmedexApoCtrl.OutType.otHeadphone;
                    }
                    else
                    {
                        SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_HEADPHONES;
                    }
                }
                else
                {
                    SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_OFF;
                }
            }
            else if (m_apoCtrlHeadphone != null && m_apoCtrlHeadphone.IsDefaultEndpoint() == true)
            {
                if (m_apoCtrlHeadphone.BPowerOn)
                {
                    if (m_apoCtrlHeadphone.IDeviceType == (int)RalmedexApoCtrl.OutType.otInternal || (m_apoCtrlHeadphone.IDeviceType == (int)RalmedexApoCtrl.OutType.otExternal
                        && m_apoCtrlHeadphone.IsTechInstalledOnEndPoint(m_apoCtrlHeadphone.apoEndpoint, "SS3D", "UAPO3-External Stereo")))
                    {
                        SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                        SObj.Param_OutType = (RalmedexApoCtrl.OutType)(m_apoCtrlHeadphone.IDeviceType);
                    }
                    else if (m_apoCtrlHeadphone.IsTechInstalledOnEndPoint(m_apoCtrlHeadphone.apoEndpoint, "SS3D", "UAPO3-Headphone"))
                    {
                        SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                        SObj.Param_OutType = RalmedexApoCtrl.OutType.otHeadphone;
                    }
                    else
                    {
                        SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_HEADPHONES;
                    }
                }
                else
                {
                    SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_OFF;
                }
            }
            else
            {
                // No filled slot is the default endpoint, so m_targetPanel decides. The
                // internal-panel check and the speakers check are separate ifs, but m_targetPanel
                // can match only one of them.
                if (m_targetPanel == Constants.PanelId.RALMEDEX_APO3_GUI_PANL_INT_SPK && m_apoCtrlIntSpk != null)
                {
                    if (m_apoCtrlIntSpk.BPowerOn)
                    {
                        SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                        SObj.Param_OutType = RalmedexApoCtrl.OutType.otInternal;
                    }
                    else
                    {
                        SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_OFF;
                    }
                }
                // Speakers target: the speakers slot is used if its type is not headphone, else
                // the internal slot under the same test. If neither fits, the C_SetupUI keeps its
                // initial panel.
                if (m_targetPanel == Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS)
                {
                    if (m_apoCtrlSpeaker != null && m_apoCtrlSpeaker.IDeviceType != (int)RalmedexApoCtrl.OutType.otHeadphone)
                    {
                        if (m_apoCtrlSpeaker.BPowerOn == false)
                        {
                            SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_OFF;
                        }
                        else
                        {
                            SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                            SObj.Param_OutType = (RalmedexApoCtrl.OutType)(m_apoCtrlSpeaker.IDeviceType);
                        }
                    }
                    else if (m_apoCtrlIntSpk != null && m_apoCtrlIntSpk.IDeviceType != (int)RalmedexApoCtrl.OutType.otHeadphone)
                    {
                        if (m_apoCtrlIntSpk.BPowerOn == false)
                        {
                            SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_OFF;
                        }
                        else
                        {
                            SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                            SObj.Param_OutType = (RalmedexApoCtrl.OutType)(m_apoCtrlIntSpk.IDeviceType);
                        }

                    }
                }
                else if (m_targetPanel == Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_HEADPHONES)
                {
                    // A headphones target with an empty headphone slot also leaves the panel as
                    // initialised.
                    if (m_apoCtrlHeadphone != null)
                    {
                        if (m_apoCtrlHeadphone.BPowerOn == false)
                        {
                            SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_OFF;
                        }
                        else
                        {
                            SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_HEADPHONES;
                        }
                    }
                }
                else if (m_targetPanel == Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_OFF)
                {
                    SObj.Param_PanelId = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_OFF;
                }
            }

            // Reset before notifying, whichever path was taken.
            deviceFormFactor = RalmedexApoCtrl.OutType.otCount;
            if (ST_Notify != null)
                ST_Notify(SObj);
        }

        /// <summary>
        /// Synchronous form used by the headphone-selection panel, with no wait, no type comparison
        /// and no remapping. Every role slot whose registry path contains reg_path (ignoring case),
        /// or whose guid equals it, receives the change. One controller held in two slots therefore
        /// receives it twice. SetUI follows.
        /// </summary>
        public void DispatchSpeakerChangeFromHeadphoneSelectionPanel(int speaker_change, string reg_path)
        {
            if (speaker_change != previous_speaker_change_value)
            {
                previous_speaker_change_value = speaker_change;
            }

            string endpointGuid = "";
            using (AudioSupport audioSupport = new AudioSupport())
            {

                if (m_apoCtrlSpeaker != null)
                {
                    endpointGuid = audioSupport.GetEndpointGuidFromAPOEndpoint(m_apoCtrlSpeaker.apoEndpoint.RegistryPath);
                    if (m_apoCtrlSpeaker.apoEndpoint.RegistryPath.ToUpper().Contains(reg_path.ToUpper()) || endpointGuid.Equals(reg_path))
                    {
                        m_apoCtrlSpeaker.DispatchSpeakerChange(speaker_change);
                    }
                }
                if (m_apoCtrlIntSpk != null)
                {
                    endpointGuid = audioSupport.GetEndpointGuidFromAPOEndpoint(m_apoCtrlIntSpk.apoEndpoint.RegistryPath);
                    if (m_apoCtrlIntSpk.apoEndpoint.RegistryPath.ToUpper().Contains(reg_path.ToUpper()) || endpointGuid.Equals(reg_path))
                    {
                        m_apoCtrlIntSpk.DispatchSpeakerChange(speaker_change);
                    }
                }
                if (m_apoCtrlHeadphone != null)
                {
                    endpointGuid = audioSupport.GetEndpointGuidFromAPOEndpoint(m_apoCtrlHeadphone.apoEndpoint.RegistryPath);
                    if (m_apoCtrlHeadphone.apoEndpoint.RegistryPath.ToUpper().Contains(reg_path.ToUpper()) || endpointGuid.Equals(reg_path))
                    {
                        m_apoCtrlHeadphone.DispatchSpeakerChange(speaker_change);
                    }
                }
            }
            SetUI();
        }

        /*Instance:OPEN*/
        public static RalmedexApoProcessor GetRalmedexApoProcessorInstance()
        {
            // Created on first call, without a lock.
            RalmedexApoProcessorInstance = RalmedexApoProcessorInstance ?? new RalmedexApoProcessor();
            return RalmedexApoProcessorInstance;
        }

        /// <summary>
        /// Drops the static reference without DeInit of the controllers or disposal of the
        /// watchers. The next GetRalmedexApoProcessorInstance call builds a new, uninitialised
        /// processor that needs App_StartUp.
        /// </summary>
        public static void ShutDownInstance()
        {
            RalmedexApoProcessorInstance = null;
        }
        /* Instance: CLOSE */
        /*APO: OPEN*/

        /*UI Data*/
        public static bool DisableExtSpkIcon
        {
            // Reads RALMEDEXExtSpkDisable under the vendor key in HKLM. Any value above 0 gives
            // true. A missing key or value gives false, and a value that is not an int makes the
            // cast throw, which is caught and also gives false.
            get
            {
                bool retVal = false;
                try
                {
                    const string subKey = @"Software\RALMEDEX Audio";
                    using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey, false))
                    {
                        if (key != null)
                        {
                            int regValue = (int)key.GetValue("RALMEDEXExtSpkDisable", 0);
                            if (regValue > 0)
                            {
                                retVal = true;
                            }
                            else
                            {
                                retVal = false;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                return retVal;
            }
        }

        /// <summary>
        /// Reads a parameter of the current controller, or -1 when none is selected.
        /// GetEffectSettingForApoEndPoint issues get commands before reading apoParams the same
        /// way.
        /// </summary>
        public long GetApoParam(int ParamID)
        {
            long returnVal = -1;
            if (m_apoCtrl != null)
            {
                returnVal = m_apoCtrl.apoParams[ParamID];
            }
            return returnVal;
        }
        /// <summary>
        /// Device type of the current controller as an int, or -1 without one, the same convention
        /// the other getters use.
        /// </summary>
        public int GetDeviceType()
        {
            int returnVal = -1;
            if (m_apoCtrl != null)
            {
                returnVal = m_apoCtrl.IDeviceType;
            }
            return returnVal;
        }
        /// <summary>
        /// Makes the role's controller current, enables GEQ on it, and builds a flags value. When
        /// powered on, bass boost and volume leveling come from fresh get commands, where exactly 1
        /// counts as on. 3D, surround and baseline come from the mode stored under speaker string,
        /// a dot and the registry path; with nothing stored they come from the controller's
        /// defaults for its current output type. It returns None (32) alone when no controller fits
        /// or the controller is powered off.
        /// </summary>
        public int GetEffectSettingForApoEndPoint(RalmedexApoCtrl.RalmedexDeviceEndpointType ENDPOINT)
        {
            RALMEDEX_APO_ENDPOINT_EFFECT _effect = RALMEDEX_APO_ENDPOINT_EFFECT.RALMEDEX_APO_ENDPOINT_EFFECT_None;

            string speakerString = "";
            string strMode = null;
            object apo_storedvalue = null;

            m_apoCtrl = GetApoCtrl(ENDPOINT);

            if (m_apoCtrl == null)
                return (int)_effect;

            /* Speaker or Headphone speaker end point - GEQ */
            speakerString = m_apoCtrl.SpeakerString;
            // GEQ is enabled whether or not the controller is powered on.
            m_apoCtrl.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutGeqEnable, 1);
            /* PowerOn - GEQ */
            if (m_apoCtrl.BPowerOn)
            {
                m_apoCtrl.ApoCommand(RalmedexApoCtrl.EApoCommand.apoGetBassBoost, 0);
                m_apoCtrl.ApoCommand(RalmedexApoCtrl.EApoCommand.apoGetTruVolume, 0);

                long bassboost = m_apoCtrl.apoParams[(int)RalmedexApoCtrl.ParamId.RALMEDEX_APO_EFFECT_BASS_BOOST];
                long tvolume = m_apoCtrl.apoParams[(int)RalmedexApoCtrl.ParamId.RALMEDEX_APO_EFFECT_VOL];

                if (bassboost == 1)
                    _effect |= RALMEDEX_APO_ENDPOINT_EFFECT.RALMEDEX_APO_ENDPOINT_EFFECT_BassBoost;

                if (tvolume == 1)
                    _effect |= RALMEDEX_APO_ENDPOINT_EFFECT.RALMEDEX_APO_ENDPOINT_EFFECT_VolumeLeveling;

                /* Get Setting configuration from registry */
                bool f3dLevel = false;
                bool fSncLevel = false;
                bool fBaselineLevel = false;

                ApplicationStorage settingStoreObj = new ApplicationStorage();
                ApplicationStorage.Settings storeSettingsObj = settingStoreObj.GetSettings();

                string combined_reg_path = speakerString + "." + m_apoCtrl.apoEndpoint.RegistryPath;
                apo_storedvalue = storeSettingsObj.GetValue(combined_reg_path, 0);

                if (apo_storedvalue.Equals(0))
                {
                    // Defaults depend on the current output type, so the same endpoint can report
                    // different effects as a speaker or as a headphone.
                    RalmedexApoCtrl.OutType deviceType = m_apoCtrl.CurrentOutputType;
                    /* Get Levelsetting from device based on Technology */
                    f3dLevel = m_apoCtrl.Is3DDefaultOn(deviceType);
                    fSncLevel = m_apoCtrl.IsSurroundDefaultOn(deviceType);
                    fBaselineLevel = m_apoCtrl.IsBaselineDefaultOn(deviceType);
                }
                else
                {
                    strMode = apo_storedvalue.ToString();
                    // IndexOf(...) > 0 needs the word after the first character, so a mode
                    // starting with "3D" yields 0 and is not counted. The checks run 3D, Surround,
                    // Baseline, so a mode naming several picks the first. Example: "X-Surround"
                    // gives IndexOf 2, so only SurroundSound (8) is added.
                    if (strMode.IndexOf("3D") > 0)
                    {
                        f3dLevel = true;
                        fSncLevel = false;
                        fBaselineLevel = false;
                    }
                    else if (strMode.IndexOf("Surround") > 0)
                    {
                        fSncLevel = true;
                        f3dLevel = false;
                        fBaselineLevel = false;
                    }
                    else if (strMode.IndexOf("Baseline") > 0)
                    {
                        f3dLevel = false;
                        fSncLevel = false;
                        fBaselineLevel = true;
                    }
                    else
                    {
                        // Baseline is not reset here, but it already starts false.
                        f3dLevel = false;
                        fSncLevel = false;
                    }
                }

                if (f3dLevel)
                    _effect |= RALMEDEX_APO_ENDPOINT_EFFECT.RALMEDEX_APO_ENDPOINT_EFFECT_3DFx;

                if (fSncLevel)
                    _effect |= RALMEDEX_APO_ENDPOINT_EFFECT.RALMEDEX_APO_ENDPOINT_EFFECT_SurroundSound;

                if (fBaselineLevel)
                    _effect |= RALMEDEX_APO_ENDPOINT_EFFECT.RALMEDEX_APO_ENDPOINT_EFFECT_Baseline;
            }

            return (int)_effect;
        }
        /// <summary>
        /// Channel configuration of the current controller as an int, or -1 without one.
        /// </summary>
        public int GetEndPointChannelConfiguration()
        {
            int returnVal = -1; 
            if (m_apoCtrl != null)
            {
                returnVal = (int)m_apoCtrl.DeviceEpChCfg;
            }
            return returnVal;
        }
        /// <summary>
        /// State last stored on the current controller by ApoInitEndpoint or ChangeDeviceState, or
        /// -1 without one.
        /// </summary>
        public int GetEndPointDeviceState()
        {
            int returnVal = -1;
            if (m_apoCtrl != null)
            {
                returnVal = (int)m_apoCtrl.DeviceState;
            }
            return returnVal;
        }
        /// <summary>
        /// Form factor read fresh through the current controller's watcher for its endpoint, as an
        /// int, or -1 without a controller.
        /// </summary>
        public int GetEndPointFormFactor()
        {
            int returnVal = -1;
            if (m_apoCtrl != null)
            {
                returnVal = (int)m_apoCtrl.audioNotify.GetEndpointFormFactorFromApoEpRegPath(m_apoCtrl.apoEndpoint.RegistryPath);
            }
            return returnVal;
        }
        /// <summary>
        /// Delegates the name lookup to the current controller, or returns -1 without one.
        /// </summary>
        public int GetHeadphoneIdbyName(string HeadPhoneName)
        {
            int returnVal = -1;
            if (m_apoCtrl != null)
            {
                returnVal = m_apoCtrl.GetHeadphoneIdbyName(HeadPhoneName);
            }
            return returnVal;
        }
        /// <summary>
        /// Returns false without sending when no controller is selected or it is powered off. An
        /// apoPutEnable sent through here while off is therefore not delivered; PowerOnRALMEDEX
        /// sends it to the controllers directly.
        /// </summary>
        public bool ExecuteApoCommand(RalmedexApoCtrl.EApoCommand Command, int Ivalue)
        {
            bool returnVal = false;
            if (m_apoCtrl == null || m_apoCtrl.BPowerOn == false)
            {
                return returnVal;
            }
            returnVal = m_apoCtrl.ApoCommand(Command, Ivalue);
            return returnVal;
        }
        /// <summary>
        /// Makes the role's controller the current one for the getters and commands. It returns
        /// false when GetApoCtrl finds none, which also sets m_apoCtrl to null.
        /// </summary>
        public bool InitApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType ENDPOINT)
        {
            bool retVal = false;
            m_apoCtrl = GetApoCtrl(ENDPOINT);
            if(m_apoCtrl != null)
            {
                retVal = true;
            }
            return retVal;
        }
        public bool IsApoCtrlValid()
        {
            if (m_apoCtrl != null)
            {
                return true;
            }
            return false;
        }

        /*APO:CLOSE*/

        /*APO & UI separator*/


        public void App_StartUp(SpeakerTypeNotifier _ST_Notify)
        {
            // The notifier is stored before the first rebuild and SetUI, so the initial panel
            // reaches the caller.
            IPanel = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_NONE;
            IPrevPanel = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_NONE;
            ST_Notify = _ST_Notify;
            /* Initialize APO */
            ApoInitEndpoint();
            SetUI();
        }

        /// <summary>
        /// Switches the current controller to headphone output, enables it, and aims the fallback
        /// panel at headphones before refreshing. Nothing happens without a current controller.
        /// </summary>
        public void AllowHeadPhoneSelection()
        {
            if (m_apoCtrl != null)
            {
                m_apoCtrl.DispatchSpeakerChange((int)RalmedexApoCtrl.OutType.otHeadphone);
                m_apoCtrl.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutEnable, 1);
                m_targetPanel = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_HEADPHONES;
                SetUI();
            }
        }

        public void DispatchSpeakerChange(int speakerChange)
        {
            if (m_apoCtrl != null)
                m_apoCtrl.DispatchSpeakerChange(speakerChange);
        }

        /// <summary>
        /// Sends external output to every role slot on the current controller's endpoint through
        /// the synchronous overload above.
        /// </summary>
        public void DispatchSpeakerChangeFromHeadphoneSelectionPanel()
        {
            if (m_apoCtrl != null)
            {
                DispatchSpeakerChangeFromHeadphoneSelectionPanel((int)RalmedexApoCtrl.OutType.otExternal, m_apoCtrl.apoEndpoint.RegistryPath);
            }
        }

        /// <summary>
        /// Makes the speakers-role controller current, switches it to external and enables it. The
        /// target panel follows the tech installed for "UAPO3-External Stereo": SS3D aims at
        /// speakers and HPX at headphones. With neither, m_targetPanel and the UI are left
        /// unchanged.
        /// </summary>
        public void ExternalSpeaker()
        {
            m_apoCtrl = GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS);
            if (m_apoCtrl != null)
            {
                m_apoCtrl.DispatchSpeakerChange((int)RalmedexApoCtrl.OutType.otExternal);
                m_apoCtrl.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutEnable, 1);
                if (m_apoCtrl.IsTechInstalledOnEndPoint(m_apoCtrl.apoEndpoint, "SS3D", "UAPO3-External Stereo"))
                {
                    m_targetPanel = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_SPEAKERS;
                    SetUI();
                }
                else if (m_apoCtrl.IsTechInstalledOnEndPoint(m_apoCtrl.apoEndpoint, "HPX", "UAPO3-External Stereo"))
                {
                    m_targetPanel = Constants.PanelId.RALMEDEX_APO3_GUI_PANEL_HEADPHONES;
                    SetUI();
                }
            }
        }
        public void GetHeadphoneInfoFromApo()
        {
            if (m_apoCtrl != null)
            {
                m_apoCtrl.GetHeadphoneInfoFromApo();
            }
        }

        /// <summary>
        /// Overwrites the role slots with their GetApoCtrl resolution, which may put one controller
        /// in several slots. It then enables only the first default endpoint among speakers,
        /// headphones and internal; with no default endpoint it enables every filled slot.
        /// </summary>
        public void PowerOnRALMEDEX()
        {
            m_apoCtrlSpeaker = GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS);
            m_apoCtrlHeadphone = GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES);
            m_apoCtrlIntSpk = GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_INTERNALSPEAKER);

            if (m_apoCtrlSpeaker != null && m_apoCtrlSpeaker.IsDefaultEndpoint() == true)
            {
                m_apoCtrlSpeaker.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutEnable, 1);
            }
            else if (m_apoCtrlHeadphone != null && m_apoCtrlHeadphone.IsDefaultEndpoint() == true)
            {
                m_apoCtrlHeadphone.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutEnable, 1);
            }
            else if (m_apoCtrlIntSpk != null && m_apoCtrlIntSpk.IsDefaultEndpoint() == true)
            {
                m_apoCtrlIntSpk.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutEnable, 1);
            }
            else
            {
                if (m_apoCtrlIntSpk != null)
                    m_apoCtrlIntSpk.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutEnable, 1);

                if (m_apoCtrlHeadphone != null)
                    m_apoCtrlHeadphone.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutEnable, 1);

                if (m_apoCtrlSpeaker != null)
                    m_apoCtrlSpeaker.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutEnable, 1);
            }           
            SetUI();
        }

        /// <summary>
        /// Removes from the settings store every entry whose value text contains "ApoOpMode", then
        /// saves. Any failure, such as an entry with a null value, leaves the store unsaved and is
        /// swallowed.
        /// </summary>
        public void CleanUpApoGUIRegLocation()
        {
            try
            {
                ApplicationStorage settingStoreObj = new ApplicationStorage();
                ApplicationStorage.Settings storeSettingsObj = settingStoreObj.GetSettings();
                string opModeTag = "ApoOpMode";
                storeSettingsObj.AllEntries.RemoveAll(item => item.Value.ToString().Contains(opModeTag));
                settingStoreObj.SaveSettings(storeSettingsObj);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Clears the stored op modes and re-resolves the role slots as PowerOnRALMEDEX does. It
        /// then sends apoPutDefault once per distinct endpoint: speakers first, headphones unless
        /// on the speakers endpoint, and internal only if its endpoint differs from each other
        /// filled slot. Example: speakers and headphones on path P and internal on Q give speakers
        /// a reset, skip headphones, and reset internal since Q differs from P.
        /// </summary>
        public void RestoreApo()
        {
            CleanUpApoGUIRegLocation();            
            bool previously_set = false;
            m_apoCtrlSpeaker = GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS);
            m_apoCtrlHeadphone = GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES);
            m_apoCtrlIntSpk = GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_INTERNALSPEAKER);

            if (m_apoCtrlSpeaker != null)
            {
                m_apoCtrlSpeaker.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutDefault, 1);
                previously_set = true;
            }
            if (m_apoCtrlHeadphone != null)
            {
                // previously_set is true here only when the speakers slot is filled, so the
                // speakers path can be read for the comparison.
                if (!previously_set || (previously_set && m_apoCtrlHeadphone.apoEndpoint.RegistryPath != m_apoCtrlSpeaker.apoEndpoint.RegistryPath))
                    m_apoCtrlHeadphone.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutDefault, 1);
                previously_set = true;
            }
            if (m_apoCtrlIntSpk != null)
            {
                if(!previously_set)
                    m_apoCtrlIntSpk.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutDefault, 1);
                else if(m_apoCtrlHeadphone != null && m_apoCtrlSpeaker == null && m_apoCtrlHeadphone.apoEndpoint.RegistryPath != m_apoCtrlIntSpk.apoEndpoint.RegistryPath)
                    m_apoCtrlIntSpk.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutDefault, 1);
                else if(m_apoCtrlHeadphone == null && m_apoCtrlSpeaker != null && m_apoCtrlSpeaker.apoEndpoint.RegistryPath != m_apoCtrlIntSpk.apoEndpoint.RegistryPath)
                    m_apoCtrlIntSpk.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutDefault, 1);
                else if(m_apoCtrlHeadphone != null && m_apoCtrlSpeaker != null && m_apoCtrlHeadphone.apoEndpoint.RegistryPath != m_apoCtrlIntSpk.apoEndpoint.RegistryPath
                    && m_apoCtrlIntSpk.apoEndpoint.RegistryPath != m_apoCtrlSpeaker.apoEndpoint.RegistryPath)
                    m_apoCtrlIntSpk.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutDefault, 1);
            }
            // The UI is refreshed after the resets, whichever slots received one.
            SetUI();
        }
        /*APO & UI separator: Close*/
    }
}
