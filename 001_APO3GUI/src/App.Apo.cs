using System;

using MelveVel;

namespace APO3GUI
{
    /// <summary>
    /// The APO parameters: apoParams is the cache, the current operating mode and its public
    /// controls are the device.
    /// </summary>
    public sealed partial class App
    {
        /// <summary>
        /// Name of the public control that holds a parameter, or null when it has none. The Win 8.1
        /// products prefix the enable controls with "MFX:" unless the Intel DSP module runs them.
        /// </summary>
        private string ControlName(ParamId id)
        {
            string mfx = (bWin81 && !bIntelGui) ? "MFX:" : "";
            string Name = null;
            switch (id)
            {
                case ParamId.PS2_EFFECT_VOL: Name = mfx + "SS3D-TVolHD Enable"; break;
                case ParamId.PS2_EFFECT_BASS_BOOST: Name = "SS3D-TBHD Boost Enable"; break;
                case ParamId.PS2_BASS: Name = "SS3D-TBHD Level"; break;
                case ParamId.PS2_DEFINITION: Name = "SS3D-Definition Level"; break;
                case ParamId.PS2_CLARITY: Name = "SS3D-DC Level"; break;
                case ParamId.PS2_GEQ_0: Name = "SS3D-GEQ 100Hz Gain"; break;
                case ParamId.PS2_GEQ_1: Name = "SS3D-GEQ 300Hz Gain"; break;
                case ParamId.PS2_GEQ_2: Name = "SS3D-GEQ 1kHz Gain"; break;
                case ParamId.PS2_GEQ_3: Name = "SS3D-GEQ 3kHz Gain"; break;
                case ParamId.PS2_GEQ_4: Name = "SS3D-GEQ 10kHz Gain"; break;
                case ParamId.PS2_GEQ_ENABLE: Name = mfx + "SS3D-GEQ Enable"; break;
            }
            return Name;
        }

        /// <summary>
        /// Refreshes apoParams[id] from the current operating mode: power, effects and output type
        /// from its name and APO enable, the rest from its controls. nVal is the caller's copy and
        /// is not written back. Device errors are swallowed and leave the cached value.
        /// </summary>
        public bool Get(ParamId id, long nVal)
        {
            bool bRetval = false;
            try
            {
                string op_mode_name = GetOpMode();
                switch (id)
                {
                    case ParamId.PS2_POWER:
                        // Speakers are off in an Off mode, headphones when their APO is disabled.
                        nVal = (apoCurrentOperatingMode.APOEnable != 0 && op_mode_name.IndexOf("UAPO3-Off", StringComparison.OrdinalIgnoreCase) == -1) ? 1 : 0;
                        bRetval = true;
                        break;
                    case ParamId.PS2_EFFECT_SURR:
                        nVal = (op_mode_name.IndexOf("UAPO3-Surround") != -1) ? 1 : 0;
                        bRetval = true;
                        break;
                    case ParamId.PS2_EFFECT_3D:
                        nVal = (op_mode_name.IndexOf("UAPO3-3D") != -1) ? 1 : 0;
                        bRetval = true;
                        break;
                    case ParamId.PS2_EFFECT_OFF:
                        nVal = (op_mode_name.IndexOf("UAPO3-Off", StringComparison.OrdinalIgnoreCase) != -1) ? 1 : 0;
                        bRetval = true;
                        break;
                    case ParamId.PS2_OUT_TYPE:
                        // The OutType numbering; a name of no known speaker leaves the cache.
                        bRetval = true;
                        if (op_mode_name.IndexOf("UAPO3-Internal Stereo") != -1)
                            nVal = (int)OutType.otInternal;
                        else if (op_mode_name.IndexOf("UAPO3-Headphone", StringComparison.OrdinalIgnoreCase) != -1)
                            nVal = (int)OutType.otHeadpone;
                        else if (op_mode_name.IndexOf("UAPO3-External") != -1)
                            nVal = (int)OutType.otExternal;
                        else if (op_mode_name.IndexOf("UAPO3-Docking Station") != -1)
                            nVal = (int)OutType.otDockingStation;
                        else
                            bRetval = false;
                        break;
                    case ParamId.PS2_DEFAULT:
                        nVal = 0;
                        bRetval = true;
                        break;
                    default:
                        // Parameters without a control (voice, microphone, bands 6-10) keep their
                        // cached value.
                        string uts = ControlName(id);
                        if (uts != null)
                            bRetval = GetUTSControl(uts, out nVal);
                        break;
                }
                if (bRetval)
                    apoParams[(int)id] = nVal;
            }
            catch (Exception)
            {
                bRetval = false;
            }
            return bRetval;
        }

        /// <summary>
        /// Stores value in apoParams and, when bApply is set, applies it to the device. Power and
        /// effects switch the operating mode; the output type takes the mode the staged effect
        /// flags name; controls are written to every effect mode of the current speaker type.
        /// </summary>
        public bool Set(ParamId id, int value, bool bApply)
        {
            apoParams[(int)id] = value;
            if (!bApply)
                return true;

            bool bRetval = true;
            switch (id)
            {
                case ParamId.PS2_POWER:
                    SetPower(value != 0);
                    break;
                case ParamId.PS2_EFFECT_SURR:
                case ParamId.PS2_EFFECT_3D:
                    // 3D and Surround exclude each other. The callers store their choice in the
                    // registry themselves, so it is not stored here.
                    if (value != 0)
                        apoParams[(int)(id == ParamId.PS2_EFFECT_3D ? ParamId.PS2_EFFECT_SURR : ParamId.PS2_EFFECT_3D)] = 0;
                    UpdateOpMode(false);
                    break;
                case ParamId.PS2_OUT_TYPE:
                    // iDeviceType is already the new type and the effect flags are staged for it.
                    UpdateOpMode(true);
                    break;
                case ParamId.PS2_DEFAULT:
                    SetCurrentSpeakerDefaults();
                    break;
                default:
                    string uts = ControlName(id);
                    if (uts != null)
                        SetUTSControlForSameSpeakerType(uts, value);
                    else
                        bRetval = false;
                    break;
            }
            return bRetval;
        }

        /// <summary>
        /// Headphones are switched by the APO enable of their mode. Speakers keep the APO enabled
        /// and are switched off by their Off mode, and on again to the mode used before it, or to
        /// the configured default when that mode is not one of theirs.
        /// </summary>
        private void SetPower(bool bOn)
        {
            if (iDeviceType == (int)OutType.otHeadpone)
            {
                apoCurrentOperatingMode.APOEnable = bOn ? 1 : 0;
            }
            else if (!bOn)
            {
                apoParams[(int)ParamId.PS2_EFFECT_SURR] = 0; apoParams[(int)ParamId.PS2_EFFECT_3D] = 0; apoParams[(int)ParamId.PS2_EFFECT_OFF] = 1;
                UpdateOpMode(true);
                // Without an Off mode the speakers are switched off by the APO enable instead.
                apoCurrentOperatingMode.APOEnable = (GetOpMode().IndexOf("UAPO3-Off", StringComparison.OrdinalIgnoreCase) != -1) ? 1 : 0;
            }
            else
            {
                apoParams[(int)ParamId.PS2_EFFECT_OFF] = 0;
                if (GetOpMode().IndexOf("UAPO3-Off", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    if (apoPrevOperatingMode != null && apoPrevOperatingMode.Name.IndexOf(SpeakerUAPOString) != -1 &&
                        apoPrevOperatingMode.Name.IndexOf("UAPO3-Off", StringComparison.OrdinalIgnoreCase) == -1)
                    {
                        SelectOpMode(apoPrevOperatingMode, true);
                    }
                    else
                    {
                        OutType out_type = CurrentOutputType;
                        apoParams[(int)ParamId.PS2_EFFECT_3D] = Is3DDefaultOn(out_type) ? 1 : 0;
                        apoParams[(int)ParamId.PS2_EFFECT_SURR] = IsSurroundDefaultOn(out_type) ? 1 : 0;
                        UpdateOpMode(true);
                    }
                }
                apoCurrentOperatingMode.APOEnable = 1;
            }

            // App_Startup treats a disabled process as off, so switching on enables it everywhere.
            if (bOn)
                SetGlobalDSPEnable("SS3D-Process Enable", 1);
        }

        /// <summary>
        /// Switches the endpoint to the mode that the staged effect flags name for the current
        /// speaker type: Off, else 3D, else Surround, else Baseline. Without such a mode the
        /// current one stays. bStore also keeps the mode in the registry for the speaker type.
        /// </summary>
        public void UpdateOpMode(bool bStore)
        {
            string effect = "UAPO3-Baseline";
            if (IsOff)
                effect = "UAPO3-Off";
            else if (Is3D)
                effect = "UAPO3-3D";
            else if (IsSurround)
                effect = "UAPO3-Surround";

            SRSOperatingMode op_mode = FindOpMode(effect);
            if (op_mode == null)
                return;
            SelectOpMode(op_mode, bStore);

            // Internal and external remember their last effect (a ParamId, 0 for Baseline) for the
            // return from headphones in apoCommand.
            if (!IsOff && (iDeviceType == (int)OutType.otInternal || iDeviceType == (int)OutType.otExternal))
            {
                int last = Is3D ? (int)ParamId.PS2_EFFECT_3D : (IsSurround ? (int)ParamId.PS2_EFFECT_SURR : 0);
                if (iDeviceType == (int)OutType.otInternal)
                    LastOpModeInt = last;
                else
                    LastOpModeExt = last;
                SetLastModeRegistryKey(LastOpModeInt, LastOpModeExt);
            }
        }

        /// <summary>
        /// The mode named "ApoOpMode:effect/speaker" for the current speaker type, with the speaker
        /// names of SetOperatingModeReferences; null when there is none.
        /// </summary>
        private SRSOperatingMode FindOpMode(string effect)
        {
            string epo = "";
            switch (iDeviceType)
            {
                case (int)OutType.otInternal: epo = "UAPO3-Internal Stereo"; break;
                case (int)OutType.otHeadpone: epo = HeadphoneString; break;
                case (int)OutType.otExternal: epo = "UAPO3-External Stereo"; break;
                case (int)OutType.otDockingStation: epo = "UAPO3-Docking Station"; break;
            }
            string name = "ApoOpMode:" + effect + "/" + epo;

            SRSAPOOpModeEnumerator opModeEnumerator = apoEndpoint.GetOpModeEnumerator();
            SRSOperatingMode op_mode = opModeEnumerator.Next();
            while (op_mode != null && op_mode.Name != name)
            {
                op_mode = opModeEnumerator.Next();
            }
            return op_mode;
        }

        /// <summary>
        /// Makes op_mode current. The mode left passes on its APO enable, so a change of effect or
        /// output keeps the power state, and becomes the previous mode (unless it is the same).
        /// </summary>
        private void SelectOpMode(SRSOperatingMode op_mode, bool bStore)
        {
            if (apoCurrentOperatingMode != null && apoCurrentOperatingMode.Name != op_mode.Name)
            {
                op_mode.APOEnable = apoCurrentOperatingMode.APOEnable;
                apoPrevOperatingMode = apoCurrentOperatingMode;
            }
            apoCurrentOperatingMode = op_mode;
            apoEndpoint.OpMode = op_mode;
            if (bStore)
                SetApoRegistryKey(op_mode.Name);
        }

        /// <summary>
        /// Defaults of the parameters that have a control: toggles off, equalizer bands flat,
        /// levels at the middle of their 0..100 sliders, the equalizer enabled as EnableEQ says.
        /// </summary>
        private int DefaultValue(ParamId id)
        {
            int value = 0;
            switch (id)
            {
                case ParamId.PS2_BASS:
                case ParamId.PS2_DEFINITION:
                case ParamId.PS2_CLARITY:
                    value = 50;
                    break;
                case ParamId.PS2_GEQ_ENABLE:
                    value = IsGEQEnable() ? 1 : 0;
                    break;
            }
            return value;
        }

        /// <summary>
        /// Puts the defaults in apoParams and in every effect mode of the current speaker type.
        /// </summary>
        public void SetCurrentSpeakerDefaults()
        {
            for (int i = 0; i < (int)ParamId.PS2_COUNT; i++)
            {
                if (ControlName((ParamId)i) != null)
                    Set((ParamId)i, DefaultValue((ParamId)i), true);
            }
        }

        /// <summary>
        /// Puts the defaults in apoParams and in every operating mode of the endpoint, and forgets
        /// the last speaker modes, so the default modes that Reset all stores are the ones used.
        /// </summary>
        public void SetAllDefaults()
        {
            for (int i = 0; i < (int)ParamId.PS2_COUNT; i++)
            {
                string uts = ControlName((ParamId)i);
                if (uts != null)
                {
                    Set((ParamId)i, DefaultValue((ParamId)i), false);
                    SetGlobalDSPEnable(uts, DefaultValue((ParamId)i));
                }
            }
            LastOpModeInt = 0;
            LastOpModeExt = 0;
            SetLastModeRegistryKey(LastOpModeInt, LastOpModeExt);
        }

        /// <summary>
        /// Runs on the UI thread for DefaultDeviceChanged. The ids are compared by their last
        /// "{...}" part, as apoGetEndpoint does; only the APO endpoint refreshes the panels.
        /// </summary>
        private void ChangeDefaultDevice(string device_id)
        {
            int index = device_id.LastIndexOf('{');
            string guid_temp = (index != -1) ? device_id.Substring(index) : device_id;
            if (apoEndpoint.RegistryPath.EndsWith(guid_temp, StringComparison.OrdinalIgnoreCase))
            {
                apoPullValues();
                basicPanel.SetUI();
                advancedPanel.SetUI();
            }
        }
    }
}
