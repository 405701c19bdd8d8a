/*
 * Tests FenvaZa's RalmedexApoCtrl and RalmedexApoProcessor against the registry that Machine.Reset
 * lays down. Each test gets a new instance: the constructor resets the registry, deletes the
 * settings file and sets both form factors, and Dispose shuts down whatever the test created. Some
 * tests drive a single controller through ApoInit and ApoCommand. Others start the singleton
 * processor, whose startup callback collects C_SetupUI notices. Assertions read the device state
 * back through Machine and the Control helper, and read notices through LastNotice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FenvaZa;
using Microsoft.Win32;
using Xunit;
using static FenvaZa.Constants.PanelId;
using static FenvaZa.RalmedexApoCtrl;
using static FenvaZa.RalmedexApoCtrl.EApoCommand;
using static FenvaZa.RalmedexApoCtrl.ParamId;
using static FenvaZa.RalmedexApoCtrl.RalmedexDeviceEndpointType;

/// <summary>
/// FenvaZa's controller and processor on the stand-in device. Form factors follow FenvaZa's
/// mapping: 1 external speaker, 3 headphone jack; the sample speaker endpoint is the default device.
/// </summary>
public class FenvaZaTests : IDisposable
{
    const string Render = @"SOFTWARE\Microsoft\Windows\CurrentVersion\MMDevices\Audio\Render\";
    const string Surround = "ApoOpMode:UAPO3-Surround/UAPO3-External Stereo";
    /// <summary>
    /// The processor's callback may add notices from its own threads, so every read and write of
    /// this list takes a lock on it.
    /// </summary>
    readonly List<Constants.C_SetupUI> notices = new List<Constants.C_SetupUI>();
    RalmedexApoCtrl ctrl;
    RalmedexApoProcessor proc;

    public FenvaZaTests()
    {
        Machine.Reset();
        ClearSettings();
        Machine.SetFormFactor(Machine.Speaker, 1);
        Machine.SetFormFactor(Machine.Headphone, 3);
    }

    public void Dispose()
    {
        // A test sets either ctrl or proc, so Dispose checks each one for null.
        if (ctrl != null)
            ctrl.DeInit();
        if (proc != null)
        {
            // ShutDownInstance leaves the controllers' notifier threads running.
            foreach (RalmedexDeviceEndpointType type in Enum.GetValues(typeof(RalmedexDeviceEndpointType)))
                proc.GetApoCtrl(type)?.DeInit();
            RalmedexApoProcessor.ShutDownInstance();
        }
        // Deleting the file again keeps stored modes and levels out of later tests, including
        // ApplicationStorageTests, which reads the same file.
        ClearSettings();
    }

    // ApplicationStorage keeps stored op modes and factory levels in one file for the machine.
    public static readonly string SettingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RALMEDEXAudio", "RALMEDEXSettings.xml");

    static void ClearSettings()
    {
        if (File.Exists(SettingsFile))
            File.Delete(SettingsFile);
    }

    // A newer Role:0 than the speaker's makes the headphone endpoint the default device.
    static void HeadphoneIsDefault()
    {
        // Written under the headphone's Render key; the speaker's Role:0 comes from the sample
        // registry.
        Machine.Set(Render + Machine.Headphone, "Role:0", new byte[] { 0xE8, 7, 3, 0, 0, 0, 6, 0, 0, 0, 0, 0, 0, 0, 0, 0 });
    }

    /// <summary>
    /// This subkey holds the Default External and Default Headphone properties and the Product
    /// Name.
    /// </summary>
    static string Config(string guid) { return Machine.ApoPath(guid) + @"\ConfigProperties"; }

    // A control of the endpoint's op mode (the current one by default), as the device keeps it.
    static object Control(string guid, string name, string mode = null)
    {
        mode = mode ?? Machine.OpMode(guid);
        // Searches OpModes subkeys 0 to 31 for the one whose Name matches, then reads the control
        // from its Controls subkey. It returns null if no subkey matches or the control is absent.
        for (int n = 0; n < 32; n++)
        {
            string path = Machine.ApoPath(guid) + @"\OpModes\" + n;
            if ((string)Machine.Get(path, "Name") == mode)
                return Machine.Get(path + @"\Controls", name);
        }
        return null;
    }

    void StartProcessor()
    {
        proc = RalmedexApoProcessor.GetRalmedexApoProcessorInstance();
        proc.App_StartUp(n => { lock (notices) notices.Add(n); });
    }

    bool LastNotice(Constants.PanelId panel, OutType outType)
    {
        lock (notices)
            return notices.Count > 0 && notices[notices.Count - 1].Param_PanelId == panel && notices[notices.Count - 1].Param_OutType == outType;
    }

    [Theory]
    [InlineData(Machine.Speaker, RALMEDEX_APO_ENDPOINT_SPEAKERS, "Default External", "UAPO3-3D", "/UAPO3-External Stereo")]
    [InlineData(Machine.Headphone, RALMEDEX_APO_ENDPOINT_HEADPHONES, "Default Headphone", "UAPO3-Sports", "/UAPO3-Headphone")]
    public void ApoInitTakesTheDefaultEndpointInTheConfiguredModeOfItsFormFactor(string guid, RalmedexDeviceEndpointType type, string property, string kind, string speakerType)
    {
        if (guid == Machine.Headphone)
            HeadphoneIsDefault();
        Machine.Set(Config(guid), property, kind);
        // For the speaker case this gives "ApoOpMode:UAPO3-3D/UAPO3-External Stereo".
        string mode = "ApoOpMode:" + kind + speakerType;
        ctrl = new RalmedexApoCtrl();

        Assert.True(ctrl.ApoInit(type));
        // Registry paths are compared without regard to case.
        Assert.Equal(Machine.ApoPath(guid), ctrl.apoEndpoint.RegistryPath, ignoreCase: true);
        Assert.Equal(mode, Machine.OpMode(guid));
        Assert.Equal(mode, ctrl.GetOpMode());
    }

    [Fact]
    public void ApoInitFailsWithoutAnApoEndpoint()
    {
        // With every APO endpoint removed, ApoInit has nothing to bind to.
        Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\RALMEDEX\APO\Endpoints");
        ctrl = new RalmedexApoCtrl();
        Assert.False(ctrl.ApoInit(RALMEDEX_APO_ENDPOINT_SPEAKERS));
        ctrl.Dispose();
    }

    [Fact]
    public void MissingDefaultPropertiesFallBackToTheBuiltInDefault()
    {
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Config(Machine.Speaker), true))
        {
            // With both properties gone, the controller falls back to UAPO3-Surround, which is
            // checked through DefaultExternal2 and through the mode it writes.
            key.DeleteValue("Default External");
            key.DeleteValue("Default External2");
        }
        ctrl = new RalmedexApoCtrl();

        Assert.True(ctrl.ApoInit(RALMEDEX_APO_ENDPOINT_SPEAKERS));
        Assert.Equal("UAPO3-Surround", ctrl.DefaultExternal2);
        Assert.Equal(Surround, Machine.OpMode(Machine.Speaker));
    }

    [Fact]
    public void ApoCommandPutsReachTheDeviceAndGetsReadThemBack()
    {
        HeadphoneIsDefault();
        ctrl = new RalmedexApoCtrl();
        Assert.True(ctrl.ApoInit(RALMEDEX_APO_ENDPOINT_HEADPHONES));
        const string surround = "ApoOpMode:UAPO3-Surround/UAPO3-Headphone";

        // The operating mode picks the family, and the controller adds the Headphone variant of
        // the endpoint.
        Assert.True(ctrl.ApoCommand(apoPutOperationMode, (int)OperatingMode._eSurround));
        Assert.Equal(surround, Machine.OpMode(Machine.Headphone));
        Assert.Equal((long)OperatingMode._eSurround, Got(apoGetOpMode, RALMEDEX_APO_OPERATION_MODE));
        PutGet(apoPutBassBoost, apoGetBassBoost, RALMEDEX_APO_EFFECT_BASS_BOOST, 1, "SS3D-TBHD Boost Enable");
        PutGet(apoPutBass, apoGetBass, RALMEDEX_APO_BASS, 55, "SS3D-TBHD Level");
        PutGet(apoPutGeq3, apoGetGeq3, RALMEDEX_APO_GEQ_2, -4, "SS3D-GEQ 1kHz Gain");
        PutGet(apoPutHpEq, apoGetHpEq, RALMEDEX_APO_HPEQ_ID, 2, "HPX-Headphone EQ Id");
        PutGet(apoPutStereoMode, apoGetStereoMode, RALMEDEX_APO_STEREO_MODE_ID, 2, "HPX-Stereo Mode");
        // SS3D levels are shared by the SS3D modes of the speaker type.
        Assert.Equal(55, Control(Machine.Headphone, "SS3D-TBHD Level", "ApoOpMode:UAPO3-3D/UAPO3-Headphone"));

        // Headphones power off into their HPX Off mode and back on into the mode they had.
        Assert.True(ctrl.ApoCommand(apoPutEnable, 0));
        Assert.Equal("ApoOpMode:UAPO3-HPX Off/UAPO3-Headphone", Machine.OpMode(Machine.Headphone));
        Assert.Equal(0, Got(apoGetEnable, RALMEDEX_APO_POWER));
        Assert.True(ctrl.ApoCommand(apoPutEnable, 1));
        Assert.Equal(surround, Machine.OpMode(Machine.Headphone));
        Assert.Equal(1, Got(apoGetEnable, RALMEDEX_APO_POWER));
    }

    void PutGet(EApoCommand put, EApoCommand get, ParamId id, int value, string control)
    {
        Assert.True(ctrl.ApoCommand(put, value));
        Assert.Equal(value, Control(Machine.Headphone, control));
        Assert.Equal(value, Got(get, id));
    }

    // What a get command reads from the device into apoParams.
    long Got(EApoCommand get, ParamId id)
    {
        // The slot is seeded with 99, a value no put uses, so a get that writes nothing shows up
        // as a failure.
        ctrl.apoParams[(int)id] = 99;
        // The return value is ignored; only the slot the get fills matters.
        ctrl.ApoCommand(get, 0);
        return ctrl.apoParams[(int)id];
    }

    [Theory]
    [InlineData(false, RALMEDEX_APO3_GUI_PANEL_SPEAKERS, OutType.otExternal)]
    [InlineData(true, RALMEDEX_APO3_GUI_PANEL_HEADPHONES, OutType.otCount)]
    public void AppStartUpShowsThePanelOfTheDefaultEndpoint(bool headphone, Constants.PanelId panel, OutType outType)
    {
        if (headphone)
        {
            HeadphoneIsDefault();
            // Headphone-X without SS3D on the headphone modes: IsTechInstalledOnEndPoint goes by
            // this product name.
            Machine.Set(Config(Machine.Headphone), "Product Name", "RALMEDEX Headphone-X (Win 8.1)");
        }
        StartProcessor();

        // Startup sends exactly one panel notice.
        Assert.Single(notices);
        Assert.True(LastNotice(panel, outType));
    }

    [Fact]
    public void FormFactorChangeInTheRegistryRedecidesThePanel()
    {
        HeadphoneIsDefault();
        StartProcessor();
        // Even with the headphone as default, a jack form factor 3 gives the speakers panel with
        // otHeadphone.
        Assert.True(LastNotice(RALMEDEX_APO3_GUI_PANEL_SPEAKERS, OutType.otHeadphone));

        // A form factor that maps to no output type blocks no later change.
        Machine.SetFormFactor(Machine.Headphone, 10);
        // Gives the watcher time to handle form factor 10 before the next change arrives.
        System.Threading.Thread.Sleep(1000);
        // External speakers plugged into the headphone jack.
        Machine.SetFormFactor(Machine.Headphone, 1);

        // The panel change comes from the processor's thread, so the test polls for it.
        Assert.True(Machine.Eventually(() => LastNotice(RALMEDEX_APO3_GUI_PANEL_SPEAKERS, OutType.otExternal)));
        Assert.Equal(Surround, Machine.OpMode(Machine.Headphone));
    }

    [Fact]
    public void PowerOnRalmedexTurnsTheDefaultEndpointBackOn()
    {
        StartProcessor();
        RalmedexApoCtrl speaker = proc.GetApoCtrl(RALMEDEX_APO_ENDPOINT_SPEAKERS);
        speaker.ApoCommand(apoPutEnable, 0);
        // Powering a speaker off moves it to the Off mode of its own speaker type.
        Assert.Equal("ApoOpMode:UAPO3-Off/UAPO3-External Stereo", Machine.OpMode(Machine.Speaker));

        proc.PowerOnRALMEDEX();

        // PowerOnRALMEDEX restores the default Surround mode, sets BPowerOn, and sends the
        // speakers panel again.
        Assert.Equal(Surround, Machine.OpMode(Machine.Speaker));
        Assert.True(speaker.BPowerOn);
        Assert.True(LastNotice(RALMEDEX_APO3_GUI_PANEL_SPEAKERS, OutType.otExternal));
    }

    [Fact]
    public void RestoreApoPutsBackTheDefaultModeAndFactoryLevels()
    {
        StartProcessor();
        RalmedexApoCtrl speaker = proc.GetApoCtrl(RALMEDEX_APO_ENDPOINT_SPEAKERS);
        speaker.ApoCommand(apoPutOperationMode, (int)OperatingMode._eThreeDee);
        speaker.ApoCommand(apoPutBass, 10);

        // RestoreApo brings back Surround and a factory bass level of 40, replacing the 3D mode
        // and the level of 10. It sends one notice, which follows the one from startup, so there
        // are two in all.
        proc.RestoreApo();

        Assert.Equal(Surround, Machine.OpMode(Machine.Speaker));
        Assert.Equal(40, Control(Machine.Speaker, "SS3D-TBHD Level"));
        Assert.Equal(2, notices.Count);
    }
}
