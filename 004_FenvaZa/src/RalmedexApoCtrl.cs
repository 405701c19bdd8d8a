/*
 * Controls an audio processing object (APO) on one playback endpoint through its COM controller
 * library. ApoInit creates the system object, lets ApoGetEndpoint pick an endpoint for the
 * requested device class, and reads defaults from that endpoint's config properties. It then lets
 * InitApoModeforEndpoint set the output type in IDeviceType, caches mode references and registers
 * for notifications. Modes are found by names of the form "ApoOpMode:<mode>/<speaker type>", and
 * the last mode chosen for each speaker type is kept in ApplicationStorage. The apoParams cache,
 * indexed by ParamId, is refreshed by Get, written and pushed to modes by Set, and reached through
 * ApoCommand; all of these need ApoInit to have returned true.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Collections;
using DeviceSupport;
using RALMEDEX_APO_ControllerLib = MelveVel;


namespace FenvaZa
{
    public partial class RalmedexApoCtrl : IDisposable
    {
        /// <summary>
        /// audioNotify is null when it was never created or was already cleared by DeInit.
        /// </summary>
        public void Dispose()
        {
            // audioSupport is created together with the instance, so it can be disposed without a
            // check. audioNotify exists only once ApoInit has reached its last steps.
            audioSupport.Dispose();
            if (audioNotify != null)
                audioNotify.Dispose();
        }

        /// <summary>
        /// Long-lived helper used by IsHeadsetConnected for its vendor checks. Other methods create
        /// their own short-lived AudioSupport inside using blocks and dispose it at once.
        /// </summary>
        private AudioSupport audioSupport = new AudioSupport();

        /// <summary>
        /// Created by ApoInit, or lazily by GetEndpointNum, and used as the source of every
        /// endpoint enumerator. ApoGetEndpoint dereferences it without a null check.
        /// </summary>
        private RALMEDEX_APO_ControllerLib.SRSAPOSystem apoSystem;

        /// <summary>
        /// Handed to the AudioNotify that ApoInit creates once the endpoint is chosen. It stays
        /// null when the parameterless constructor is used, so that AudioNotify then gets a null
        /// callback.
        /// </summary>
        public NotificationCallback mDeviceNotifyCallback;

        /// <summary>
        /// Device class requested from ApoInit and ApoGetEndpoint. Only HEADPHONES, SPEAKERS,
        /// INTERNALSPEAKER and DEFAULT have a branch in ApoGetEndpoint. Any other value skips every
        /// endpoint, so ApoInit returns false for it.
        /// </summary>
        public enum RalmedexDeviceEndpointType
        {
            RALMEDEX_APO_ENDPOINT_HEADPHONES = 0,
            RALMEDEX_APO_ENDPOINT_SPEAKERS,
            RALMEDEX_APO_ENDPOINT_DEFAULT,
            RALMEDEX_APO_ENDPOINT_INTERNALSPEAKER,
            RALMEDEX_APO_ENDPOINT_USB,
            RALMEDEX_APO_ENDPOINT_BLUETOOTH,
            RALMEDEX_APO_TECH_NUM
        }

        /// <summary>
        /// Values stored in apoParams[RALMEDEX_APO_OPERATION_MODE]. GetOpModeStrfromNum turns each
        /// value into the mode part of an op mode name. _eCount is what GetOpModeNumfromStr returns
        /// for a name it doesn't recognise, and it maps back to an empty mode name.
        /// </summary>
        public enum OperatingMode
        {
            _eBasic = 0,
            _eSurround,
            _eThreeDee,
            _eContentModeEntertainment,
            _eContentModeGames,
            _eContentModeSports,
            _eContentModeCommunication,
            _eOff,
            _eHPXOff,
            _eCount
        } ;

        /// <summary>
        /// Codes that Get stores in apoParams[RALMEDEX_APO_PRODUCT], taken from the endpoint's
        /// "Product Name" config property.
        /// </summary>
        public enum ProductType
        {
            PremiumSound = 0,
            PremiumSound2,
            TruBassPlus,
            PremiumVoicePro2,
            HeadphoneX,
            StudioSound3D,
            RalmedexAudio,
            productCount
        } ;

        public enum StereoMode
        {
            RALMEDEX_STEREO_OFF,
            RALMEDEX_STEREO_FRONT,
            RALMEDEX_STEREO_WIDE
        } ;

        public enum ApoPowerParams
        {
            APO_POWER_OFF,
            APO_POWER_ON_OUTTYPE_AUTO,
            APO_POWER_ON_HEADPHONES,
            APO_POWER_ON_SPEAKERS
        } ;

        /// <summary>
        /// Each value is an index into apoParams, whose length is RALMEDEX_APO_COUNT. ApoPullValues
        /// walks the ids as integers from 0 up to COUNT-1, so inserting or reordering members
        /// changes both the array layout and the refresh order.
        /// </summary>
        public enum ParamId
        {
            RALMEDEX_APO_POWER,            // RALMEDEX_PARAM_ON_OFF
            RALMEDEX_APO_EFFECT_VOL,       // RALMEDEX_PARAM_TRIVOL
            RALMEDEX_APO_EFFECT_BASS_BOOST,// RALMEDEX_PARAM_TRIVOL
            RALMEDEX_APO_OUT_TYPE,         // RALMEDEX_PARAM_OUT_TYPE
            RALMEDEX_APO_BASS,             // RALMEDEX_PARAM_BASS
            RALMEDEX_APO_DEFINITION,       // RALMEDEX_PARAM_DEFINITION
            RALMEDEX_APO_CLARITY,          // RALMEDEX_PARAM_CLARITY
            RALMEDEX_APO_GEQ_0,            // RALMEDEX_PARAM_GEQ_0
            RALMEDEX_APO_GEQ_1,            // RALMEDEX_PARAM_GEQ_1
            RALMEDEX_APO_GEQ_2,            // RALMEDEX_PARAM_GEQ_2
            RALMEDEX_APO_GEQ_3,            // RALMEDEX_PARAM_GEQ_3
            RALMEDEX_APO_GEQ_4,            // RALMEDEX_PARAM_GEQ_4
            RALMEDEX_APO_GEQ_ENABLE,       //	RALMEDEX_PARAM_GEQ_ENABLE	
            RALMEDEX_APO_DEFAULT,          // RALMEDEX_PARAM_DEFAULT
            RALMEDEX_APO_PRODUCT,          // RALMEDEX_PARAM_PRODUCT
            RALMEDEX_APO_OPERATION_MODE,   // RALMEDEX_PARAM_OP_MODE                                
            RALMEDEX_APO_HPEQ_ID,          // RALMEDEX_PARAM_HPEQ_ID_CURR_MODE
            RALMEDEX_APO_HPEQ_ID_ALL_MODES,// RALMEDEX_PARAM_HPEQ_ID_ALL_MODES
            RALMEDEX_APO_HPX_ONOFF_ALL_MODES,// RALMEDEX_PARAM_HPX_ONOFF_ALL_MODES  
            RALMEDEX_APO_STEREO_MODE_ID,     // RALMEDEX_PARAM_STEREO_MODE_ID
            RALMEDEX_APO_DOWNMIX,            // RALMEDEX_PARAM_HPX_DOWNMIX
            RALMEDEX_APO_ADVLEVEL_DEFUALT,   // RALMEDEX_APO_ADVLEVEL_DEFAULT
            RALMEDEX_APO_COUNT
        } ;

        /// <summary>
        /// ApoCommand turns each Get command into a Get call on one ParamId, and each Put command
        /// into Set with bUpdate true. apoPutSpeakerType is the exception: it first changes
        /// IDeviceType and reloads the stored mode.
        /// </summary>
        public enum EApoCommand
        {
            apoGetParams,
            apoGetEnable,
            apoGetOpMode,
            apoGetBass,
            apoGetClarity,
            apoGetDefinition,
            apoGetTruVolume,
            apoGetBassBoost,
            apoGetGeq1,
            apoGetGeq2,
            apoGetGeq3,
            apoGetGeq4,
            apoGetGeq5,
            apoGetHpEq,
            apoGetHpxOnOff,
            apoGetStereoMode,
            apoGetDownmix,
            apoPutEnable,
            apoPutSpeakerType,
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
            apoPutOperationMode,
            apoPutHpEq,
            apoPutHpEqAllModes,
            apoPutHpxOnOffAllModes,
            apoPutStereoMode,
            apoPutDownmix,
            apoPutDefault,
            apoPutAdvLevelsDefault,
            apoNumCommands
        } ;

        /// <summary>
        /// These integers are stored in IDeviceType and in apoParams[RALMEDEX_APO_OUT_TYPE].
        /// Through SpeakerUAPOString they pick the speaker suffix of op mode names: 0 gives
        /// "UAPO3-Internal Stereo", 1 gives HeadphoneString, 2 gives "UAPO3-External Stereo" and 3
        /// gives "UAPO3-Docking Station".
        /// </summary>
        public enum OutType
        {
            otInternal = 0,
            otHeadphone = 1,
            otExternal = 2,
            otDockingStation = 3,
            otCount = 4,
        } ;

        public enum EndpointChannelConfiguration
        {
            kSTEREO = 0,
            kMulitCh
        };


        //*************************
        //     Member varables
        //*************************
        private RALMEDEX_APO_ControllerLib.SRSOperatingMode apoPrevOperatingMode;
        /// <summary>
        /// Last headphone-class mode that was not "UAPO3-HPX Off", as saved by
        /// SavePreviousOperationModes. Set(RALMEDEX_APO_POWER, non-zero) restores it when the
        /// output belongs to the headphone class.
        /// </summary>
        private RALMEDEX_APO_ControllerLib.SRSOperatingMode apoPrevHeadphoneOperatingMode;
        /// <summary>
        /// Last speaker-class mode that was not "UAPO3-Off", as saved by
        /// SavePreviousOperationModes. Set(RALMEDEX_APO_POWER, non-zero) restores it when the
        /// output is not headphone class.
        /// </summary>
        private RALMEDEX_APO_ControllerLib.SRSOperatingMode apoPrevSpeakerOperatingMode;
        /// <summary>
        /// The mode whose public controls Get, GetUTSControl and SetUTSControl read and write. It
        /// is null until ApoInit reads it from the endpoint. While it is null the UTS helpers
        /// return false and ToggleApoOnOff falls back to the first mode of the speaker type.
        /// </summary>
        private RALMEDEX_APO_ControllerLib.SRSOperatingMode apoCurrentOperatingMode;
        /// <summary>
        /// SetOperatingModeReferences fills these twelve references by exact name match for the
        /// current speaker type. A mode that the endpoint lacks keeps its earlier value, which is
        /// null before the first match.
        /// </summary>
        private RALMEDEX_APO_ControllerLib.SRSOperatingMode apoBaselineOperatingMode;
        private RALMEDEX_APO_ControllerLib.SRSOperatingMode apo3DOperatingMode;
        private RALMEDEX_APO_ControllerLib.SRSOperatingMode apoSurroundOperatingMode;
        private RALMEDEX_APO_ControllerLib.SRSOperatingMode apoStereoWideOperatingMode;
        private RALMEDEX_APO_ControllerLib.SRSOperatingMode apoStereoFrontOperatingMode;
        private RALMEDEX_APO_ControllerLib.SRSOperatingMode apoStereoTraditionalOperatingMode;
        private RALMEDEX_APO_ControllerLib.SRSOperatingMode apoEntertainmentOperatingMode;
        private RALMEDEX_APO_ControllerLib.SRSOperatingMode apoMusicOperatingMode;
        private RALMEDEX_APO_ControllerLib.SRSOperatingMode apoGamesOperatingMode;
        private RALMEDEX_APO_ControllerLib.SRSOperatingMode apoSportsOperatingMode;
        private RALMEDEX_APO_ControllerLib.SRSOperatingMode apoCommunicationOperatingMode;
        private RALMEDEX_APO_ControllerLib.SRSOperatingMode apoAutomaticOperatingMode;

        /// <summary>
        /// The endpoint chosen by ApoGetEndpoint. Almost every method after ApoInit dereferences it
        /// without a check, so those calls throw a NullReferenceException when no endpoint was
        /// chosen.
        /// </summary>
        public RALMEDEX_APO_ControllerLib.ISRSEndpointInfo apoEndpoint;
        public RALMEDEX_APO_ControllerLib.ISRSEndpointInfo apoEndpointHeadphones;
        public RALMEDEX_APO_ControllerLib.ISRSEndpointInfo apoEndpointSpeakers;
        /// <summary>
        /// Set in ApoInit when the endpoint hands out a DSP interface through ISRSEndpointInfo5.
        /// Its module name decides whether BIntelGui becomes true.
        /// </summary>
        private RALMEDEX_APO_ControllerLib.IDTSAPOIntelDSP2 inteldspapo;

        public string ProductName { get; private set; }
        /// <summary>
        /// Registry path built by GetDockingStationKey and opened by IsDockingStationConnected.
        /// GetDockingStationKey therefore has to run first; until then the path is null.
        /// </summary>
        public string sDockingStationKey;
        /// <summary>
        /// When BWin81 is true, this flag picks the plain "SS3D-..." control names instead of the
        /// "MFX:SS3D-..." names for the volume and GEQ enable controls.
        /// </summary>
        public bool BIntelGui { get; set; }    //Late acquired value                  
        /// <summary>
        /// Get falls back to this flag for the power state while apoCurrentOperatingMode is null.
        /// Only ApoInit and a matching ToggleApoOnOff change it.
        /// </summary>
        public bool BAPOEnabled { get; set; }

        /// <summary>
        /// Bare mode names such as "UAPO3-Surround", read from the config in ApoInit, with no
        /// "ApoOpMode:" prefix and no speaker suffix. As DefaultOpMode shows, DefaultInternal
        /// serves internal speakers, DefaultExternal1 serves headphones and DefaultExternal2 serves
        /// external speakers.
        /// </summary>
        public String DefaultInternal { get; private set; }
        public String DefaultExternal1 { get; private set; }
        public String DefaultExternal2 { get; private set; }
        /// <summary>
        /// True when any of three internal-speaker GEQ config properties reads "ON" in any letter
        /// case.
        /// </summary>
        public bool BNoiseReductionOn { get; private set; }
        /// <summary>
        /// ApoGetEndpoint sets both flags from the modes of the endpoint it checks. They steer
        /// power handling in Get and Set, the default mode choice in ApoInit, and the output type
        /// choice in InitApoModeforEndpoint.
        /// </summary>
        public bool BIsHeadphoneXInstalled { get; private set; }
        public bool BIsStudioSoundInstalled { get; private set; }
        /// <summary>
        /// Holds the HpeqType items that GetHeadphoneInfoFromApo appends. The lookups below use the
        /// list position and each item's index and Name fields. No member here clears the list, so
        /// every further load appends again.
        /// </summary>
        public ArrayList HeadphoneInfoList { get; set; }
        /// <summary>
        /// Created with the notification callback near the end of ApoInit. DeInit or Dispose
        /// disposes it.
        /// </summary>
        public AudioNotify audioNotify;
        /// <summary>
        /// Cache of parameter values, one entry per ParamId, created by ApoInit with every entry at
        /// 0. Members such as BPowerOn, GeqOn and CurrentOutputType throw a NullReferenceException
        /// if they are read before that.
        /// </summary>
        public long[] apoParams;


        private EndpointChannelConfiguration deviceEpChCfg;
        /// <summary>
        /// Speaker suffix used for headphone op mode names by SpeakerUAPOString,
        /// SetOperatingModeReferences and the default-mode builders. Some helpers use the literal
        /// "UAPO3-Headphone" instead, so a different value here only reaches part of the code.
        /// </summary>
        private string headphoneString = "UAPO3-Headphone";
        /// <summary>
        /// Not used by the code in this file. It is only read and written through the DeviceState
        /// property.
        /// </summary>
        private EndpointDeviceState deviceState = EndpointDeviceState.DEVICE_STATE_NOTPRESENT;
        /// <summary>
        /// Loaded in ApoInit from the EnableEQ registry value, and exposed through GeqEnable. It
        /// stays false when the key is absent.
        /// </summary>
        private bool m_GeqEnable;

        /// <summary>
        /// Only records the callback and resets the flags. No COM object is created until ApoInit
        /// or GetEndpointNum runs.
        /// </summary>
        public RalmedexApoCtrl(NotificationCallback DeviceNotificationCallback)
        {
            mDeviceNotifyCallback = DeviceNotificationCallback;
            BIsHeadphoneXInstalled = false;
            BIsStudioSoundInstalled = false;
            HeadphoneInfoList = new ArrayList();
        }

        /// <summary>
        /// Same as the other constructor but leaves mDeviceNotifyCallback null.
        /// </summary>
        public RalmedexApoCtrl()
        {
            BIsHeadphoneXInstalled = false;
            BIsStudioSoundInstalled = false;
            HeadphoneInfoList = new ArrayList();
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

        /// <summary>
        /// ApoInit sets this to true, then clears it when the product name is the Win 7/8 one or
        /// the OS version is 6.1. When it is true and BIntelGui is false, the volume and GEQ enable
        /// controls are addressed with the "MFX:" prefix.
        /// </summary>
        private bool BWin81 { get; set; }

        /// <summary>
        /// Always copies the current mode into apoPrevOperatingMode, then sorts it into a speaker
        /// slot or a headphone slot by its name. An "Internal" name goes to the speaker slot and a
        /// "Headphone" name goes to the headphone slot. Any other name, such as external stereo or
        /// docking, goes to the speaker slot when SS3D is installed and otherwise to the headphone
        /// slot. Off modes never overwrite a slot, so the next power-on can return to the last
        /// active mode. Throws a NullReferenceException if the current mode is null.
        /// </summary>
        private void SavePreviousOperationModes()
        {
            // Remember previous operating mode for next power cycle
            apoPrevOperatingMode = apoCurrentOperatingMode;
            {
                if (apoCurrentOperatingMode.Name.IndexOf("Internal") >= 0)
                {
                    if (apoCurrentOperatingMode.Name.IndexOf("UAPO3-Off") < 0)
                        apoPrevSpeakerOperatingMode = apoCurrentOperatingMode;
                }
                else
                    if (apoCurrentOperatingMode.Name.IndexOf("Headphone") >= 0)
                    {
                        if (apoCurrentOperatingMode.Name.IndexOf("UAPO3-HPX Off") < 0)
                            apoPrevHeadphoneOperatingMode = apoCurrentOperatingMode;
                    }
                    else
                    {
                        // Example: with BIsStudioSoundInstalled true,
                        // "ApoOpMode:UAPO3-Surround/UAPO3-External Stereo" is stored as the
                        // previous speaker mode. With the flag false, the same name is stored as
                        // the previous headphone mode.
                        if (BIsStudioSoundInstalled)  //SS3D installed
                        {
                            if (apoCurrentOperatingMode.Name.IndexOf("UAPO3-Off") < 0)
                                apoPrevSpeakerOperatingMode = apoCurrentOperatingMode;
                        }
                        else
                        {
                            if (apoCurrentOperatingMode.Name.IndexOf("UAPO3-HPX Off") < 0)
                                apoPrevHeadphoneOperatingMode = apoCurrentOperatingMode;
                        }
                    }
            }
        }

        /// <summary>
        /// Counts the enumerated endpoints that carry HPX content modes for "UAPO3-Headphone", or
        /// SS3D modes for "UAPO3-External Stereo" or "UAPO3-Headphone". If apoSystem does not exist
        /// yet, it is created and initialised here. Any exception during creation or initialisation
        /// gives 0, as does a null enumerator.
        /// </summary>
        public int GetEndpointNum()
        {
            int nCount = 0;

            if (apoSystem == null)
            {
                try
                {
                    apoSystem = new RALMEDEX_APO_ControllerLib.SRSAPOSystem();

                }
                catch (System.Exception)
                {
                    return 0;
                }
                try
                {
                    apoSystem.InitializeSystem(null);
                }
                catch (System.Exception)
                {

                    return 0;
                }
            }

            if (apoSystem == null)
                return 0;

            RALMEDEX_APO_ControllerLib.SRSCOMEndpointInfo Endpoint = null;

            // Get an initial enumerator.
            RALMEDEX_APO_ControllerLib.ISRSEndpointEnumerator it = apoSystem.EnumerateSRSEndpoints();
            if (it == null)
                return 0;

            while (true)
            {
                // Next returns null after the last endpoint, and that ends the count.
                Endpoint = it.Next();
                if (Endpoint == null)
                    break;

                // The continue statements make sure an endpoint that passes several of the tests
                // is still counted only once.
                if (IsTechInstalledOnEndPoint(Endpoint, "HPX", "UAPO3-Headphone") == true || IsTechInstalledOnEndPoint(Endpoint, "SS3D", "UAPO3-External Stereo") == true)
                {
                    nCount++;
                    continue;
                }

                if (IsTechInstalledOnEndPoint(Endpoint, "SS3D", "UAPO3-Headphone") == true)
                {
                    nCount++;
                    continue;
                }
            }

            return nCount;
        }

        /// <summary>
        /// Runs the whole set-up in a fixed order. It creates the system object, selects the
        /// endpoint, checks for the DSP interface, allocates apoParams and reads the defaults. It
        /// then reads the power state, settles the output type and mode, registers notifications,
        /// and caches the mode references. Any failed step returns false. State set by earlier
        /// steps stays in place, so the instance can be left partly initialised.
        /// </summary>
        public bool ApoInit(RalmedexDeviceEndpointType nRalmedexDeviceType)
        {
            BIntelGui = false;

            BWin81 = true;

            try
            {
                apoSystem = new RALMEDEX_APO_ControllerLib.SRSAPOSystem();

            }
            catch (System.Exception)
            {
                return false;
            }
            try
            {
                apoSystem.InitializeSystem(null);
            }
            catch (System.Exception)
            {
                return false;
            }

            if (apoSystem == null)
                return false;

            bool bRet;
            try
            {
                // This AudioNotify has no callback and no endpoint. It only answers the
                // default-endpoint and device-id queries during selection, and the using block
                // disposes it before the real one is created.
                using (AudioNotify audio_notify_temp = new AudioNotify(null, null, false, false))
                {
                    bRet = ApoGetEndpoint(audio_notify_temp, nRalmedexDeviceType);
                }
            }
            catch (System.Exception)
            {
                return false; // DSP not installed on this system
            }
            // False here means no endpoint matched the requested device class.
            if (bRet == false)
                return false;

            BAPOEnabled = true;

            try
            {
                if (apoEndpoint != null)
                {
                    RALMEDEX_APO_ControllerLib.ISRSEndpointInfo5 info5 = apoEndpoint as RALMEDEX_APO_ControllerLib.ISRSEndpointInfo5;
                    if (info5 != null)
                    {
                        // Check to see if this is Intel Gfx support
                        BIntelGui = false;
                        try
                        {
                            // The direct cast to IDTSAPOIntelDSP2 throws when the interface
                            // doesn't support it. The catch below then leaves BIntelGui false, as
                            // does a null from GetIntelInterface.
                            RALMEDEX_APO_ControllerLib.IDTSAPOIntelDSP InteldspApoTemp = info5.GetIntelInterface();
                            if (InteldspApoTemp != null)
                            {
                                inteldspapo = (RALMEDEX_APO_ControllerLib.IDTSAPOIntelDSP2)InteldspApoTemp;
                                if (inteldspapo != null)
                                {
                                    string name;
                                    string api;
                                    inteldspapo.GetModuleInfo(out name, out api);
                                    // Only a module named "SS3D" turns on the flag and puts the
                                    // endpoint into the DSP configuration. Any other module name
                                    // leaves both as they are.
                                    if (name.Equals("SS3D"))
                                    {
                                        BIntelGui = true;
                                        // Set the configuration for this DSP enabled endpoint
                                        apoEndpoint.SetConfig(RALMEDEX_APO_ControllerLib.SRSAPOEndpointConfig.kSRSAPO_EPCfg_DSP);
                                    }
                                }
                            }
                        }
                        catch (System.Exception)
                        {
                            BIntelGui = false;
                        }
                    }
                }
            }catch(System.Exception)
            {
                return false;
            }

            // Initialize
            apoParams = new Int64[(int)ParamId.RALMEDEX_APO_COUNT];

            // The "Product Name" lookup just below is outside any try block, so a missing property
            // ends ApoInit with the indexer's exception rather than a false return. apoParams was
            // allocated on the line above, so every cached value starts at 0.
            RALMEDEX_APO_ControllerLib.SRSAPOConfigEnumerator ce = apoEndpoint.config_enum;
            this.ProductName = ce["Product Name"].Value;

            Version os = System.Environment.OSVersion.Version;
            // A product name of "RALMEDEX Audio (Win 7/8)" or OS version 6.1 turns off the 8.1
            // control-name handling used in Get.
            if (ProductName == "RALMEDEX Audio (Win 7/8)" || os.Major == 6 && os.Minor == 1)
                BWin81 = false;

            // GetDefaultFromConfigFile keeps "UAPO3-Surround" only when the indexer throws
            // ArgumentException for a missing property. A property that exists with an empty value
            // gives "".
            DefaultInternal = GetDefaultFromConfigFile(ce, "Default Internal", "UAPO3-Surround");

			// SS3D / HPX Default handling
			if (BIsHeadphoneXInstalled)
			{
				// With HPX installed, the headphone default is looked up in this order: "Default
				// Headphone", then "Default External1", then the fallback "UAPO3-Entertainment".
				DefaultExternal1 = GetDefaultFromConfigFile(ce, "Default Headphone", "");
				if ( DefaultExternal1 == "" ) // Useful for backwards compatibility
					DefaultExternal1 = GetDefaultFromConfigFile(ce, "Default External1", "UAPO3-Entertainment");
			}
			else
			{
				// The second lookup reads the same property again. "UAPO3-Baseline" is therefore
				// used only when "Default Headphone" is missing; if it exists but is empty,
				// DefaultExternal1 stays "".
				DefaultExternal1 = GetDefaultFromConfigFile(ce, "Default Headphone", "");
				if ( DefaultExternal1 == "" ) // Default to Baseline for SS3D Headphones
					DefaultExternal1 = GetDefaultFromConfigFile(ce, "Default Headphone", "UAPO3-Baseline");
			}
            const string eqreg = "Software\\RALMEDEX\\RALMEDEX Studio Sound";
            const string eqname = "EnableEQ";
            // When the key is missing, m_GeqEnable keeps its earlier value. When the key exists
            // but EnableEQ does not, GetValue returns the default 0, which gives false. The (int)
            // unboxing throws if EnableEQ is stored as any type other than a DWORD.
            using (RegistryKey eqreg32 = Registry.LocalMachine.OpenSubKey(eqreg, false))
            {
                // Check that the key exists
                if (eqreg32 != null)
                {
                    // Open the target value with a fallback
                    Object eqval = eqreg32.GetValue(eqname, 0);
                    if (eqval != null)
					    m_GeqEnable = (int) eqval == 1;				   
				}
            }
            // A direct cast, so ApoInit throws if the endpoint is not an SRSCOMEndpointInfo.
            RALMEDEX_APO_ControllerLib.SRSCOMEndpointInfo comEndPoint = (RALMEDEX_APO_ControllerLib.SRSCOMEndpointInfo)apoEndpoint;
            // Both branches read "Default External" and then "Default External2"; only the
            // fallback differs. The fallback is "UAPO3-Surround" when SS3D modes exist for
            // external stereo, and "UAPO3-Entertainment" otherwise.
            if (BIsStudioSoundInstalled && IsTechInstalledOnEndPoint(comEndPoint, "SS3D", "UAPO3-External Stereo"))
            {
                DefaultExternal2 = GetDefaultFromConfigFile(ce, "Default External", "");
                if ( DefaultExternal2 == "" ) // Useful for backwards compatibility
                    DefaultExternal2 = GetDefaultFromConfigFile(ce, "Default External2", "UAPO3-Surround");
            }
            else
            {
                DefaultExternal2 = GetDefaultFromConfigFile(ce, "Default External", "");
                if ( DefaultExternal2 == "" ) // Default to Entertainment for SS3D/HPX External
                    DefaultExternal2 = GetDefaultFromConfigFile(ce, "Default External2", "UAPO3-Entertainment");
            }

            RALMEDEX_APO_ControllerLib.SRSAPOConfigProperty geqAlveoRange =
                ce["GEQ Alveo Graphic EQ Range Internal Speaker"];
            RALMEDEX_APO_ControllerLib.SRSAPOConfigProperty geqLoudness =
                ce["GEQ Loudness Internal Speaker"];
            RALMEDEX_APO_ControllerLib.SRSAPOConfigProperty geqTNRange =
                ce["GEQ TN Graphic EQ Range Internal Speaker"];
            // Example: the values "on", "OFF" and "OFF" give true, because the compare ignores
            // letter case and a single match is enough.
            BNoiseReductionOn =
                string.Compare(geqAlveoRange.Value, "ON", StringComparison.OrdinalIgnoreCase) == 0 ||
                string.Compare(geqLoudness.Value, "ON", StringComparison.OrdinalIgnoreCase) == 0 ||
                string.Compare(geqTNRange.Value, "ON", StringComparison.OrdinalIgnoreCase) == 0;

            // get endpoint settings
            try
            {
                if (apoEndpoint != null)
                {
                    // At this first read apoCurrentOperatingMode is still null, so Get starts from
                    // BAPOEnabled, which was set to true above.
                    ApoCommand(EApoCommand.apoGetEnable, 0);
                }
                else
                {
                    return false;
                }

                // InitApoModeforEndpoint can switch the endpoint to the stored mode of a new
                // speaker type through apoPutSpeakerType. The current mode is therefore read again
                // afterwards, before SavePreviousOperationModes files it into its slot.
                apoCurrentOperatingMode = apoEndpoint.OpMode;   // Initialize current operating mode
                apoPrevOperatingMode = apoCurrentOperatingMode; // Initialize prev operating mode
                InitApoModeforEndpoint();                       // Initialize to well-defined operating mode for the new endpoint
                apoCurrentOperatingMode = apoEndpoint.OpMode;
                SavePreviousOperationModes();
            }
            catch (System.Exception)
            {
                return false;
            }

            using (AudioSupport audiosupport = new AudioSupport())
            {
                // The notification object is created only after the endpoint and its mode are
                // settled. It is bound to this endpoint's GUID, taken from its registry path.
                string audioEndpointGuid = audiosupport.GetEndpointGuidFromAPOEndpoint(apoEndpoint.RegistryPath);
                audioNotify = new AudioNotify(mDeviceNotifyCallback, audioEndpointGuid, true, true);
            }
            // The power state is read a second time, now that a current mode exists.
            // SetOperatingModeReferences relies on IDeviceType, which InitApoModeforEndpoint has
            // just set.
            ApoCommand(EApoCommand.apoGetEnable, 0);
            SetOperatingModeReferences();
            return true;
        }

        /// <summary>
        /// Picks IDeviceType from three inputs: the endpoint's current mode name, the jack form
        /// factor, and the mode stored for this endpoint's registry path. It sends
        /// apoPutSpeakerType, which loads the stored mode for that type, then refreshes every
        /// cached parameter. When the current name is "Internal" and the form factor is none of the
        /// three handled ones, it only sets otInternal and sends no command.
        /// </summary>
        public void InitApoModeforEndpoint()
        {
            string opModeName = apoEndpoint.OpMode.Name;
            FormFactor formFactor = FormFactor.Unknown_FormFactor;
            bool isRealtekCodec = false;
            string storedMode = "";

            ApplicationStorage ApplicationSettings = new ApplicationStorage();
            // The value keyed by the bare registry path is written only by SetApoRegistryKey, and
            // only for headphone-jack endpoints in a headphone or external stereo mode. The
            // default 0 means nothing is stored, and storedMode then stays "".
            Object StoredValue = ApplicationSettings.GetSettings().GetValue(apoEndpoint.RegistryPath, 0);
            if (!StoredValue.Equals(0))
                storedMode = StoredValue.ToString();

            using (AudioSupport audio_support = new AudioSupport())
            {
                formFactor = audio_support.GetEndpointFormFactorFromApoEpRegPath(apoEndpoint.RegistryPath);
                string mmDeviceId = audio_support.GetMMDevieIDFromApoEndpoint(apoEndpoint.RegistryPath);
                isRealtekCodec = audio_support.IsRTKCodec(mmDeviceId);
            }

            // Unknown jack type: decide by the headset detection
            if (formFactor == FormFactor.Unknown_FormFactor)
            {
                // When the endpoint has no ISRSEndpointInfo4, the result is null. Both null and
                // false become Remote_Network_Device, which the branches below treat like internal
                // speakers.
                Nullable<bool> headset = IsHeadsetConnected();
                if (!headset.HasValue)
                    formFactor = FormFactor.Remote_Network_Device;
                else
                    formFactor = headset.Value ? FormFactor.Headphones : FormFactor.Remote_Network_Device;
            }

            // noContentMode needs every listed name to be absent. inContentMode needs one to be
            // found past index 0, which holds for full "ApoOpMode:..." names.
            // "UAPO3-Communication" also matches "UAPO3-Communications". Example:
            // "ApoOpMode:UAPO3-Game/UAPO3-External Stereo" gives noContentMode false and
            // inContentMode true.
            bool noContentMode = opModeName.IndexOf("UAPO3-Entertainment") == -1 &&
                                 opModeName.IndexOf("UAPO3-Sports") == -1 &&
                                 opModeName.IndexOf("UAPO3-Game") == -1 &&
                                 opModeName.IndexOf("UAPO3-Communication") == -1 &&
                                 opModeName.IndexOf("UAPO3-HPX Off") == -1;
            bool inContentMode = opModeName.IndexOf("UAPO3-Entertainment") > 0 ||
                                 opModeName.IndexOf("UAPO3-Sports") > 0 ||
                                 opModeName.IndexOf("UAPO3-Game") > 0 ||
                                 opModeName.IndexOf("UAPO3-Communication") > 0 ||
                                 opModeName.IndexOf("UAPO3-HPX Off") > 0;

            // An internal mode name keeps otInternal unless the jack says otherwise. Headphones
            // give otExternal or otHeadphone depending on the stored mode, and speakers give
            // otExternal. Remote_Network_Device gives otInternal when SS3D is installed and
            // otExternal when it is not.
            if (opModeName.IndexOf("Internal") > 0)
            {
                IDeviceType = (int)OutType.otInternal;
                if (formFactor == FormFactor.Headphones)
                {
                    IDeviceType = storedMode.Contains("UAPO3-External Stereo") ? (int)OutType.otExternal : (int)OutType.otHeadphone;
                    ApoCommand(EApoCommand.apoPutSpeakerType, IDeviceType);
                }
                else if (formFactor == FormFactor.Speakers)
                {
                    IDeviceType = (int)OutType.otExternal;
                    ApoCommand(EApoCommand.apoPutSpeakerType, IDeviceType);
                }
                else if (formFactor == FormFactor.Remote_Network_Device)
                {
                    IDeviceType = BIsStudioSoundInstalled ? (int)OutType.otInternal : (int)OutType.otExternal;
                    ApoCommand(EApoCommand.apoPutSpeakerType, IDeviceType);
                }
            }
            else if (opModeName.IndexOf("External") > 0)
            {
                if (formFactor == FormFactor.Remote_Network_Device)
                {
                    IDeviceType = BIsStudioSoundInstalled ? (int)OutType.otInternal : (int)OutType.otExternal;
                    ApoCommand(EApoCommand.apoPutSpeakerType, IDeviceType);
                }
                else if (formFactor == FormFactor.Headphones)
                {
                    // Headphone jack on an external mode: the output is external when SS3D has
                    // external stereo modes, no content mode is active and the IsRTKCodec check is
                    // false. It is also external when the name is not a headphone mode, HPX has
                    // external stereo modes, a content mode is active and the codec check is
                    // false. Finally, when the codec check is true, a stored external stereo mode
                    // makes it external. Otherwise the output is a headphone.
                    if (IsTechInstalledOnEndPoint((RALMEDEX_APO_ControllerLib.SRSCOMEndpointInfo)apoEndpoint, "SS3D", "UAPO3-External Stereo") &&
                        noContentMode && !isRealtekCodec)
                    {
                        IDeviceType = (int)OutType.otExternal;
                    }
                    else if (opModeName.IndexOf("UAPO3-Headphone") == -1 && !isRealtekCodec &&
                             IsTechInstalledOnEndPoint((RALMEDEX_APO_ControllerLib.SRSCOMEndpointInfo)apoEndpoint, "HPX", "UAPO3-External Stereo") &&
                             inContentMode)
                    {
                        IDeviceType = (int)OutType.otExternal;
                    }
                    else if (storedMode.Contains("UAPO3-External Stereo") && isRealtekCodec)
                    {
                        IDeviceType = (int)OutType.otExternal;
                    }
                    else
                    {
                        IDeviceType = (int)OutType.otHeadphone;
                    }
                    ApoCommand(EApoCommand.apoPutSpeakerType, IDeviceType);
                }
                else
                {
                    IDeviceType = (int)OutType.otExternal;
                    ApoCommand(EApoCommand.apoPutSpeakerType, IDeviceType);
                }
            }
            else if (formFactor == FormFactor.Remote_Network_Device)
            {
                IDeviceType = BIsStudioSoundInstalled ? (int)OutType.otInternal : (int)OutType.otExternal;
                ApoCommand(EApoCommand.apoPutSpeakerType, IDeviceType);
            }
            else if (formFactor == FormFactor.Speakers)
            {
                IDeviceType = (int)OutType.otExternal;
                ApoCommand(EApoCommand.apoPutSpeakerType, IDeviceType);
            }
            else
            {
                IDeviceType = storedMode.Contains("UAPO3-External Stereo") ? (int)OutType.otExternal : (int)OutType.otHeadphone;
                ApoCommand(EApoCommand.apoPutSpeakerType, IDeviceType);
            }

            // Reloads every ParamId from whatever mode the speaker-type switch has made current.
            ApoCommand(EApoCommand.apoGetParams, 0);
        }

        /// <summary>
        /// Walks the endpoints and returns at the first one that is the default device and matches
        /// the requested class by tech and form factor. The default-device test uses the registry
        /// path from its last '{' onward, or else the same tail of the MM device id. When the walk
        /// ends without a match, the first endpoint seen is tested once more using its full
        /// registry path. The install flags are overwritten by every check, even a failed one.
        /// </summary>
        public bool ApoGetEndpoint(AudioNotify audio_notify_temp, RalmedexDeviceEndpointType nRalmedexDeviceType)
        {
            RALMEDEX_APO_ControllerLib.SRSCOMEndpointInfo Endpoint = null;
            RALMEDEX_APO_ControllerLib.SRSCOMEndpointInfo endpointDefault = null;
            string sMMDeviceIDTemp = null;

            RALMEDEX_APO_ControllerLib.ISRSEndpointEnumerator it = apoSystem.EnumerateSRSEndpoints();
            // endpointDefault is still null here, so a null enumerator also clears apoEndpoint.
            if (it == null)
            {
                apoEndpoint = endpointDefault;
                return false;
            }
            while (true)
            {
                Endpoint = it.Next();
                // End of enumeration. The fallback checks the first endpoint seen, and for
                // speakers and internal speakers it reads HPX from both the headphone and the
                // external stereo modes. The in-loop checks use fewer mode names. A DEFAULT
                // request never succeeds in the fallback.
                if (Endpoint == null)
                {
                    // use the endpoint for the default AV device
                    if (endpointDefault != null)
                    {
                        string RegPath = endpointDefault.RegistryPath;
                        if (audio_notify_temp.IsDefaultEndpoint(RegPath) == true)
                        {
                            if (nRalmedexDeviceType == RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS)
                            {
                                using (AudioSupport audio_support = new AudioSupport())
                                {
                                    BIsStudioSoundInstalled = IsTechInstalledOnEndPoint(endpointDefault, "SS3D", "UAPO3-Internal Stereo") ||
                                                              IsTechInstalledOnEndPoint(endpointDefault, "SS3D", "UAPO3-External Stereo");
                                    if (BIsStudioSoundInstalled == true &&
                                        audio_support.GetEndpointFormFactorFromApoEpRegPath(endpointDefault.RegistryPath) ==
                                            FormFactor.Speakers)
                                    {
                                        apoEndpoint = endpointDefault;
                                        BIsHeadphoneXInstalled = IsTechInstalledOnEndPoint(endpointDefault, "HPX", "UAPO3-Headphone") ||
                                                                 IsTechInstalledOnEndPoint(endpointDefault, "HPX", "UAPO3-External Stereo");
                                        return true;
                                    }
                                }
                            }
                            else if (nRalmedexDeviceType == RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES)
                            {
                                using (AudioSupport audio_support = new AudioSupport())
                                {
                                    BIsHeadphoneXInstalled = IsTechInstalledOnEndPoint(endpointDefault, "HPX", "UAPO3-Headphone") ||
                                                             IsTechInstalledOnEndPoint(endpointDefault, "HPX", "UAPO3-External Stereo");
                                    BIsStudioSoundInstalled = IsTechInstalledOnEndPoint(endpointDefault, "SS3D", "UAPO3-Headphone");
                                    if (BIsHeadphoneXInstalled || BIsStudioSoundInstalled)
                                    {
                                        if (audio_support.GetEndpointFormFactorFromApoEpRegPath(endpointDefault.RegistryPath) == FormFactor.Headphones)
                                        {
                                            apoEndpoint = endpointDefault;
                                            if (BIsHeadphoneXInstalled && !BIsStudioSoundInstalled)
                                            {
                                                BIsStudioSoundInstalled = IsTechInstalledOnEndPoint(endpointDefault, "SS3D", "UAPO3-External Stereo");
                                            }
                                            return true;
                                        }
                                    }
                                }
                            }
                            else if (nRalmedexDeviceType == RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_INTERNALSPEAKER)
                            {
                                using (AudioSupport audio_support = new AudioSupport())
                                {
                                    BIsStudioSoundInstalled = IsTechInstalledOnEndPoint(endpointDefault, "SS3D", "UAPO3-Internal Stereo");
                                    if (BIsStudioSoundInstalled == true &&
                                        audio_support.GetEndpointFormFactorFromApoEpRegPath(endpointDefault.RegistryPath) ==
                                            FormFactor.Remote_Network_Device)
                                    {
                                        apoEndpoint = endpointDefault;
                                        BIsHeadphoneXInstalled = IsTechInstalledOnEndPoint(endpointDefault, "HPX", "UAPO3-Headphone") ||
                                                                 IsTechInstalledOnEndPoint(endpointDefault, "HPX", "UAPO3-External Stereo");
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                    else
                        return false;
                    return false;
                }
                sMMDeviceIDTemp = audio_notify_temp.GetMMDevieIDFromApoEndpoint(Endpoint.RegistryPath);
                string RegPathTemp = Endpoint.RegistryPath;
                if (endpointDefault == null)
                    endpointDefault = Endpoint;
                // Example: a registry path "A\{1}\{2}" is reduced to "{2}" for the default-device
                // test. The selected endpoint still keeps its full path.
                int rIndex = Endpoint.RegistryPath.LastIndexOf('{');
                if (rIndex != -1)
                {
                    RegPathTemp = Endpoint.RegistryPath.Substring(rIndex);
                }
                else if (sMMDeviceIDTemp != null && sMMDeviceIDTemp != "")
                {
                    int vIndex = sMMDeviceIDTemp.LastIndexOf('{');
                    if (vIndex != -1)
                    {
                        RegPathTemp = sMMDeviceIDTemp.Substring(vIndex);
                    }
                }
                // if this endpoint is the AVRCP req then select it for this app
                if (audio_notify_temp.IsDefaultEndpoint(RegPathTemp) == true)
                {
                    switch (nRalmedexDeviceType)
                    {
                        case RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_INTERNALSPEAKER:
                            // An internal speaker counts only if SS3D has "UAPO3-Internal Stereo"
                            // modes and the form factor is Remote_Network_Device. That is the same
                            // form factor InitApoModeforEndpoint treats as internal.
                            using (AudioSupport audio_support = new AudioSupport())
                            {
                                BIsStudioSoundInstalled = IsTechInstalledOnEndPoint(Endpoint, "SS3D", "UAPO3-Internal Stereo");
                                if (BIsStudioSoundInstalled == true &&
                                    audio_support.GetEndpointFormFactorFromApoEpRegPath(Endpoint.RegistryPath) ==
                                        FormFactor.Remote_Network_Device)
                                {
                                    apoEndpoint = Endpoint;
                                    BIsHeadphoneXInstalled = IsTechInstalledOnEndPoint(Endpoint, "HPX", "UAPO3-External Stereo");
                                    return true;
                                }
                            }
                            break;
                        case RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_SPEAKERS:
                            using (AudioSupport audio_support = new AudioSupport())
                            {
                                BIsStudioSoundInstalled = IsTechInstalledOnEndPoint(Endpoint, "SS3D", "UAPO3-Internal Stereo") ||
                                                          IsTechInstalledOnEndPoint(Endpoint, "SS3D", "UAPO3-External Stereo");
                                if (BIsStudioSoundInstalled == true &&
                                    audio_support.GetEndpointFormFactorFromApoEpRegPath(Endpoint.RegistryPath) ==
                                        FormFactor.Speakers)
                                {
                                    apoEndpoint = Endpoint;
                                    BIsHeadphoneXInstalled = IsTechInstalledOnEndPoint(Endpoint, "HPX", "UAPO3-External Stereo");
                                    return true;
                                }
                            }
                            break;
                            case RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES:
                            using (AudioSupport audio_support = new AudioSupport())
                            {
                                // A headphone endpoint needs HPX or SS3D modes for
                                // "UAPO3-Headphone", plus a Headphones form factor. When only HPX
                                // matched, SS3D is checked again against the external stereo modes
                                // before returning.
                                BIsHeadphoneXInstalled = IsTechInstalledOnEndPoint(Endpoint, "HPX", "UAPO3-Headphone");
                                BIsStudioSoundInstalled = IsTechInstalledOnEndPoint(Endpoint, "SS3D", "UAPO3-Headphone");
                                if (BIsHeadphoneXInstalled || BIsStudioSoundInstalled)
                                {
                                    if (audio_support.GetEndpointFormFactorFromApoEpRegPath(Endpoint.RegistryPath) == FormFactor.Headphones)
                                    {
                                        apoEndpoint = Endpoint;
                                        if (BIsHeadphoneXInstalled && !BIsStudioSoundInstalled)
                                        {
                                            BIsStudioSoundInstalled = IsTechInstalledOnEndPoint(Endpoint, "SS3D", "UAPO3-External Stereo");
                                        }
                                        return true;
                                    }
                                }
                            }
                            break;
                        case RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_DEFAULT:
                            // This test repeats the one in the enclosing if, so a DEFAULT request
                            // takes the first default endpoint whatever tech it carries. It leaves
                            // both install flags untouched.
                            if (audio_notify_temp.IsDefaultEndpoint(RegPathTemp) == true)
                            {
                                apoEndpoint = Endpoint;
                                return true;
                            }
                            continue;
                        // Classes without a case, such as USB or Bluetooth, go on to the next
                        // endpoint. That means they end up only in the fallback, which does not
                        // handle them either.
                        default:
                            continue;
                    }
                }
                //else continue with search
            }
        }


        //*******************
        //Private functions
        //*******************
        private static string GetDefaultFromConfigFile(RALMEDEX_APO_ControllerLib.SRSAPOConfigEnumerator ce, string prop_name, string default_mode)
        {
            try
            {
                default_mode = ce[prop_name].Value;
            }
            catch (System.ArgumentException)
            { }
            return default_mode;
        }

        /// <summary>
        /// Returns the item's own index field, which may differ from its list position. The result
        /// is -1 past the end of the list; a negative index makes ArrayList throw.
        /// </summary>
        public int GetHeadphoneEqIdAt(int index)
        {
            if (HeadphoneInfoList.Count <= index)
                return -1;
            RALMEDEX_APO_ControllerLib.HpeqType hpeq_type = (RALMEDEX_APO_ControllerLib.HpeqType)(HeadphoneInfoList[index]);
            return (int)(hpeq_type.index);
        }

        /// <summary>
        /// Matches by substring and keeps scanning, so the last matching item wins. Example: items
        /// named "Alpha Pro" and "Alpha", looked up with "Alpha", give the id of "Alpha". The
        /// result is -1 when nothing matches.
        /// </summary>
        public int GetHeadphoneIdbyName(String Name)
        {
            int len = HeadphoneInfoList.Count;
            int id = -1;
            for (int i = 0; i < len; i ++)
            {
                RALMEDEX_APO_ControllerLib.HpeqType hpeq_type = (RALMEDEX_APO_ControllerLib.HpeqType)(HeadphoneInfoList[i]);
                if (hpeq_type.Name.Contains(Name))
                {
                    id = (int)hpeq_type.index;
                }
            }
            return id;
        }

        /// <summary>
        /// Returns "" past the end of the list. A negative index makes ArrayList throw.
        /// </summary>
        public string GetHeadphoneNameAt(int index)
        {
            if (HeadphoneInfoList.Count <= index)
                return "";
            RALMEDEX_APO_ControllerLib.HpeqType hpeq_type = (RALMEDEX_APO_ControllerLib.HpeqType)(HeadphoneInfoList[index]);
            return hpeq_type.Name;
        }

        /// <summary>
        /// Reads the HPX-DTSCS File path from the current mode, which comes back as "" when the
        /// control is absent, and gives it to a new HPEQ COM object. It then reads entries from
        /// index 0 upward. The exception thrown by the first index past the end is what ends the
        /// loop. If the object can't be created or rejects the path, the method returns and adds
        /// nothing.
        /// </summary>
        public void GetHeadphoneInfoFromApo()
        {
            // get HPEQ type info
            RALMEDEX_APO_ControllerLib.HpeqType hpeqtype;
            string dtscspath;
            GetStrUTSControl("HPX-DTSCS File", out dtscspath);
            RALMEDEX_APO_ControllerLib.IHpeqInfo hpeq = null;
            try
            {
                hpeq = new RALMEDEX_APO_ControllerLib.CoHpeq();
            }
            catch (System.Exception)
            {
                return;
            }
            if (hpeq != null)
            {
                try
                {
                    hpeq.DtscsName = dtscspath;
                }
                catch (System.Exception)
                {
                    return;
                }
                UInt32 i = 0;
                while (true)
                {
                    try
                    {
                        hpeqtype = hpeq[i];
                        HeadphoneInfoList.Add(hpeqtype);
                        i++;
                    }
                    catch (System.Exception)
                    {
                        break;
                    }   
                }
            }
        }

        /// <summary>
        /// Builds the twelve expected names for the current speaker type and stores each mode whose
        /// name is an exact match. Example: with IDeviceType set to otExternal, apo3DOperatingMode
        /// receives the mode named "ApoOpMode:UAPO3-3D/UAPO3-External Stereo". An IDeviceType
        /// outside 0 to 3 leaves speakertype "", so every expected name ends in "/".
        /// </summary>
        public void SetOperatingModeReferences()
        {
            string speakertype = "";
            if (IDeviceType == (int)OutType.otInternal)
                speakertype = "UAPO3-Internal Stereo";
            if (IDeviceType == (int)OutType.otHeadphone)
                speakertype = HeadphoneString;
            if (IDeviceType == (int)OutType.otExternal)
                speakertype = "UAPO3-External Stereo";
            if (IDeviceType == (int)OutType.otDockingStation)
                speakertype = "UAPO3-Docking Station";

            string opmode_bas = "ApoOpMode:UAPO3-Baseline/" + speakertype;
            string opmode_3d = "ApoOpMode:UAPO3-3D/" + speakertype;
            string opmode_sur = "ApoOpMode:UAPO3-Surround/" + speakertype;
            string opmode_wide = "ApoOpMode:UAPO3-Stereo Wide/" + speakertype;
            string opmode_fron = "ApoOpMode:UAPO3-Stereo Front/" + speakertype;
            string opmode_tradi = "ApoOpMode:UAPO3-RALMEDEX Stereo Traditional/" + speakertype;
            string opmode_auto = "ApoOpMode:UAPO3-Automatic/" + speakertype;
            string opmode_ent = "ApoOpMode:UAPO3-Entertainment/" + speakertype;
            string opmode_music = "ApoOpMode:UAPO3-Music/" + speakertype;
            string opmode_game = "ApoOpMode:UAPO3-Game/" + speakertype;
            string opmode_sports = "ApoOpMode:UAPO3-Sports/" + speakertype;
            string opmode_comm = "ApoOpMode:UAPO3-Communications/" + speakertype;


            RALMEDEX_APO_ControllerLib.SRSAPOOpModeEnumerator opme = apoEndpoint.GetOpModeEnumerator();
            RALMEDEX_APO_ControllerLib.SRSOperatingMode opm = opme.Next();

            while (opm != null)
            {   // Search operating modes for our APO_OP_MODE EQ settings
                string sName = opm.Name;

                if (sName == opmode_bas)
                {
                    apoBaselineOperatingMode = opm;
                }
                else if (sName == opmode_3d)
                {
                    apo3DOperatingMode = opm;
                }
                else if (sName == opmode_sur)
                {
                    apoSurroundOperatingMode = opm;
                }
                else if (sName == opmode_wide)
                {
                    apoStereoWideOperatingMode = opm;
                }
                else if (sName == opmode_fron)
                {
                    apoStereoFrontOperatingMode = opm;
                }
                else if (sName == opmode_tradi)
                {
                    apoStereoTraditionalOperatingMode = opm;
                }
                else if (sName == opmode_auto)
                {
                    apoAutomaticOperatingMode = opm;
                }
                else if (sName == opmode_ent)
                {
                    apoEntertainmentOperatingMode = opm;
                }
                else if (sName == opmode_music)
                {
                    apoMusicOperatingMode = opm;
                }
                else if (sName == opmode_game)
                {
                    apoGamesOperatingMode = opm;
                }
                else if (sName == opmode_sports)
                {
                    apoSportsOperatingMode = opm;
                }
                else if (sName == opmode_comm)
                {
                    apoCommunicationOperatingMode = opm;
                }

                opm = opme.Next();
            }
        }

        /// <summary>
        /// These three tests compare bare names from DefaultOpMode. otDockingStation and otCount
        /// give "", so all three return false for them.
        /// </summary>
        public bool Is3DDefaultOn(OutType out_type)
        {
            return this.DefaultOpMode(out_type) == "UAPO3-3D";
        }

        public bool IsSurroundDefaultOn(OutType out_type)
        {
            return this.DefaultOpMode(out_type) == "UAPO3-Surround";
        }

        public bool IsBaselineDefaultOn(OutType out_type)
        {
            return this.DefaultOpMode(out_type) == "UAPO3-Baseline";
        }

        /// <summary>
        /// Calls Get once per ParamId, in enum order, and ignores both the return value and the
        /// passed value. Each entry of apoParams is updated in place, or left as it was when its
        /// control can't be read.
        /// </summary>
        public void ApoPullValues()
        {
            for (int i = 0; i < (int)ParamId.RALMEDEX_APO_COUNT; i++)
            {
                Get((ParamId)i, apoParams[i]);
            }
        }

        /// <summary>
        /// Both substrings must occur, in either order, and the comparison is case-sensitive.
        /// Example: "ApoOpMode:UAPO3-Game/UAPO3-Headphone" with "UAPO3-Headphone" and "UAPO3-Game"
        /// gives true.
        /// </summary>
        public static bool CheckName(string strCheck, string str1, string str2)
        {
            if (strCheck.IndexOf(str1) == -1)
                return false;
            if (strCheck.IndexOf(str2) == -1)
                return false;
            return true;
        }

        /// <summary>
        /// Maps the three handled types to themselves. otDockingStation and otCount both give
        /// otInternal, which is 0.
        /// </summary>
        static public int CurrentAPOOutputType(OutType out_type)
        {
            int n = (int)OutType.otInternal;
            switch (out_type)
            {
                case OutType.otInternal:
                    n = (int)OutType.otInternal;
                    break;
                case OutType.otExternal:
                    n = (int)OutType.otExternal;
                    break;
                case OutType.otHeadphone:
                    n = (int)OutType.otHeadphone;
                    break;
            }
            return n;
        }

        /// <summary>
        /// Reflects only the cached value, so a Get of RALMEDEX_APO_OUT_TYPE has to come first to
        /// be current. A cached 3 (docking station), or any other unhandled value, reads as
        /// otInternal.
        /// </summary>
        public OutType CurrentOutputType
        {
            get
            {
                OutType out_type = OutType.otInternal;
                long n = apoParams[(int)ParamId.RALMEDEX_APO_OUT_TYPE];
                switch (n)
                {
                    case (int)OutType.otInternal:
                        out_type = OutType.otInternal;
                        break;
                    case (int)OutType.otExternal:
                        out_type = OutType.otExternal;
                        break;
                    case (int)OutType.otHeadphone:
                        out_type = OutType.otHeadphone;
                        break;
                }
                return out_type;
            }
        }

        /// <summary>
        /// Returns a bare name such as "UAPO3-Surround". otDockingStation and otCount give "".
        /// </summary>
        public string DefaultOpMode(OutType out_type)
        {
            string default_mode = "";
            switch (out_type)
            {
                case OutType.otInternal:
                    default_mode = DefaultInternal;
                    break;
                case OutType.otExternal:
                    default_mode = DefaultExternal2;
                    break;
                case OutType.otHeadphone:
                    default_mode = DefaultExternal1;
                    break;
            }
            return default_mode;
        }

        /// <summary>
        /// Holds an OutType integer. It is set by InitApoModeforEndpoint and apoPutSpeakerType, and
        /// it chooses the speaker suffix, the storage keys and the labels used by the methods
        /// below.
        /// </summary>
        public int IDeviceType { get; set; }

        /// <summary>
        /// Reads the cache only; ApoCommand(apoGetEnable) refreshes it from the device.
        /// </summary>
        public bool BPowerOn
        {
            get { return apoParams[(int)ParamId.RALMEDEX_APO_POWER] != 0; }
        }

        public bool GeqOn
        {
            get { return apoParams[(int)ParamId.RALMEDEX_APO_GEQ_ENABLE] != 0; }
        }

        /// <summary>
        /// Finds the first mode whose name contains both the speaker suffix and the current mode's
        /// full name, which normally is the current mode itself. It sets that mode's APOEnable and
        /// records it as current. When no current mode is set, the empty name matches any mode, so
        /// the first mode of the speaker type is used. BAPOEnabled changes only on a match, and
        /// every exception is swallowed.
        /// </summary>
        public void ToggleApoOnOff(bool bEnable)
        {
            if (apoEndpoint == null)
                return;

            try
            {
                string speakerType = SpeakerUAPOString;
                string currentModeName = GetOpModeStr(apoCurrentOperatingMode);
                RALMEDEX_APO_ControllerLib.SRSAPOOpModeEnumerator opme = apoEndpoint.GetOpModeEnumerator();
                RALMEDEX_APO_ControllerLib.SRSOperatingMode opm = opme.Next();
                while (opm != null)
                {
                    if (CheckName(opm.Name, speakerType, currentModeName))
                    {
                        opm.APOEnable = bEnable ? 1 : 0;
                        apoCurrentOperatingMode = opm;
                        BAPOEnabled = bEnable;
                        break;
                    }
                    opm = opme.Next();
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Builds the FxProperties path under the MMDevices render key from the endpoint's GUID.
        /// When the GUID is empty, sDockingStationKey keeps its previous value.
        /// </summary>
        public void GetDockingStationKey()
        {
            string mmIDStr;

            using (AudioSupport audio_support = new AudioSupport())
            {
                mmIDStr = audio_support.GetEndpointGuidFromAPOEndpoint(apoEndpoint.RegistryPath);
                if (string.IsNullOrEmpty(mmIDStr))
                    return;
            }
            const string DOCK_STATION_KEYTEMPLATE = @"Software\Microsoft\Windows\CurrentVersion\MMDevices\Audio\Render\{0}\FxProperties";
            sDockingStationKey = string.Format(DOCK_STATION_KEYTEMPLATE, mmIDStr);
        }

        /// <summary>
        /// Reads one property value from the key prepared by GetDockingStationKey. An absent value
        /// gives the default 0, meaning not connected. Any stored value that is not the boxed int
        /// 0, including a string or binary value, counts as connected.
        /// </summary>
        private bool IsDockingStationConnected()
        {
            bool isConnected = false;
            using (RegistryKey useKey = Registry.LocalMachine.OpenSubKey(sDockingStationKey, false))
            {
                if (useKey != null)
                {
                    Object val = useKey.GetValue("{3BA0CD54-830F-4551-A6EB-F3EAB68E3700},13", 0);
                    if (val != null)     //Incase the key exists but nothing under it.
                        if (!val.Equals(0))
                            isConnected = true;
                }
            }
            return isConnected;
        }


        /// <summary>
        /// This function reverts back the endpoint to the default
        /// operating mode for the type of endpoint
        /// </summary>
        /// <returns></returns>
        private bool SetToDefaultOperationMode()
        {
            // Builds a full name from the stored default and converts it back to an OperatingMode,
            // and SetOpMode rebuilds the name for the current speaker type. Example: on otExternal
            // with DefaultExternal2 "UAPO3-Entertainment", this gives _eContentModeEntertainment.
            // A default with no enum value, such as "UAPO3-Music", and the docking type, which
            // builds "", both become _eCount.
            string opMode = "";

            switch (IDeviceType)
            {
                case (int)OutType.otInternal:
                    opMode = "ApoOpMode:" + DefaultInternal + "/UAPO3-Internal Stereo";
                    break;
                case (int)OutType.otHeadphone:
                    opMode = "ApoOpMode:" + DefaultExternal1 + "/" + HeadphoneString;
                    break;
                case (int)OutType.otExternal:
                    opMode = "ApoOpMode:" + DefaultExternal2 + "/UAPO3-External Stereo";
                    break;
            }

            return SetOpMode(GetOpModeNumfromStr(opMode));
        }

        /// <summary>
        /// Makes the op mode of this kind for the current speaker type (e.g. _eSurround on external
        /// speakers: "ApoOpMode:UAPO3-Surround/UAPO3-External Stereo") the endpoint's current mode
        /// and stores it for that speaker type. Returns false when the endpoint has no such mode.
        /// </summary>
        public bool SetOpMode(OperatingMode op_mode)
        {
            string opModeName = "ApoOpMode:" + GetOpModeStrfromNum(op_mode) + "/" + SpeakerUAPOString;
            RALMEDEX_APO_ControllerLib.SRSAPOOpModeEnumerator opme = apoEndpoint.GetOpModeEnumerator();
            for (RALMEDEX_APO_ControllerLib.SRSOperatingMode opm = opme.Next(); opm != null; opm = opme.Next())
            {
                if (opm.Name == opModeName)
                {
                    // The endpoint's mode is switched first so that the device changes. The cache
                    // and current mode follow, and the name is then stored. SetApoRegistryKey also
                    // records the speaker levels on its first save, which is why the new mode must
                    // already be current.
                    apoEndpoint.OpMode = opm;
                    apoCurrentOperatingMode = opm;
                    apoParams[(int)ParamId.RALMEDEX_APO_OPERATION_MODE] = (int)op_mode;
                    SetApoRegistryKey(opModeName);
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Refreshes apoParams[eParam] from the current operating mode. The return value means the
        /// control was found; RALMEDEX_APO_POWER always returns false, even on success.
        /// </summary>
        public bool Get(ParamId eParam, long nVal)
        {
            bool ret = false;
            string modeName = "";
            string product = "";

            //If pointer returned is not null, we populate the value
            nVal = apoParams[(int)eParam];

            // nVal is passed by value, so none of the reads below reach the caller's variable;
            // results go only into apoParams and the return value. An exception returns false and
            // leaves the entry as it was, or partly updated.
            try
            {
                switch (eParam)
                {
                    // Starts from the current mode's APOEnable, or from BAPOEnabled when there is
                    // no current mode. When that is non-zero, or SS3D is installed without HPX, an
                    // Off or HPX Off mode name gives 0 and any other name gives 1. With SS3D only,
                    // a headphone output takes its state from the stored SS3DHeadphonePowerStatus,
                    // while other outputs force APOEnable to 1. A zero APOEnable with HPX
                    // installed stays 0 without the name being checked.
                    case ParamId.RALMEDEX_APO_POWER:
                        if (apoCurrentOperatingMode != null)
                            apoParams[(int)eParam] = apoCurrentOperatingMode.APOEnable;
                        else
                            apoParams[(int)eParam] = BAPOEnabled == true ? 1 : 0;
                        if ( apoParams[(int)eParam] > 0 || (BIsHeadphoneXInstalled == false &&  BIsStudioSoundInstalled == true))
                        {
                            modeName = GetOpModeStr(apoCurrentOperatingMode);
                            // OpMode set to HPX Off or Off
                            if (modeName.IndexOf("UAPO3-HPX Off", StringComparison.OrdinalIgnoreCase) == -1 &&
                                modeName.IndexOf("UAPO3-Off", StringComparison.OrdinalIgnoreCase) == -1)
                            {
                                // Mode is not set to off
                                apoParams[(int) eParam] = 1;
                                if (BIsStudioSoundInstalled && !BIsHeadphoneXInstalled)
                                {
                                    if (IDeviceType == (int)OutType.otHeadphone && apoCurrentOperatingMode != null)
                                    {
                                        int val = 0;
                                        GetSS3DHeadphonePowerStatus(ref val);
                                        apoCurrentOperatingMode.APOEnable = val;
                                        apoParams[(int) eParam] = apoCurrentOperatingMode.APOEnable == 0 ? 0 : 1;
                                    }
                                    else
                                    {
                                        apoCurrentOperatingMode.APOEnable = 1;
                                        apoParams[(int) eParam] = apoCurrentOperatingMode.APOEnable == 0 ? 0 : 1;
                                    }
                                }
                            }
                            else
                            {
                                apoParams[(int) eParam] = 0;
                                if (BIsStudioSoundInstalled && !BIsHeadphoneXInstalled && this.IDeviceType != (int)OutType.otHeadphone)
                                {
                                    apoCurrentOperatingMode.APOEnable = 1;
                                }
                            }
                        }
                        break;

                    case ParamId.RALMEDEX_APO_EFFECT_VOL:
                        // The volume enable uses the "MFX:" name only on 8.1 without the DSP
                        // module. In every other case the plain name is used, the same choice Set
                        // makes.
                        if (BWin81)
                        {
                            if (BIntelGui)
                            {
                                ret = GetUTSControl("SS3D-TVolHD Enable", out nVal);
                            }
                            else
                            {

                                ret = GetUTSControl("MFX:SS3D-TVolHD Enable", out nVal);
                            }
                        }
                        else
                            ret = GetUTSControl("SS3D-TVolHD Enable", out nVal);
                        if (ret) apoParams[(int)eParam] = nVal;
                        break;

                    case ParamId.RALMEDEX_APO_EFFECT_BASS_BOOST:
                        ret = GetUTSControl("SS3D-TBHD Boost Enable", out nVal);
                        if (ret) apoParams[(int)eParam] = nVal;
                        break;

                    // The output type is taken from the current mode name's speaker suffix,
                    // ignoring letter case. Example: "ApoOpMode:UAPO3-3D/UAPO3-External Stereo"
                    // gives 2. A name with none of the suffixes, or an empty name, leaves the
                    // cache unchanged and returns false.
                    case ParamId.RALMEDEX_APO_OUT_TYPE:
                        modeName = GetOpModeStr(apoCurrentOperatingMode);
                        ret = true;
                        if (modeName.IndexOf("UAPO3-Internal Stereo", StringComparison.OrdinalIgnoreCase) != -1)
                            nVal = 0;
                        else if (modeName.IndexOf("UAPO3-Headphone", StringComparison.OrdinalIgnoreCase) != -1)
                            nVal = 1;
                        else if (modeName.IndexOf("UAPO3-External Stereo", StringComparison.OrdinalIgnoreCase) != -1)
                            nVal = 2;
                        else if (modeName.IndexOf("UAPO3-Docking Station", StringComparison.OrdinalIgnoreCase) != -1)
                            nVal = 3;
                        else ret = false;
                        if (ret) apoParams[(int)eParam] = nVal;
                        break;

                    // RALMEDEX_APO_DEFAULT and RALMEDEX_APO_ADVLEVEL_DEFUALT are triggers that
                    // only Set acts on, so reading them just resets the cache to 0.
                    case ParamId.RALMEDEX_APO_DEFAULT:
                        apoParams[(int)eParam] = 0;
                        break;

                    case ParamId.RALMEDEX_APO_PRODUCT:
                        ret = GetUTSProperty(out product);
                        // Both Studio Sound variants map to StudioSound3D and both RALMEDEX Audio
                        // variants map to RalmedexAudio. An unknown product name leaves the cached
                        // value as it was.
                        if (product == "SRS Premium Sound")
                            nVal = (int)ProductType.PremiumSound;
                        else if (product == "SRS Premium Sound 2")
                            nVal = (int)ProductType.PremiumSound2;
                        else if (product == "SRS TruBass+")
                            nVal = (int)ProductType.TruBassPlus;
                        else if (product == "SRS Premium Voice Pro 2")
                            nVal = (int)ProductType.PremiumVoicePro2;
                        else if (product == "RALMEDEX Headphone-X")
                            nVal = (int)ProductType.HeadphoneX;
                        else if (product == "RALMEDEX Studio Sound (Win 7/8)")
                            nVal = (int)ProductType.StudioSound3D;
                        else if (product == "RALMEDEX Studio Sound (Win 8.1)")
                            nVal = (int)ProductType.StudioSound3D;
						else if (product == "RALMEDEX Audio (Win 8.1)")
						    nVal = (int)ProductType.RalmedexAudio;
						else if (product == "RALMEDEX Audio (Win 7/8)")
						    nVal = (int)ProductType.RalmedexAudio;
                        else ret = false;
                        if (ret) apoParams[(int)eParam] = nVal;
                        break;

                    case ParamId.RALMEDEX_APO_BASS:
                        ret = GetUTSControl("SS3D-TBHD Level", out nVal);
                        if (ret) apoParams[(int)eParam] = nVal;
                        break;

                    case ParamId.RALMEDEX_APO_DEFINITION:
                        ret = GetUTSControl("SS3D-Definition Level", out nVal);
                        if (ret) apoParams[(int)eParam] = nVal;
                        break;

                    case ParamId.RALMEDEX_APO_CLARITY:
                        ret = GetUTSControl("SS3D-DC Level", out nVal);
                        if (ret) apoParams[(int)eParam] = nVal;
                        break;

                    case ParamId.RALMEDEX_APO_GEQ_0:
                        ret = GetUTSControl("SS3D-GEQ 100Hz Gain", out nVal);
                        if (ret) apoParams[(int)eParam] = nVal;
                        break;

                    case ParamId.RALMEDEX_APO_GEQ_1:
                        ret = GetUTSControl("SS3D-GEQ 300Hz Gain", out nVal);
                        if (ret) apoParams[(int)eParam] = nVal;
                        break;

                    case ParamId.RALMEDEX_APO_GEQ_2:
                        ret = GetUTSControl("SS3D-GEQ 1kHz Gain", out nVal);
                        if (ret) apoParams[(int)eParam] = nVal;
                        break;

                    case ParamId.RALMEDEX_APO_GEQ_3:
                        ret = GetUTSControl("SS3D-GEQ 3kHz Gain", out nVal);
                        if (ret) apoParams[(int)eParam] = nVal;
                        break;

                    case ParamId.RALMEDEX_APO_GEQ_4:
                        ret = GetUTSControl("SS3D-GEQ 10kHz Gain", out nVal);
                        if (ret) apoParams[(int)eParam] = nVal;
                        break;

                    case ParamId.RALMEDEX_APO_GEQ_ENABLE:
                        if (BWin81)
                        {
                            if (BIntelGui)
                            {
                                ret = GetUTSControl("SS3D-GEQ Enable", out nVal);
                            }
                            else
                            {
                                ret = GetUTSControl("MFX:SS3D-GEQ Enable", out nVal);
                            }
                        }
                        else
                            ret = GetUTSControl("SS3D-GEQ Enable", out nVal);
                        if (ret) apoParams[(int)eParam] = nVal;
                        break;

                    // Parsed from the current mode's full name. An unknown name, or a missing
                    // current mode, gives _eCount. This case returns false even though the cache
                    // is updated.
                    case ParamId.RALMEDEX_APO_OPERATION_MODE:
                        apoParams[(int)eParam] = (int)GetOpModeNumfromStr(GetOpModeStr(apoCurrentOperatingMode));
                        break;

                    // Both headphone EQ ids read the same control of the current mode, so after a
                    // refresh they always hold the same value.
                    case ParamId.RALMEDEX_APO_HPEQ_ID:
                    case ParamId.RALMEDEX_APO_HPEQ_ID_ALL_MODES:
                            ret = GetUTSControl("HPX-Headphone EQ Id", out nVal);
                            if (ret) apoParams[(int)eParam] = nVal;
                        break;


                    case ParamId.RALMEDEX_APO_HPX_ONOFF_ALL_MODES:
                        ret = GetUTSControl("HPX-Process Enable", out nVal);
                        if (ret) apoParams[(int)eParam] = nVal;
                        break;

                    case ParamId.RALMEDEX_APO_DOWNMIX:
                        ret = GetUTSControl("HPX-Downmix", out nVal);
                        if (ret) apoParams[(int)eParam] = nVal;
                        break;

                    case ParamId.RALMEDEX_APO_STEREO_MODE_ID:
                        ret = GetUTSControl("HPX-Stereo Mode", out nVal);
                        if (ret) apoParams[(int)eParam] = nVal;
                        break;

                    case ParamId.RALMEDEX_APO_ADVLEVEL_DEFUALT:
                            apoParams[(int)eParam] = 0;
                        break;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            return ret;
        }

        /// <summary>
        /// Caches nVal in apoParams[eParam] and, when bUpdate is true, writes it where Get reads it
        /// from. SS3D controls also go to the SS3D modes of the same speaker type, the *_ALL_MODES
        /// ids to its content modes and the GEQ enable to every mode. The output type selects the
        /// op mode that apoPutSpeakerType took from storage for the new speaker type.
        /// </summary>
        public bool Set(ParamId eParam, long nVal, bool bUpdate)
        {
            bool ret = false;
            string uts = "";

            // The cache is written before any device call, so it holds nVal even when the write
            // below fails or throws.
            apoParams[(int)eParam] = nVal;
            if (!bUpdate)
                return true;

            try
            {
                switch (eParam)
                {
                    case ParamId.RALMEDEX_APO_POWER:
                        // The headphone class (HPX) turns off by its HPX Off mode and speakers by
                        // their Off mode, as SavePreviousOperationModes sorts them; power on goes
                        // back to the mode saved before. SS3D-only headphones keep their power in
                        // SS3DHeadphonePowerStatus and APOEnable instead, as Get reads it.
                        bool headphoneClass = IDeviceType == (int)OutType.otHeadphone || (IDeviceType != (int)OutType.otInternal && !BIsStudioSoundInstalled);
                        // SS3D-only headphones do not switch modes for power. The status is stored
                        // globally and the APOEnable flag is toggled on the matching mode, which
                        // is where Get reads it back from.
                        if (BIsStudioSoundInstalled && !BIsHeadphoneXInstalled && IDeviceType == (int)OutType.otHeadphone)
                        {
                            SetSS3DHeadphonePowerStatus(nVal == 0 ? 0 : 1);
                            ToggleApoOnOff(nVal != 0);
                            ret = true;
                        }
                        else if (nVal == 0)
                        {
                            // The current mode is saved before SetOpMode replaces it. Off modes
                            // are skipped by SavePreviousOperationModes, so a repeated power-off
                            // keeps the last active mode.
                            SavePreviousOperationModes();
                            ret = SetOpMode(headphoneClass ? OperatingMode._eHPXOff : OperatingMode._eOff);
                        }
                        else
                        {
                            // Power-on leaves an Off mode only if one is active. The previous
                            // mode's name is turned into its kind, then rebuilt for the current
                            // speaker type. When there is no previous mode, or it can't be set,
                            // the configured default is tried. Example: a previous
                            // "ApoOpMode:UAPO3-Game/UAPO3-Headphone" becomes _eContentModeGames.
                            RALMEDEX_APO_ControllerLib.SRSOperatingMode prevMode = headphoneClass ? apoPrevHeadphoneOperatingMode : apoPrevSpeakerOperatingMode;
                            OperatingMode currMode = GetOpModeNumfromStr(GetOpMode());
                            ret = true;
                            if (currMode == OperatingMode._eOff || currMode == OperatingMode._eHPXOff)
                                ret = (prevMode != null && SetOpMode(GetOpModeNumfromStr(prevMode.Name))) || SetToDefaultOperationMode();
                            ToggleApoOnOff(true);
                        }
                        break;

                    // The mode comes from RALMEDEX_APO_OPERATION_MODE, which
                    // SetApoModeFromRegistryKey fills just before apoPutSpeakerType calls this.
                    // nVal itself only reaches the cache.
                    case ParamId.RALMEDEX_APO_OUT_TYPE:
                        // apoPutSpeakerType has set IDeviceType and the stored op mode already.
                        ret = SetOpMode((OperatingMode)apoParams[(int)ParamId.RALMEDEX_APO_OPERATION_MODE]);
                        break;

                    case ParamId.RALMEDEX_APO_OPERATION_MODE:
                        ret = SetOpMode((OperatingMode)nVal);
                        break;

                    case ParamId.RALMEDEX_APO_DEFAULT:
                        SetDefaults();
                        ret = true;
                        break;

                    case ParamId.RALMEDEX_APO_ADVLEVEL_DEFUALT:
                        SetAdvLevelDefaults();
                        ret = true;
                        break;

                    case ParamId.RALMEDEX_APO_GEQ_ENABLE:
                        // The GEQ enable goes to the current mode and then to every mode of the
                        // endpoint, whatever its speaker type. Only the write to the current mode
                        // decides the return value.
                        string geqEnable = BWin81 && !BIntelGui ? "MFX:SS3D-GEQ Enable" : "SS3D-GEQ Enable";
                        ret = SetUTSControl(geqEnable, nVal);
                        SetGlobalDSPEnable(geqEnable, nVal);
                        break;

                    case ParamId.RALMEDEX_APO_HPEQ_ID:
                        ret = SetUTSControl("HPX-Headphone EQ Id", nVal);
                        break;

                    case ParamId.RALMEDEX_APO_HPEQ_ID_ALL_MODES:
                        // The non-short-circuit | runs both writes, and the result is true if
                        // either one found the control. The content-mode write uses the literal
                        // "UAPO3-Headphone" suffix rather than HeadphoneString.
                        ret = SetUTSControl("HPX-Headphone EQ Id", nVal) | SetUTSControlForAllOpModes("HPX-Headphone EQ Id", nVal);
                        break;

                    case ParamId.RALMEDEX_APO_HPX_ONOFF_ALL_MODES:
                        ret = SetUTSControl("HPX-Process Enable", nVal) | SetUTSControlForAllOpModes("HPX-Process Enable", nVal);
                        break;

                    case ParamId.RALMEDEX_APO_DOWNMIX:
                        ret = SetUTSControl("HPX-Downmix", nVal);
                        break;

                    case ParamId.RALMEDEX_APO_STEREO_MODE_ID:
                        ret = SetUTSControl("HPX-Stereo Mode", nVal);
                        break;

                    case ParamId.RALMEDEX_APO_EFFECT_VOL:
                        uts = BWin81 && !BIntelGui ? "MFX:SS3D-TVolHD Enable" : "SS3D-TVolHD Enable";
                        break;
                    case ParamId.RALMEDEX_APO_EFFECT_BASS_BOOST:
                        uts = "SS3D-TBHD Boost Enable";
                        break;
                    case ParamId.RALMEDEX_APO_BASS:
                        uts = "SS3D-TBHD Level";
                        break;
                    case ParamId.RALMEDEX_APO_DEFINITION:
                        uts = "SS3D-Definition Level";
                        break;
                    case ParamId.RALMEDEX_APO_CLARITY:
                        uts = "SS3D-DC Level";
                        break;
                    case ParamId.RALMEDEX_APO_GEQ_0:
                        uts = "SS3D-GEQ 100Hz Gain";
                        break;
                    case ParamId.RALMEDEX_APO_GEQ_1:
                        uts = "SS3D-GEQ 300Hz Gain";
                        break;
                    case ParamId.RALMEDEX_APO_GEQ_2:
                        uts = "SS3D-GEQ 1kHz Gain";
                        break;
                    case ParamId.RALMEDEX_APO_GEQ_3:
                        uts = "SS3D-GEQ 3kHz Gain";
                        break;
                    case ParamId.RALMEDEX_APO_GEQ_4:
                        uts = "SS3D-GEQ 10kHz Gain";
                        break;
                }

                // The SS3D controls above go to the current mode and the SS3D modes of its speaker type
                if (uts != "")
                {
                    // ret reflects the current mode only. The Baseline, Surround and 3D modes of
                    // the same speaker type are written silently. The HPX ids and
                    // RALMEDEX_APO_PRODUCT never set uts; the HPX ids have already been written
                    // above, and RALMEDEX_APO_PRODUCT returns false with only its cache changed.
                    ret = SetUTSControl(uts, nVal);
                    SetUTSControlForSameSpeakerType(uts, nVal);
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            return ret;
        }

        /// <summary>
        /// Restores the factory settings of the current speaker type: its default op mode from the
        /// config properties and, for speakers, the Bass, Treble and Voice recorded on the first save
        /// (SetApoRegistryKey). Effects and GEQ are left as the device holds them.
        /// </summary>
        public void SetDefaults()
        {
            // This also replaces the current mode, and the level writes that follow go to that new
            // mode and to its SS3D siblings.
            SetToDefaultOperationMode();
            if (IDeviceType == (int)OutType.otInternal || IDeviceType == (int)OutType.otExternal)
            {
                // Bass, Treble and Voice map to the TBHD level, Definition and DC controls. Values
                // that were never saved read as 0. A docking output is not covered by the
                // condition above, although its SpeakerString is "Internal".
                Set(ParamId.RALMEDEX_APO_BASS, GetAdvanceLevelsFactoryValuebyControlName("Bass"), true);
                Set(ParamId.RALMEDEX_APO_DEFINITION, GetAdvanceLevelsFactoryValuebyControlName("Treble"), true);
                Set(ParamId.RALMEDEX_APO_CLARITY, GetAdvanceLevelsFactoryValuebyControlName("Voice"), true);
            }
            // Refreshes the power entry, because the mode change can move an Off mode in or out.
            ApoCommand(EApoCommand.apoGetEnable, 0);
        }

        /// <summary>
        /// Returns without writing when the cached Bass, Treble and Voice all equal their saved
        /// factory values. Example: a cached Bass of 5 against a stored 3 is enough to reset. The
        /// cache is only as current as the last Get, so it should be refreshed before calling.
        /// </summary>
        public void SetAdvLevelDefaults()
        {
            bool Changed = true;
            //read advanced level's factory values from the settings
            int BassFactoryVal = GetAdvanceLevelsFactoryValuebyControlName("Bass");
            int TrebleFactoryVal = GetAdvanceLevelsFactoryValuebyControlName("Treble");
            int VoiceFactoryVal = GetAdvanceLevelsFactoryValuebyControlName("Voice");
            //if the apoparam values are equal to advlevel factory values then return
            long Bass = apoParams[(int) ParamId.RALMEDEX_APO_BASS];
            long Treble = apoParams[(int)ParamId.RALMEDEX_APO_DEFINITION];
            long Voice = apoParams[(int) ParamId.RALMEDEX_APO_CLARITY];

            if (Bass == BassFactoryVal && Treble == TrebleFactoryVal && Voice == VoiceFactoryVal)
            {
                Changed = false;
            }

            if (!Changed)
                return;

            // SetDefaults also switches to the default mode. The cached effect and GEQ values are
            // then pushed into that new mode and its SS3D siblings so they survive the switch. The
            // three levels are not pushed again, since SetDefaults just wrote them.
            SetDefaults();

            if (apoCurrentOperatingMode == null)
                return;

            Set(ParamId.RALMEDEX_APO_EFFECT_VOL, apoParams[(int)ParamId.RALMEDEX_APO_EFFECT_VOL], true);
            Set(ParamId.RALMEDEX_APO_EFFECT_BASS_BOOST, apoParams[(int)ParamId.RALMEDEX_APO_EFFECT_BASS_BOOST], true);
            Set(ParamId.RALMEDEX_APO_GEQ_ENABLE, apoParams[(int)ParamId.RALMEDEX_APO_GEQ_ENABLE], true);
            Set(ParamId.RALMEDEX_APO_GEQ_0, apoParams[(int)ParamId.RALMEDEX_APO_GEQ_0], true);
            Set(ParamId.RALMEDEX_APO_GEQ_1, apoParams[(int)ParamId.RALMEDEX_APO_GEQ_1], true);
            Set(ParamId.RALMEDEX_APO_GEQ_2, apoParams[(int)ParamId.RALMEDEX_APO_GEQ_2], true);
            Set(ParamId.RALMEDEX_APO_GEQ_3, apoParams[(int)ParamId.RALMEDEX_APO_GEQ_3], true);
            Set(ParamId.RALMEDEX_APO_GEQ_4, apoParams[(int)ParamId.RALMEDEX_APO_GEQ_4], true);
        }

        /// <summary>
        /// For headphones this returns the literal "UAPO3-Headphone", even when HeadphoneString has
        /// been changed. otCount gives "".
        /// </summary>
        public string GetOutTypeStrfromNum(OutType out_type_num)
        {
            string out_type_str = "";
            switch (out_type_num)
            {
                case OutType.otInternal:
                    out_type_str = "UAPO3-Internal Stereo";
                    break;
                case OutType.otHeadphone:
                    out_type_str = "UAPO3-Headphone";
                    break;
                case OutType.otExternal:
                    out_type_str = "UAPO3-External Stereo";
                    break;
                case OutType.otDockingStation:
                    out_type_str = "UAPO3-Docking Station";
                    break;
            }
            return out_type_str;
        }

        /// <summary>
        /// Gives the mode part of an op mode name. _eCount, and any value without a case, gives "",
        /// and SetOpMode then searches for "ApoOpMode:/&lt;speaker&gt;".
        /// </summary>
        public string GetOpModeStrfromNum(OperatingMode op_mode_num)
        {
            string op_mode_str = "";
            switch (op_mode_num)
            {
                case OperatingMode._eHPXOff:
                    op_mode_str = "UAPO3-HPX Off";
                    break;
                case OperatingMode._eOff:
                    op_mode_str = "UAPO3-Off";
                    break; 
                case OperatingMode._eBasic:
                    op_mode_str = "UAPO3-Baseline";
                    break;
                case OperatingMode._eSurround:
                    op_mode_str = "UAPO3-Surround";
                    break;
                case OperatingMode._eThreeDee:
                    op_mode_str = "UAPO3-3D";
                    break;
                case OperatingMode._eContentModeEntertainment:
                    op_mode_str = "UAPO3-Entertainment";
                    break;
                case OperatingMode._eContentModeGames:
                    op_mode_str = "UAPO3-Game";
                    break;
                case OperatingMode._eContentModeSports:
                    op_mode_str = "UAPO3-Sports";
                    break;
                case OperatingMode._eContentModeCommunication:
                    op_mode_str = "UAPO3-Communications";
                    break;
            }
            return op_mode_str;
        }

        /// <summary>
        /// Expects a full "ApoOpMode:..." name. A match at index 0 is ignored, so a bare
        /// "UAPO3-Surround" gives _eCount. "UAPO3-Music", "UAPO3-Automatic" and the stereo variants
        /// have no value here and also give _eCount. When a name matches several tests, the later
        /// test wins.
        /// </summary>
        public OperatingMode GetOpModeNumfromStr(string op_mode_str)
        {
            OperatingMode op_mode = OperatingMode._eCount;
            if (op_mode_str.IndexOf("UAPO3-Surround") > 0)
                op_mode = OperatingMode._eSurround;
            if (op_mode_str.IndexOf("UAPO3-3D") > 0)
                op_mode = OperatingMode._eThreeDee;
            if (op_mode_str.IndexOf("UAPO3-Baseline") > 0)
                op_mode = OperatingMode._eBasic;
            if (op_mode_str.IndexOf("UAPO3-Entertainment") > 0)
                op_mode = OperatingMode._eContentModeEntertainment;
            if (op_mode_str.IndexOf("UAPO3-Game") > 0)
                op_mode = OperatingMode._eContentModeGames;
            if (op_mode_str.IndexOf("UAPO3-Sport") > 0)
                op_mode = OperatingMode._eContentModeSports;
            if (op_mode_str.IndexOf("UAPO3-Communication") > 0)
                op_mode = OperatingMode._eContentModeCommunication;
            if (op_mode_str.IndexOf("UAPO3-Off") > 0)
                op_mode = OperatingMode._eOff;
            if (op_mode_str.IndexOf("UAPO3-HPX Off") > 0)
                op_mode = OperatingMode._eHPXOff;
            return op_mode;
        }

        /// <summary>
        /// A null mode gives "", which callers treat as a name with no mode part.
        /// </summary>
        public string GetOpModeStr(RALMEDEX_APO_ControllerLib.SRSOperatingMode OperationMode)
        {
            string Name = ""; // Initialize to empty string
            // Get operating mode name
            if (OperationMode != null)
            {
                Name = OperationMode.Name;
            }
            return Name;
        }

        public string GetOpMode()
        {
            string Name = ""; // Initialize to empty string
            // Get operating mode name
            if (apoCurrentOperatingMode != null)
            {
                Name = apoCurrentOperatingMode.Name;
            }
            return Name;
        }

        public bool GeqEnable
        {
            get { return m_GeqEnable; }
            set { m_GeqEnable = value; }
        }

        /// <summary>
        /// Unlike the read in ApoInit, this returns true when the registry key is missing. When the
        /// key exists without an EnableEQ value, GetValue returns the default 0 and the result is
        /// false. A non-DWORD value throws on the (int) unboxing.
        /// </summary>
        public bool IsGEQEnable()
        {
            bool geq_enable = true;
            const string reg = "Software\\RALMEDEX\\RALMEDEX Studio Sound";
            const string name = "EnableEQ";
            using (RegistryKey reg32 = Registry.LocalMachine.OpenSubKey(reg, false))
            {
                // Check that the key exists
                if (reg32 != null)
                {
                    // Open the target value with a fallback
                    Object val = reg32.GetValue(name, 0);
                    if (val != null)
                        geq_enable = (int)val == 1;
                }
            }
            return geq_enable;
        }

        /// <summary>
        /// Reads the per-endpoint key "&lt;SpeakerString&gt;.&lt;endpoint registry path&gt;" that
        /// SetApoRegistryKey writes. When nothing is stored, the type's default full name is built
        /// instead, and an IDeviceType outside 0 to 3 then gives "".
        /// </summary>
        public string GetApoModeFromRegystryKey()
        {
            string storedoutput = "";
            string key = SpeakerString;
            ApplicationStorage ApplicationSettings = new ApplicationStorage();
            ApplicationStorage.Settings Settings = ApplicationSettings.GetSettings();
            string endpointKey = key + "." + apoEndpoint.RegistryPath;
            Object Values = Settings.GetValue(endpointKey, 0);
            if (Values.Equals(0))
            {
                switch (IDeviceType)
                {
                    case (int)OutType.otInternal:
                        storedoutput = "ApoOpMode:" + this.DefaultInternal + "/UAPO3-Internal Stereo";
                        break;
                    case (int)OutType.otHeadphone:
                        storedoutput = "ApoOpMode:" + this.DefaultExternal1 + "/" + HeadphoneString;
                        break;
                    case (int)OutType.otExternal:
                        storedoutput = "ApoOpMode:" + this.DefaultExternal2 + "/UAPO3-External Stereo";
                        break;
                    case (int)OutType.otDockingStation:
                        storedoutput = "ApoOpMode:UAPO3-Baseline/UAPO3-Docking Station";
                        break;
                }
            }
            else
                storedoutput = Values.ToString();
            return storedoutput;
        }

        /// <summary>
        /// A negative argument skips its key, so -1 leaves the stored value alone. Keys are per
        /// endpoint, and every failure is swallowed.
        /// </summary>
        public void SetLastModeRegistryKey(int InternalVal, int ExternalVal, int HpVal)
        {
            string keyInternal = "InternalLastMode." + apoEndpoint.RegistryPath;
            string keyExternal = "ExternalLastMode." + apoEndpoint.RegistryPath;
            string keyHeadphone = "HeadphoneLastMode." + apoEndpoint.RegistryPath;

            try
            {
                ApplicationStorage ApplicationSettings = new ApplicationStorage();
                ApplicationStorage.Settings Settings = ApplicationSettings.GetSettings();
                if (InternalVal >= 0)
                    Settings.SetValue(keyInternal, InternalVal);
                if(ExternalVal >= 0)
                    Settings.SetValue(keyExternal, ExternalVal);
                if(HpVal >= 0)
                    Settings.SetValue(keyHeadphone, HpVal);
                ApplicationSettings.SaveSettings(Settings);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Missing keys come back as -1. The casts run in order (internal, external, headphone),
        /// and a failed cast ends the sequence, so the remaining ref values keep what the caller
        /// passed in.
        /// </summary>
        public void GetLastModeRegistryKey(ref int InternalVal, ref int ExternalVal, ref int HeadphoneVal)
        {
            string keyInternal = "InternalLastMode." + apoEndpoint.RegistryPath;
            string keyExternal = "ExternalLastMode." + apoEndpoint.RegistryPath;
            string keyHeadphone = "HeadphoneLastMode." + apoEndpoint.RegistryPath;

            try
            {
                ApplicationStorage ApplicationSettings = new ApplicationStorage();
                ApplicationStorage.Settings Settings = ApplicationSettings.GetSettings();
                Object TempInternalVal = Settings.GetValue(keyInternal, -1);
                Object TempExternalVal = Settings.GetValue(keyExternal, -1);
                Object TempHeadphoneVal = Settings.GetValue(keyHeadphone, -1);
                InternalVal = (int) TempInternalVal;
                ExternalVal = (int)TempExternalVal;
                HeadphoneVal = (int)TempHeadphoneVal;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The status key is global, not per endpoint, so every SS3D-only headphone endpoint shares
        /// one on/off state.
        /// </summary>
        public void SetSS3DHeadphonePowerStatus(int value)
        {
            try
            {
                ApplicationStorage ApplicationSettings = new ApplicationStorage();
                ApplicationStorage.Settings Settings = ApplicationSettings.GetSettings();
                Settings.SetValue("SS3DHeadphonePowerStatus", value);
                ApplicationSettings.SaveSettings(Settings);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// The default is on, that is 1. A missing key (which reads as -1), any negative value, or
        /// any error leaves value at 1.
        /// </summary>
        public void GetSS3DHeadphonePowerStatus(ref int value)
        {
            value = 1;
            string keyName = "SS3DHeadphonePowerStatus";
            try
            {
                ApplicationStorage ApplicationSettings = new ApplicationStorage();
                ApplicationStorage.Settings Settings = ApplicationSettings.GetSettings();
                Object storedStatus = Settings.GetValue(keyName, -1);
                if (storedStatus != null)
                {
                    int val = (int) storedStatus;
                    if (val >= 0)
                        value = val;
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// The key is the endpoint path, the speaker word and the control name joined with no
        /// separator, for example path + "External" + "Bass". A missing or non-int value gives 0.
        /// </summary>
        public int GetAdvanceLevelsFactoryValuebyControlName(string controlname)
        {
            int val = 0;
            try
            {
                ApplicationStorage ApplicationSettings = new ApplicationStorage();
                ApplicationStorage.Settings Settings = ApplicationSettings.GetSettings();
                string keyName = apoEndpoint.RegistryPath + SpeakerString + controlname;
                val = (int)Settings.GetValue(keyName, val);
            }
            catch (Exception)
            { }
            return val;
        }



        /// <summary>
        /// Set operation mode
        /// </summary>
        /// <param name="opMode"></param>
        public void SetApoRegistryKey(string opMode)
        {
            // A name with no ':', or with no '/', gets the prefix and the current speaker suffix.
            // Example: "UAPO3-3D" on internal speakers becomes "ApoOpMode:UAPO3-3D/UAPO3-Internal
            // Stereo".
            string key = SpeakerString;
            string speakerType = SpeakerUAPOString;

            if (opMode.LastIndexOf(':') == -1)
                opMode = "ApoOpMode:" + opMode + "/" + speakerType;
            else if (opMode.LastIndexOf('/') == -1)
                opMode = "ApoOpMode:" + opMode + "/" + speakerType;


            try
            {
                ApplicationStorage ApplicationSettings = new ApplicationStorage();
                ApplicationStorage.Settings Settings = ApplicationSettings.GetSettings();
                // The same name goes to three places. The bare SpeakerString key is what
                // SetApoModeFromRegistryKey reads. The per-endpoint key is what
                // GetApoModeFromRegystryKey reads. The bare registry path, for headphone jacks
                // only, is what InitApoModeforEndpoint reads.
                Settings.SetValue(key, opMode);
                ApplicationSettings.SaveSettings(Settings);
            }
            catch (System.Exception)
            {
            }

            var endpointKey = key + "." + apoEndpoint.RegistryPath;
            try
            {
                ApplicationStorage ApplicationSettings = new ApplicationStorage();
                ApplicationStorage.Settings Settings = ApplicationSettings.GetSettings();
                Settings.SetValue(endpointKey, opMode);
                using (AudioSupport audio_support = new AudioSupport())
                {
                    if (audio_support.GetEndpointFormFactorFromApoEpRegPath(apoEndpoint.RegistryPath) == FormFactor.Headphones &&
                        (opMode.Contains("UAPO3-Headphone") || opMode.Contains("UAPO3-External Stereo")))
                    {
                        Settings.SetValue(apoEndpoint.RegistryPath, opMode);
                    }
                }

                // On the first save for a speaker output, the Bass, Treble and Voice levels of the
                // now current mode are captured once. A later save sees a value other than -1 and
                // keeps it. These values are what SetDefaults and SetAdvLevelDefaults restore. A
                // control that isn't found is stored as 0.
                if (IDeviceType == (int)OutType.otInternal || IDeviceType == (int)OutType.otExternal)
                {
                    var bass = apoEndpoint.RegistryPath + SpeakerString + "Bass";
                    var Treb = apoEndpoint.RegistryPath + SpeakerString + "Treble";
                    var voice = apoEndpoint.RegistryPath + SpeakerString + "Voice";
                    
                    Int64 regval = (int)Settings.GetValue(bass, -1);
                    if (regval < 0)
                    {
                        GetUTSControl("SS3D-TBHD Level", out regval);
                        Settings.SetValue(bass, (int)regval);
                    }
                    regval = (int)Settings.GetValue(Treb, -1);
                    if (regval < 0)
                    {
                        GetUTSControl("SS3D-Definition Level", out regval);
                        Settings.SetValue(Treb, (int)regval);
                    }
                    regval = (int)Settings.GetValue(voice, -1);
                    if (regval < 0)
                    {
                        GetUTSControl("SS3D-DC Level", out regval);
                        Settings.SetValue(voice, (int)regval);
                    }
                }
                ApplicationSettings.SaveSettings(Settings);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Reads the bare SpeakerString key, which is shared by every endpoint, or builds the
        /// type's default name, and turns it into the cached operation mode. The tests run in a
        /// fixed priority. A name they don't recognise, including Music or Automatic, or an empty
        /// one, gives _eBasic. Example: "ApoOpMode:UAPO3-Sports/UAPO3-Headphone" gives
        /// _eContentModeSports.
        /// </summary>
        private void SetApoModeFromRegistryKey()
        {
            string storedoutput = "";
            string key = SpeakerString;
            try
            {
                ApplicationStorage ApplicationSettings = new ApplicationStorage();
                ApplicationStorage.Settings Settings = ApplicationSettings.GetSettings();
                Object Values = Settings.GetValue(key, 0);
                if (Values.Equals(0))
                {
                    switch (IDeviceType)
                    {
                        case (int)OutType.otInternal:
                            storedoutput = "ApoOpMode:" + this.DefaultInternal + "/UAPO3-Internal Stereo";
                            break;
                        case (int)OutType.otHeadphone:
                            storedoutput = "ApoOpMode:" + this.DefaultExternal1 + "/" + HeadphoneString;
                            break;
                        case (int)OutType.otExternal:
                            storedoutput = "ApoOpMode:" + this.DefaultExternal2 + "/UAPO3-External Stereo";
                            break;
                        case (int)OutType.otDockingStation:
                            storedoutput = "ApoOpMode:UAPO3-Baseline/UAPO3-Docking Station";
                            break;
                    }
                }
                else
                    storedoutput = Values.ToString();
            }
            catch (System.Exception)
            {
            }

            if (storedoutput.IndexOf("UAPO3-3D") > 0)
                apoParams[(int)ParamId.RALMEDEX_APO_OPERATION_MODE] = (int)OperatingMode._eThreeDee;
            else if (storedoutput.IndexOf("UAPO3-Surround") > 0)
                apoParams[(int)ParamId.RALMEDEX_APO_OPERATION_MODE] = (int)OperatingMode._eSurround;
            else if (storedoutput.IndexOf("UAPO3-Baseline") > 0)
                apoParams[(int)ParamId.RALMEDEX_APO_OPERATION_MODE] = (int)OperatingMode._eBasic;
            else if (storedoutput.IndexOf("UAPO3-HPX Off") > 0)
                apoParams[(int)ParamId.RALMEDEX_APO_OPERATION_MODE] = (int)OperatingMode._eHPXOff;
            else if (storedoutput.IndexOf("UAPO3-Off") > 0)
                apoParams[(int)ParamId.RALMEDEX_APO_OPERATION_MODE] = (int)OperatingMode._eOff;
            else if (storedoutput.IndexOf("UAPO3-Entertainment") > 0)
                apoParams[(int)ParamId.RALMEDEX_APO_OPERATION_MODE] = (int)OperatingMode._eContentModeEntertainment;
            else if (storedoutput.IndexOf("UAPO3-Game") > 0)
                apoParams[(int)ParamId.RALMEDEX_APO_OPERATION_MODE] = (int)OperatingMode._eContentModeGames;
            else if (storedoutput.IndexOf("UAPO3-Sports") > 0)
                apoParams[(int)ParamId.RALMEDEX_APO_OPERATION_MODE] = (int)OperatingMode._eContentModeSports;
            else if (storedoutput.IndexOf("UAPO3-Communication") > 0)
                apoParams[(int)ParamId.RALMEDEX_APO_OPERATION_MODE] = (int)OperatingMode._eContentModeCommunication;
            else //Default Set
                apoParams[(int)ParamId.RALMEDEX_APO_OPERATION_MODE] = (int)OperatingMode._eBasic;

        }

        /// <summary>
        /// Suffix used in op mode names. An IDeviceType outside 0 to 3 gives "", and no mode name
        /// can then be built for it.
        /// </summary>
        public string SpeakerUAPOString
        {
            get
            {
                switch (IDeviceType)
                {
                    case (int)OutType.otInternal:
                        return "UAPO3-Internal Stereo";
                    case (int)OutType.otHeadphone:
                        return HeadphoneString;
                    case (int)OutType.otExternal:
                        return "UAPO3-External Stereo";
                    case (int)OutType.otDockingStation:
                        return "UAPO3-Docking Station";
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Prefix of the storage keys. The docking station shares "Internal" with internal
        /// speakers, so both use the same stored mode and the same factory levels.
        /// </summary>
        public string SpeakerString
        {
            get
            {
                switch (IDeviceType)
                {
                    case (int)OutType.otInternal:
                        return "Internal";
                    case (int)OutType.otHeadphone:
                        return "Headphones";
                    case (int)OutType.otExternal:
                        return "External";
                    case (int)OutType.otDockingStation:
                        return "Internal";
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Display labels. Headphones show as "EXTERNAL 1" and external speakers as "EXTERNAL 2",
        /// matching DefaultExternal1 and DefaultExternal2.
        /// </summary>
        public string OutputString
        {
            get
            {
                switch (IDeviceType)
                {
                    case (int)OutType.otInternal:
                        return "INTERNAL";
                    case (int)OutType.otHeadphone:
                        return "EXTERNAL 1";
                    case (int)OutType.otExternal:
                        return "EXTERNAL 2";
                    case (int)OutType.otDockingStation:
                        return "INTERNAL";
                    default:
                        return "";
                }
            }
        }



        //*******************
        //    Public functions
        //*******************
        public EndpointDeviceState DeviceState
        {
            get
            {
                return deviceState;
            }
            set
            {
                deviceState = value;
            }
        }

        /// <summary>
        /// IsDefaultAVDevice
        /// </summary>
        /// <returns>true if the endpoint associated with this instance (apoEndpoint) is the default endpoint, false otherwise.</returns>
        public bool IsDefaultEndpoint()
        {
            // Unlike ApoGetEndpoint, which tests the tail of the registry path, this passes the
            // endpoint's GUID derived through AudioSupport.
            bool bRet = false;

            using (AudioNotify audio_notify_temp = new AudioNotify(null, null, false, false))
            {
                using (AudioSupport audio_support = new AudioSupport())
                {
                    string endpointGuid = audio_support.GetEndpointGuidFromAPOEndpoint(apoEndpoint.RegistryPath);
                    bRet = audio_notify_temp.IsDefaultEndpoint(endpointGuid);
                }
            }

            return bRet;
        }

        public EndpointChannelConfiguration DeviceEpChCfg
        {
            set
            {
                deviceEpChCfg = value;
            }
            get
            {
                return deviceEpChCfg;
            }
        }

        /// <summary>
        /// Clearing the field makes a later Dispose skip it, so the object is not disposed twice.
        /// </summary>
        public void DeInit()
        {
            if (audioNotify != null)
            {
                audioNotify.Dispose();
                audioNotify = null;
            }
        }

        /// <summary>
        /// Starts from the endpoint's HeadsetConnected flag, then lets a registry value override it
        /// for two vendor ids. For the first vendor, the string "1" means connected; for the
        /// second, a DWORD equal to 2 means connected. A missing value keeps the earlier answer. An
        /// InvalidCastException, whether from the endpoint cast or the DWORD unboxing, gives null.
        /// </summary>
        public Nullable<bool> IsHeadsetConnected()
        {
            Nullable<bool> headsetConnected;
            try
            {
                RALMEDEX_APO_ControllerLib.ISRSEndpointInfo4 info4 = (RALMEDEX_APO_ControllerLib.ISRSEndpointInfo4)apoEndpoint;
                headsetConnected = new Nullable<bool>(info4.HeadsetConnected != 0);

                // Detect if we have a IDT Codec
                if (audioSupport.IsVendorID(info4.RegistryPath, "VEN_111D") == true)
                {
                    using (RegistryKey idtreg32 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\IDT\\State", false))
                    {
                        if (idtreg32 != null)
                        {
                            // Check that the key exists
                            object idtregval;
                            idtregval = idtreg32.GetValue("HP");
                            if (idtregval != null)          //incase there are no values inside the key
                            {
                                String HpString = idtregval.ToString();
                                headsetConnected = new Nullable<bool>(HpString.CompareTo("1") == 0);
                            }
                        }
                    }
                }
                if (audioSupport.IsVendorID(info4.RegistryPath, "VEN_14F1") == true)
                {
                    using (RegistryKey realtek_key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\RALMEDEX\\APO", false))
                    {
                        if (realtek_key != null)
                        {
                            object realtekval;
                            const string RealtekEntry = "{66E88EA2-A239-4E1F-82FF-2F45359AEC94},9";
                            realtekval = realtek_key.GetValue(RealtekEntry);
                            if (realtekval != null)
                            {
                                int HpDetected = (int)realtekval;
                                headsetConnected = new Nullable<bool>(HpDetected == 2);
                            }
                        }
                    }
                }
            }
            catch (System.InvalidCastException)
            {
                headsetConnected = null;
            }
            return headsetConnected;
        }

        /// <summary>
        /// Handles the process when a device is added
        /// </summary>
        /// <param name="device_id">Device being added.</param>
        public void DeviceAdded(string device_id)
        {
        }

        /// <summary>
        /// All cached values are refreshed only after the speaker type switch succeeded.
        /// </summary>
        public void DispatchSpeakerChange(int speaker_change)
        {
            if (ApoCommand(EApoCommand.apoPutSpeakerType, speaker_change) == true)
            {
                ApoPullValues();
            }
        }

        /// <summary>
        /// Remote_Network_Device is treated as internal speakers, as in InitApoModeforEndpoint. Any
        /// other form factor is ignored.
        /// </summary>
        public void SpeakerTypeChangedInRegistry(string reg_path, FormFactor new_form_factor)
        {            
            int speaker_change = -1;
            switch (new_form_factor)
            {
                case FormFactor.Remote_Network_Device:
                    speaker_change = (int)OutType.otInternal;
                    break;
                case FormFactor.Speakers:
                    speaker_change = (int)OutType.otExternal;
                    break;
                case FormFactor.Headphones:
                    speaker_change = (int)OutType.otHeadphone;
                    break;
                default:
                    speaker_change = -1;
                    break;
            }

            if (speaker_change != -1)
            {
                DispatchSpeakerChange(speaker_change);
            }
        }

        /// <summary>
        /// Writes to the current mode only. The result is false when there is no current mode or
        /// the control isn't found.
        /// </summary>
        public bool SetUTSControl(string uts, Int64 n)
        {
            return SetOperatingModeValue(apoCurrentOperatingMode, uts, n);
        }

        //This function is for HPX since it can install SS3D at rest
       public bool IsTechInstalledOnEndPoint(RALMEDEX_APO_ControllerLib.ISRSEndpointInfo Endpoint, string sTechName, string speakerType)
        {
            // The product name has to pass the check for the given tech, then a mode of the right
            // kind must contain speakerType. For SS3D that means Baseline, Surround or 3D; for HPX
            // it means Entertainment, Game or Sports. Any exception gives false, for example an
            // endpoint that isn't an SRSCOMEndpointInfo, where info is null.
            bool isInstalled = false;
            try
            {
                //**********************
                // IsTechinstalled
                //**********************

                RALMEDEX_APO_ControllerLib.SRSCOMEndpointInfo info = Endpoint as RALMEDEX_APO_ControllerLib.SRSCOMEndpointInfo;
                string sProductName = info.config_enum["Product Name"].Value;
                // For HPX the product must contain "RALMEDEX Audio" or "RALMEDEX Headphone-X"; for SS3D it
                // must contain "RALMEDEX Audio" or "RALMEDEX Studio Sound". Any other tech name must pass
                // both checks.
                if (!sTechName.Equals("SS3D"))
                {
                    if (!sProductName.Contains("RALMEDEX Audio") && !sProductName.Contains("RALMEDEX Headphone-X"))
                        return isInstalled;   // Not headphone
                }
                if (!sTechName.Equals("HPX"))
                {
                    if (!sProductName.Contains("RALMEDEX Audio") && !sProductName.Contains("RALMEDEX Studio Sound"))
                        return isInstalled;
                }

                // For SS3D Detection the bass settings must exist in the SS3D Modes only
                // HPX has no need for an exception for detection
                RALMEDEX_APO_ControllerLib.SRSAPOOpModeEnumerator it = info.GetOpModeEnumerator();
                for (RALMEDEX_APO_ControllerLib.SRSOperatingMode Mode = it.Next(); Mode != null; Mode = it.Next())
                {
                    string sModeName = Mode.Name;
                    if (sTechName.Equals("SS3D"))
                    {
                        if (sModeName.Contains("UAPO3-Baseline") || sModeName.Contains("UAPO3-Surround") || sModeName.Contains("UAPO3-3D"))
                        {
                            if (sModeName.Contains(speakerType))
                            {
                                isInstalled = true;
                                break;
                            }
                        }   
                    }
                    else if (sTechName.Equals("HPX"))
                    {
                        if (sModeName.Contains("UAPO3-Entertainment") || sModeName.Contains("UAPO3-Game") || sModeName.Contains("UAPO3-Sports"))
                        {
                            if (sModeName.Contains(speakerType))
                            {
                                isInstalled = true;
                                break; 
                            }
                        }
                    }
                }
                
            }
            catch (System.Exception)
            {}
            return isInstalled;
        }

        /// <summary>
        /// Looks up the control by name among the mode's public controls. The long is narrowed with
        /// (int), so in the default unchecked context a value outside the int range wraps.
        /// </summary>
        private static bool SetOperatingModeValue(RALMEDEX_APO_ControllerLib.SRSOperatingMode op_mode, string uts, Int64 n)
        {
            bool ret = false;
            if (op_mode != null)
            {
                RALMEDEX_APO_ControllerLib.ISRSAPOControlEnumerator2 PublicControlEnumerator =
                    op_mode[RALMEDEX_APO_ControllerLib.SRSAPOControlType.kSRSAPO_Cont_Public] as RALMEDEX_APO_ControllerLib.ISRSAPOControlEnumerator2;
                if (PublicControlEnumerator != null)
                {
                    RALMEDEX_APO_ControllerLib.SRSAPOCOMControl control;
                    // Send a UTS command
                    try
                    {
                        control = PublicControlEnumerator.GetControlFromName(uts);
                    }
                    catch (System.Exception)
                    {
                        return ret;
                    }
                    if (control != null)
                    {
                        control.Value = (int)n;
                        ret = true;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Writes only the content modes (Entertainment, Music, Game, Sports, Communications) of
        /// the current speaker type. Any type other than headphone, external or docking uses
        /// internal stereo. An exception ends the loop silently, and the modes already written stay
        /// written.
        /// </summary>
        public bool SetUTSControlForAllOpModes(string uts, Int64 value)
        {
            bool ret = false;
            string speakerType;

            if (IDeviceType == (int)OutType.otHeadphone)
                speakerType = "UAPO3-Headphone";
            else if (IDeviceType == (int)OutType.otExternal)
                speakerType = "UAPO3-External Stereo";
            else if (IDeviceType == (int)OutType.otDockingStation)
                speakerType = "UAPO3-Docking Station";
            else
                speakerType = "UAPO3-Internal Stereo";

            try
            {
                RALMEDEX_APO_ControllerLib.SRSAPOOpModeEnumerator opme = apoEndpoint.GetOpModeEnumerator();
                RALMEDEX_APO_ControllerLib.SRSOperatingMode opm = opme.Next();
                while (opm != null)
                {
                    // Get operating mode name
                    string sName = opm.Name;

                    // Send a UTS command
                    if (CheckName(sName, speakerType, "UAPO3-Entertainment") ||
                        CheckName(sName, speakerType, "UAPO3-Music") ||
                        CheckName(sName, speakerType, "UAPO3-Game") ||
                        CheckName(sName, speakerType, "UAPO3-Sports") ||
                        CheckName(sName, speakerType, "UAPO3-Communications"))
                    {

                        RALMEDEX_APO_ControllerLib.ISRSAPOControlEnumerator2 PublicControlEnumerator =
                            opm[RALMEDEX_APO_ControllerLib.SRSAPOControlType.kSRSAPO_Cont_Public] as RALMEDEX_APO_ControllerLib.ISRSAPOControlEnumerator2;
                        if (PublicControlEnumerator != null)
                        {
                            RALMEDEX_APO_ControllerLib.SRSAPOCOMControl control = PublicControlEnumerator.GetControlFromName(uts);
                            if (control != null)
                            {
                                control.Value = (int)value;
                                ret = true;
                            }
                        }
                    }

                    opm = opme.Next();
                }
            }
            catch (System.Exception)
            {
            }

            return ret;
        }

        /// <summary>
        /// Same walk as above, but over the Baseline, Surround and 3D modes of the speaker type.
        /// Nothing reports whether any control was found.
        /// </summary>
        public void SetUTSControlForSameSpeakerType(string uts, Int64 value)
        {
            string speakerType;

            if (IDeviceType == (int)OutType.otHeadphone)
                speakerType = "UAPO3-Headphone";
            else if (IDeviceType == (int)OutType.otExternal)
                speakerType = "UAPO3-External Stereo";
            else if (IDeviceType == (int)OutType.otDockingStation)
                speakerType = "UAPO3-Docking Station";
            else
                speakerType = "UAPO3-Internal Stereo";

            try
            {
                RALMEDEX_APO_ControllerLib.SRSAPOOpModeEnumerator opme = apoEndpoint.GetOpModeEnumerator();
                RALMEDEX_APO_ControllerLib.SRSOperatingMode opm = opme.Next();

                while (opm != null)
                {
                    // Get operating mode name
                    string sName = opm.Name;

                    // Send a UTS command
                    if (CheckName(sName, speakerType, "UAPO3-3D") ||
                        CheckName(sName, speakerType, "UAPO3-Surround") ||
                        CheckName(sName, speakerType, "UAPO3-Baseline"))
                    {
                        
                            RALMEDEX_APO_ControllerLib.ISRSAPOControlEnumerator2 PublicControlEnumerator =
                                opm[RALMEDEX_APO_ControllerLib.SRSAPOControlType.kSRSAPO_Cont_Public] as RALMEDEX_APO_ControllerLib.ISRSAPOControlEnumerator2;
                            if (PublicControlEnumerator != null)
                            {
                                RALMEDEX_APO_ControllerLib.SRSAPOCOMControl control = PublicControlEnumerator.GetControlFromName(uts);
                                if (control != null)
                                {
                                    control.Value = (int)value;
                                }
                            }
                        
                    }

                    opm = opme.Next();
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Writes the control into every mode of the endpoint, across all speaker types. The first
        /// exception stops the walk without an error.
        /// </summary>
        public void SetGlobalDSPEnable(string uts, Int64 value)
        {
            try
            {
                RALMEDEX_APO_ControllerLib.SRSAPOOpModeEnumerator opme = apoEndpoint.GetOpModeEnumerator();
                RALMEDEX_APO_ControllerLib.SRSOperatingMode opm = opme.Next();

                while (opm != null)
                {
                    RALMEDEX_APO_ControllerLib.ISRSAPOControlEnumerator2 PublicControlEnumerator =
                            opm[RALMEDEX_APO_ControllerLib.SRSAPOControlType.kSRSAPO_Cont_Public] as RALMEDEX_APO_ControllerLib.ISRSAPOControlEnumerator2;
                    if (PublicControlEnumerator != null)
                    {
                        // Send a UTS command
                        RALMEDEX_APO_ControllerLib.SRSAPOCOMControl control = PublicControlEnumerator.GetControlFromName(uts);
                        if (control != null)
                        {
                            control.Value = (int)value;
                        }
                    }
                    opm = opme.Next();
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Returns false when there is no current mode, no public enumerator, or no control. The
        /// control must also support ISRSAPOControl2, because StrValue is read through that cast.
        /// </summary>
        public bool GetStrUTSControl(string uts, out string str)
        {
            str = "";
            if (apoCurrentOperatingMode == null)
                return false;

            bool ret = false;
            RALMEDEX_APO_ControllerLib.ISRSAPOControlEnumerator2 PublicControlEnumerator =
                apoCurrentOperatingMode[RALMEDEX_APO_ControllerLib.SRSAPOControlType.kSRSAPO_Cont_Public] as
                      RALMEDEX_APO_ControllerLib.ISRSAPOControlEnumerator2;
            if (PublicControlEnumerator != null)
            {
                RALMEDEX_APO_ControllerLib.SRSAPOCOMControl control;
                try
                {
                    control = PublicControlEnumerator.GetControlFromName(uts);
                }
                catch (System.Exception)
                {
                    return ret;
                }

                if (control != null)
                {
                    RALMEDEX_APO_ControllerLib.ISRSAPOControl2 control2 = control as RALMEDEX_APO_ControllerLib.ISRSAPOControl2;
                    str = control2.StrValue;
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns false and 0 when there is no current mode, no public enumerator, a failed name
        /// lookup, or no control.
        /// </summary>
        public bool GetUTSControl(string uts, out Int64 n)
        {
            n = 0;
            if (apoCurrentOperatingMode == null)
                return false;
            
            bool ret = false;
            RALMEDEX_APO_ControllerLib.ISRSAPOControlEnumerator2 PublicControlEnumerator  = 
                apoCurrentOperatingMode[RALMEDEX_APO_ControllerLib.SRSAPOControlType.kSRSAPO_Cont_Public] as 
                RALMEDEX_APO_ControllerLib.ISRSAPOControlEnumerator2;
            if (PublicControlEnumerator != null)
            {
                RALMEDEX_APO_ControllerLib.SRSAPOCOMControl control;
                try
                {
                    control = PublicControlEnumerator.GetControlFromName(uts);
                }
                catch (System.Exception)
                {
                    return ret;
                }

                if (control != null)
                {
                    n = control.Value;
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// The value comes from the endpoint's config, not from the mode, but a current mode is
        /// still required.
        /// </summary>
        public bool GetUTSProperty(out string value)
        {
            if (apoCurrentOperatingMode == null)
            {
                value = "";
                return false;
            }
            value = apoEndpoint.config_enum["Product Name"].Value;


            return true;

        }

        /// <summary>
        /// Get commands report true whatever Get returned, while Put commands pass on Set's result.
        /// Any exception gives false.
        /// </summary>
        public bool ApoCommand(EApoCommand iCommand, int iValue)
        {
            bool ret = false;

            try
            {
                switch (iCommand)
                {
                    case EApoCommand.apoGetParams:
                        ApoPullValues();
                        ret = true;
                        break;
                    case EApoCommand.apoGetEnable:
                        Get(ParamId.RALMEDEX_APO_POWER, apoParams[(int)ParamId.RALMEDEX_APO_POWER]);
                        ret = true;
                        break;
                    case EApoCommand.apoGetOpMode:
                        Get(ParamId.RALMEDEX_APO_OPERATION_MODE, apoParams[(int)ParamId.RALMEDEX_APO_OPERATION_MODE]);
                        ret = true;
                        break;
                    case EApoCommand.apoGetBass:
                        Get(ParamId.RALMEDEX_APO_BASS, apoParams[(int)ParamId.RALMEDEX_APO_BASS]);
                        ret = true;
                        break;
                    case EApoCommand.apoGetClarity:
                        Get(ParamId.RALMEDEX_APO_CLARITY, apoParams[(int)ParamId.RALMEDEX_APO_CLARITY]);
                        ret = true;
                        break;
                    case EApoCommand.apoGetDefinition:
                        Get(ParamId.RALMEDEX_APO_DEFINITION, apoParams[(int)ParamId.RALMEDEX_APO_DEFINITION]);
                        ret = true;
                        break;
                    case EApoCommand.apoGetTruVolume:
                        Get(ParamId.RALMEDEX_APO_EFFECT_VOL, apoParams[(int)ParamId.RALMEDEX_APO_EFFECT_VOL]);
                        ret = true;
                        break;
                    case EApoCommand.apoGetBassBoost:
                        Get(ParamId.RALMEDEX_APO_EFFECT_BASS_BOOST, apoParams[(int)ParamId.RALMEDEX_APO_EFFECT_BASS_BOOST]);
                        ret = true;
                        break;
                    case EApoCommand.apoGetGeq1:
                        Get(ParamId.RALMEDEX_APO_GEQ_0, apoParams[(int)ParamId.RALMEDEX_APO_GEQ_0]);
                        ret = true;
                        break;
                    case EApoCommand.apoGetGeq2:
                        Get(ParamId.RALMEDEX_APO_GEQ_1, apoParams[(int)ParamId.RALMEDEX_APO_GEQ_1]);
                        ret = true;
                        break;
                    case EApoCommand.apoGetGeq3:
                        Get(ParamId.RALMEDEX_APO_GEQ_2, apoParams[(int)ParamId.RALMEDEX_APO_GEQ_2]);
                        ret = true;
                        break;
                    case EApoCommand.apoGetGeq4:
                        Get(ParamId.RALMEDEX_APO_GEQ_3, apoParams[(int)ParamId.RALMEDEX_APO_GEQ_3]);
                        ret = true;
                        break;
                    case EApoCommand.apoGetGeq5:
                        Get(ParamId.RALMEDEX_APO_GEQ_4, apoParams[(int)ParamId.RALMEDEX_APO_GEQ_4]);
                        ret = true;
                        break;
                    case EApoCommand.apoGetHpEq:
                        Get(ParamId.RALMEDEX_APO_HPEQ_ID, apoParams[(int)ParamId.RALMEDEX_APO_HPEQ_ID]);
                        ret = true;
                        break;
                    case EApoCommand.apoGetHpxOnOff:
                        Get(ParamId.RALMEDEX_APO_HPX_ONOFF_ALL_MODES, apoParams[(int)ParamId.RALMEDEX_APO_HPX_ONOFF_ALL_MODES]);
                        ret = true;
                        break;
                    case EApoCommand.apoGetStereoMode:
                        Get(ParamId.RALMEDEX_APO_STEREO_MODE_ID, apoParams[(int)ParamId.RALMEDEX_APO_STEREO_MODE_ID]);
                        ret = true;
                        break;
                    case EApoCommand.apoGetDownmix:
                        Get(ParamId.RALMEDEX_APO_DOWNMIX, apoParams[(int)ParamId.RALMEDEX_APO_DOWNMIX]);
                        ret = true;
                        break;
                    case EApoCommand.apoPutEnable:
                        ret = Set(ParamId.RALMEDEX_APO_POWER, iValue, true);
                        break;
                    case EApoCommand.apoPutSpeakerType:
                        //These commands do not go through the Set mechanism so we needto reset the correct operating mode here.
                        IDeviceType = iValue;
                        SetApoModeFromRegistryKey();
                        switch (iValue)
                        {
                            case (int)OutType.otInternal:
                                ret = Set(ParamId.RALMEDEX_APO_OUT_TYPE, (int)OutType.otInternal, true);
                                break;
                            case (int)OutType.otHeadphone:
                                ret = Set(ParamId.RALMEDEX_APO_OUT_TYPE, (int)OutType.otHeadphone, true);
                                break;
                            case (int)OutType.otExternal:
                                ret = Set(ParamId.RALMEDEX_APO_OUT_TYPE, (int)OutType.otExternal, true);
                                break;
                            case (int)OutType.otDockingStation:
                                ret = Set(ParamId.RALMEDEX_APO_OUT_TYPE, (int)OutType.otDockingStation, true);
                                break;
                        }
                        break;
                    case EApoCommand.apoPutTruVolume:
                        ret = Set(ParamId.RALMEDEX_APO_EFFECT_VOL, iValue, true);
                        break;
                    case EApoCommand.apoPutBassBoost:
                        ret = Set(ParamId.RALMEDEX_APO_EFFECT_BASS_BOOST, iValue, true);
                        break;
                    case EApoCommand.apoPutGeqEnable:
                        ret = Set(ParamId.RALMEDEX_APO_GEQ_ENABLE, iValue, true);
                        break;
                    case EApoCommand.apoPutBass:
                        ret = Set(ParamId.RALMEDEX_APO_BASS, iValue, true);
                        break;
                    case EApoCommand.apoPutClarity:
                        ret = Set(ParamId.RALMEDEX_APO_CLARITY, iValue, true);
                        break;
                    case EApoCommand.apoPutDefinition:
                        ret = Set(ParamId.RALMEDEX_APO_DEFINITION, iValue, true);
                        break;
                    case EApoCommand.apoPutGeq1:
                        ret = Set(ParamId.RALMEDEX_APO_GEQ_0, iValue, true);
                        break;
                    case EApoCommand.apoPutGeq2:
                        ret = Set(ParamId.RALMEDEX_APO_GEQ_1, iValue, true);
                        break;
                    case EApoCommand.apoPutGeq3:
                        ret = Set(ParamId.RALMEDEX_APO_GEQ_2, iValue, true);
                        break;
                    case EApoCommand.apoPutGeq4:
                        ret = Set(ParamId.RALMEDEX_APO_GEQ_3, iValue, true);
                        break;
                    case EApoCommand.apoPutGeq5:
                        ret = Set(ParamId.RALMEDEX_APO_GEQ_4, iValue, true);
                        break;
                    case EApoCommand.apoPutOperationMode:
                        ret = Set(ParamId.RALMEDEX_APO_OPERATION_MODE, iValue, true);
                        break;
                    case EApoCommand.apoPutHpEq:
                        ret = Set(ParamId.RALMEDEX_APO_HPEQ_ID, iValue, true);
                        break;
                    case EApoCommand.apoPutHpEqAllModes:
                        ret = Set(ParamId.RALMEDEX_APO_HPEQ_ID_ALL_MODES, iValue, true);
                        break;
                    case EApoCommand.apoPutHpxOnOffAllModes:
                        ret = Set(ParamId.RALMEDEX_APO_HPX_ONOFF_ALL_MODES, iValue, true);
                        break;
                    case EApoCommand.apoPutStereoMode:
                        ret = Set(ParamId.RALMEDEX_APO_STEREO_MODE_ID, iValue, true);
                        break;
                    case EApoCommand.apoPutDownmix:
                        ret = Set(ParamId.RALMEDEX_APO_DOWNMIX, iValue, true);
                        break;
                    case EApoCommand.apoPutDefault:
                        ret = Set(ParamId.RALMEDEX_APO_DEFAULT, iValue, true);
                        break;
                    case EApoCommand.apoPutAdvLevelsDefault:
                        ret = Set(ParamId.RALMEDEX_APO_ADVLEVEL_DEFUALT, iValue, true);
                        break;
                }
                
            }
            catch (System.Exception)
            {
                return false;
            }
            return ret;
        }

        /// <summary>
        /// This function writes the HPX Active Headphone Setup into the CommonProperty
        /// </summary>
        /// <param name="headset_connected"></param>
        public void SetRegistryHeadsetValue(bool headset_connected)
        {
            // Writes 2 for connected and 0 for disconnected under the endpoint's own registry
            // path. The connected value matches what IsHeadsetConnected treats as connected for
            // its second vendor id, though that method reads a different key. Any failure, such as
            // lacking write access to the key, is swallowed.
            const int RALMEDEXConnect = 2;
            const int RALMEDEXDisconnect = 0;
            try
            {
                if (apoEndpoint != null)
                {
                    using (RegistryKey regkey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(apoEndpoint.RegistryPath))
                    {
                        if (regkey != null)
                        {
                            string keyValue = "{66E88EA2-A239-4e1f-82FF-2F45359AEC94},9";
                            regkey.SetValue(keyValue, (headset_connected ? RALMEDEXConnect : RALMEDEXDisconnect));
                        }
                    }
                }
            }
            catch (System.Exception)
            {}
        }


        private delegate void DispatchDefaultDeviceChangedDelegate(String device_id);
        private delegate void DispatchSpeakerChangeDelegate(int speaker_change);

        public void OnSpeakerConfigurationChanged(bool IsStereo, string device_id)
        {
        }

        public void DefaultDeviceChanged(string device_id)
        {
        }

        public void DeviceStateChanged(string device_id, DeviceSupport.EndpointDeviceState dwNewState)
        {
        }
    }
}
