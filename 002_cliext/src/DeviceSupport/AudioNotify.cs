using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32;

namespace DeviceSupport
{
    /// <summary>
    /// Watches the audio endpoint data on its own thread while it lives and reports changes to a
    /// NotificationCallback. It polls the registry and compares with what it saw last, so only
    /// changes are reported. With a null callback or a null endpoint it only answers queries.
    /// </summary>
    public class AudioNotify : IDisposable
    {
        private const int PollInterval = 200;

        private readonly AudioSupport support = new AudioSupport();
        private readonly NotificationCallback callback;
        private readonly object sync = new object();
        private volatile bool stopped;
        private Thread thread;

        // What was seen last: per render device its state and speaker mask, the default device,
        // the form factor of the watched endpoint.
        private Dictionary<string, int[]> devices;
        private string defaultGuid;
        private FormFactor formFactor;

        /// <summary>
        /// The endpoint given to the constructor; SpeakerTypeChangedInRegistry reports it as reg_path.
        /// </summary>
        public string RegistryPath { get; private set; }

        /// <summary>
        /// endpoint: an APO RegistryPath, a "{guid}", "" (no endpoint of its own) or null (queries only).
        /// reportEvents: report device events (default device, added, state, speaker configuration) of
        /// all render devices, and form factor changes of the endpoint (SpeakerTypeChangedInRegistry),
        /// which the GUI's watcher (longLived false) handles too. longLived: a long-lived per-endpoint
        /// watcher (the service, the controllers) rather than a temporary one; it asks for no other events.
        /// </summary>
        public AudioNotify(NotificationCallback cb, string endpoint, bool reportEvents, bool longLived)
        {
            callback = cb;
            RegistryPath = endpoint;
            if (cb == null || endpoint == null || !reportEvents)
                return;

            devices = ReadDevices();
            defaultGuid = AudioSupport.DefaultRenderGuid();
            formFactor = support.GetEndpointFormFactorFromApoEpRegPath(endpoint);
            thread = new Thread(Watch);
            thread.IsBackground = true;
            thread.Name = "AudioNotify";
            thread.Start();
        }

        /// <summary>
        /// Stops the watching thread and waits for it to end.
        /// </summary>
        public void Dispose()
        {
            lock (sync)
            {
                stopped = true;
                Monitor.PulseAll(sync);
            }
            Thread watcher = thread;
            thread = null;
            if (watcher != null && watcher != Thread.CurrentThread)
                watcher.Join();
            support.Dispose();
        }

        /// <summary>
        /// Makes sure the APO endpoint has its ConfigProperties key, where its config properties are
        /// kept. Does nothing when the endpoint is not an existing APO endpoint key.
        /// </summary>
        public void SetupConfigFiles()
        {
            if (string.IsNullOrEmpty(RegistryPath))
                return;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryPath, true))
            {
                if (key != null)
                    key.CreateSubKey("ConfigProperties").Close();
            }
        }

        /// <summary>
        /// Same as GetEndpointFormFactorFromApoEpRegPath.
        /// </summary>
        public FormFactor GetEndpointFormFactor(string apoRegPath)
        {
            return support.GetEndpointFormFactorFromApoEpRegPath(apoRegPath);
        }

        /// <summary>
        /// The stored Windows form factor of the endpoint; Unknown_FormFactor when none is stored.
        /// </summary>
        public FormFactor GetEndpointFormFactorFromApoEpRegPath(string apoRegPath)
        {
            return support.GetEndpointFormFactorFromApoEpRegPath(apoRegPath);
        }

        /// <summary>
        /// True when the endpoint (a trailing "{guid}", an APO path or an endpoint GUID) is the default render device.
        /// </summary>
        public bool IsDefaultEndpoint(string id)
        {
            return support.IsDefaultEndpoint(id);
        }

        /// <summary>
        /// The MMDevice id "{0.0.0.00000000}.{guid}" behind an APO endpoint, or null when there is none.
        /// </summary>
        public string GetMMDevieIDFromApoEndpoint(string apoRegPath)
        {
            return support.GetMMDevieIDFromApoEndpoint(apoRegPath);
        }

        /// <summary>
        /// True when the endpoint has at most two physical speakers (stereo), false for surround.
        /// </summary>
        public bool IsStereoSpeakerConfiguration(string apoRegPath)
        {
            return IsStereo(AudioSupport.ReadInt(apoRegPath, "Properties", AudioSupport.SpeakersValue) ?? 0);
        }

        /// <summary>
        /// The DEVICE_STATE_* of the device behind an APO endpoint.
        /// </summary>
        public EndpointDeviceState GetDeviceStatus(string apoRegPath)
        {
            return support.GetDeviceStatus(apoRegPath);
        }

        private static bool IsStereo(int mask)
        {
            int channels = 0;
            for (; mask != 0; mask &= mask - 1)
                channels++;
            return channels <= 2;
        }

        private Dictionary<string, int[]> ReadDevices()
        {
            Dictionary<string, int[]> seen = new Dictionary<string, int[]>();
            foreach (string guid in AudioSupport.RenderGuids())
            {
                seen[guid] = new int[] {
                    (int)support.GetDeviceStatus(guid),
                    AudioSupport.ReadInt(guid, "Properties", AudioSupport.SpeakersValue) ?? 0 };
            }
            return seen;
        }

        private void Watch()
        {
            while (true)
            {
                lock (sync)
                {
                    if (!stopped)
                        Monitor.Wait(sync, PollInterval);
                    if (stopped)
                        return;
                }
                try
                {
                    Poll();
                }
                catch (Exception)
                {
                    // A key removed while it is read, or a callback that throws: the next poll goes on.
                }
            }
        }

        private void Poll()
        {
            List<Action> events = new List<Action>();
            Dictionary<string, int[]> now = ReadDevices();
            foreach (KeyValuePair<string, int[]> device in now)
            {
                string id = AudioSupport.RenderIdPrefix + device.Key;
                int[] values = device.Value;
                int[] before;
                if (!devices.TryGetValue(device.Key, out before))
                {
                    events.Add(() => callback.DeviceAdded(id));
                    continue;
                }
                if (values[0] != before[0])
                    events.Add(() => callback.DeviceStateChanged(id, (EndpointDeviceState)values[0]));
                if (values[1] != before[1])
                    events.Add(() => callback.OnSpeakerConfigurationChanged(IsStereo(values[1]), id));
            }
            devices = now;

            string nowDefault = AudioSupport.DefaultRenderGuid();
            if (nowDefault != null && nowDefault != defaultGuid)
                events.Add(() => callback.DefaultDeviceChanged(AudioSupport.RenderIdPrefix + nowDefault));
            defaultGuid = nowDefault;

            FormFactor nowFormFactor = support.GetEndpointFormFactorFromApoEpRegPath(RegistryPath);
            if (nowFormFactor != formFactor)
                events.Add(() => callback.SpeakerTypeChangedInRegistry(RegistryPath, nowFormFactor));
            formFactor = nowFormFactor;

            foreach (Action raise in events)
            {
                if (stopped)
                    return;
                raise();
            }
        }
    }
}
