/*
 * Drives Service1 through a subclass that exposes its protected OnStart and OnStop, against the
 * registry that Machine.Reset lays down afresh for each test. A test writes form factor, docking
 * or stored-mode values, starts the service, and reads back the OpMode under the endpoint's APO
 * path and the modes kept under AppKey. Start applies modes before it returns, so its effects are
 * asserted at once. Later changes are made by the service's threads, so the tests poll with
 * Machine.Eventually, or sleep for a fixed time when they expect nothing to change.
 */
using System.Threading;
using cynora;
using Xunit;

/// <summary>
/// The service's jobs on the sample machine, driven as ServiceBase drives Service1 (OnStart, its
/// notifier and watcher threads, OnStop) and seen in the registry the device keeps.
/// </summary>
public class CynoraTests
{
    /// <summary>
    /// The service keeps an endpoint's last mode here, under names such as Internal and External,
    /// and it reads a stored mode back in place of the default.
    /// </summary>
    const string AppKey = @"Software\PrilaLio\APO\APO GUI";
    /// <summary>
    /// The speaker's op mode in the sample registry, which a stopped service must leave as it is.
    /// </summary>
    const string InternalSurround = "ApoOpMode:UAPO3-Surround/UAPO3-Internal Stereo";
    const string ExternalSurround = "ApoOpMode:UAPO3-Surround/UAPO3-External Stereo";

    /// <summary>Starts and stops the service as the service control manager would.</summary>
    class Service : Service1
    {
        /// <summary>
        /// Passes an empty argument array, as a service started with no parameters would get.
        /// </summary>
        public void Start() { OnStart(new string[0]); }
        public void End() { OnStop(); }
    }

    [Fact]
    public void StartEnablesDspAndAppliesEachEndpointsFormFactor()
    {
        Machine.Reset();
        Machine.SetFormFactor(Machine.Speaker, 3); // EXTERNAL_SPEAKER; nothing stored yet
        var service = new Service();
        try
        {
            // No polling here, because OnStart writes the modes and EndpointConfig before it
            // returns.
            service.Start();
            Assert.Equal(ExternalSurround, Machine.OpMode(Machine.Speaker));
            Assert.Equal("ApoOpMode:UAPO3-Surround/UAPO3-Headphone", Machine.OpMode(Machine.Headphone));
            Assert.Equal(1, Machine.Get(Machine.ApoPath(Machine.Speaker), "EndpointConfig"));
            Assert.Equal(1, Machine.Get(Machine.ApoPath(Machine.Headphone), "EndpointConfig"));
        }
        finally
        {
            // Stopping in finally ends the threads even when an assertion fails, so they cannot
            // write into the next test's freshly reset registry.
            service.End();
        }
    }

    [Fact]
    public void FormFactorChangeStoresCurrentModeAndSwitches()
    {
        Machine.Reset();
        var service = new Service();
        try
        {
            service.Start();
            // This writes the current mode straight to the device, so the service has to read it
            // from there before it switches.
            Machine.Set(Machine.ApoPath(Machine.Speaker), "OpMode", "ApoOpMode:UAPO3-3D/UAPO3-Internal Stereo");
            Machine.SetFormFactor(Machine.Speaker, 3);
            // The notifier thread reacts to the form factor change asynchronously, so the test
            // polls for the switch to external.
            Assert.True(Machine.Eventually(() => Machine.OpMode(Machine.Speaker) == ExternalSurround));
            Assert.Equal("ApoOpMode:UAPO3-3D/UAPO3-Internal Stereo", Machine.Get(AppKey, "Internal"));
        }
        finally
        {
            service.End();
        }
    }

    [Fact]
    public void DockingChangeSwitchesVariantUnlessHeadsetConnected()
    {
        Machine.Reset();
        // Unknown form factors: the start pass stores and switches nothing, only the watcher acts.
        Machine.SetFormFactor(Machine.Speaker, 10);
        Machine.SetFormFactor(Machine.Headphone, 10);
        var service = new Service();
        try
        {
            service.Start();
            // Nothing stored: the default family.
            Machine.SetDocking(Machine.Speaker, 1);
            Assert.True(Machine.Eventually(() => Machine.OpMode(Machine.Speaker) == "ApoOpMode:UAPO3-Surround/UAPO3-Docking Station"));
            // The family of the internal mode the GUI stored.
            Machine.Set(AppKey, "Internal", "ApoOpMode:UAPO3-3D/UAPO3-Internal Stereo");
            // Undocking gives the Internal Stereo variant of the 3D family that was stored.
            Machine.SetDocking(Machine.Speaker, 0);
            Assert.True(Machine.Eventually(() => Machine.OpMode(Machine.Speaker) == "ApoOpMode:UAPO3-3D/UAPO3-Internal Stereo"));
            // A headset on any endpoint keeps every mode.
            Machine.Set(Machine.ApoPath(Machine.Headphone), "HeadsetConnected", 1);
            Machine.SetDocking(Machine.Speaker, 1);
            // A fixed wait, because the test expects no change, and there is nothing to poll for.
            Thread.Sleep(1000);
            Assert.Equal("ApoOpMode:UAPO3-3D/UAPO3-Internal Stereo", Machine.OpMode(Machine.Speaker));
        }
        finally
        {
            service.End();
        }
    }

    [Fact]
    public void StopEndsNotifiersAndWatcher()
    {
        Machine.Reset();
        var service = new Service();
        try
        {
            service.Start();
        }
        finally
        {
            service.End();
        }
        // These changes come after OnStop, so any mode change would mean a thread had outlived the
        // service.
        Machine.SetFormFactor(Machine.Speaker, 3);
        Machine.SetDocking(Machine.Speaker, 1);
        Thread.Sleep(1000);
        Assert.Equal(InternalSurround, Machine.OpMode(Machine.Speaker));
    }

    [Fact]
    public void StoredModeWinsOverDefaultAndUnknownFormFactorLeavesMode()
    {
        Machine.Reset();
        Machine.Set(AppKey, "External", "ApoOpMode:UAPO3-Game/UAPO3-External Stereo");
        Machine.SetFormFactor(Machine.Speaker, 3);
        Machine.SetFormFactor(Machine.Headphone, 10);
        var service = new Service();
        try
        {
            service.Start();
            Assert.Equal("ApoOpMode:UAPO3-Game/UAPO3-External Stereo", Machine.OpMode(Machine.Speaker));
            // Form factor 10 leaves the headphone with the Entertainment mode it has in the sample
            // registry.
            Assert.Equal("ApoOpMode:UAPO3-Entertainment/UAPO3-Headphone", Machine.OpMode(Machine.Headphone));
            // The start pass stores no Headphones entry for an endpoint it does not switch.
            Assert.Null(Machine.Get(AppKey, "Headphones"));
        }
        finally
        {
            service.End();
        }
    }
}
