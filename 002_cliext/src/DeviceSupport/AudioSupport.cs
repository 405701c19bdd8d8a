using System;
using Microsoft.Win32;

namespace DeviceSupport
{
    /// <summary>
    /// Queries on the audio render endpoints (HKLM MMDevices\Audio\Render, where Windows keeps them)
    /// and on the APO endpoints (one key each under SOFTWARE\RALMEDEX\APO\Endpoints). An endpoint may
    /// be named by an APO RegistryPath, an MMDevice id or a "{guid}": the text from its last '{' on
    /// is the render endpoint GUID. GUIDs compare case-insensitively.
    /// </summary>
    public class AudioSupport : IDisposable
    {
        internal const string RenderRoot = @"SOFTWARE\Microsoft\Windows\CurrentVersion\MMDevices\Audio\Render";
        internal const string ApoRoot = @"SOFTWARE\RALMEDEX\APO\Endpoints";
        internal const string RenderIdPrefix = "{0.0.0.00000000}.";
        internal const string FormFactorValue = "{1da5d803-d492-4edd-8c23-e0c0ffee7f0e},0";
        internal const string SpeakersValue = "{1da5d803-d492-4edd-8c23-e0c0ffee7f0e},3";
        private const string InstanceIdValue = "{b3f8fa53-0004-438e-9003-51a46e139bfc},2";

        // Mono keeps one handler per key for all the handles open on it in a process, and closing
        // one handle drops it for the others, which then read nothing. The notifier threads and their
        // callers read the same keys, so every open-read-close of a key here holds this lock.
        private static readonly object Sync = new object();

        /// <summary>
        /// Holds nothing open: every query opens and closes its own keys.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// The render endpoint GUID "{guid}" behind an APO endpoint, or "" when there is none.
        /// </summary>
        public string GetEndpointGuidFromAPOEndpoint(string apoRegPath)
        {
            string guid = RenderGuid(apoRegPath);
            return guid ?? "";
        }

        /// <summary>
        /// The MMDevice id "{0.0.0.00000000}.{guid}" behind an APO endpoint, or null when there is none.
        /// </summary>
        public string GetMMDevieIDFromApoEndpoint(string apoRegPath)
        {
            string guid = RenderGuid(apoRegPath);
            return guid == null ? null : RenderIdPrefix + guid;
        }

        /// <summary>
        /// The stored Windows form factor of the endpoint; Unknown_FormFactor when none is stored.
        /// </summary>
        public FormFactor GetEndpointFormFactorFromApoEpRegPath(string apoRegPath)
        {
            int? value = ReadInt(apoRegPath, "Properties", FormFactorValue);
            return value.HasValue ? (FormFactor)value.Value : FormFactor.Unknown_FormFactor;
        }

        /// <summary>
        /// True when the device instance id of the endpoint names the vendor (e.g. "VEN_111D").
        /// </summary>
        public bool IsVendorID(string apoRegPath, string vendor)
        {
            string instanceId = null;
            lock (Sync)
            using (RegistryKey key = OpenRender(apoRegPath, "Properties"))
            {
                if (key != null)
                    instanceId = key.GetValue(InstanceIdValue) as string;
            }
            return instanceId != null && instanceId.IndexOf(vendor, StringComparison.OrdinalIgnoreCase) != -1;
        }

        /// <summary>
        /// True when the MMDevice is on a Realtek codec (VEN_10EC); false for null or "".
        /// </summary>
        public bool IsRTKCodec(string mmDeviceId)
        {
            return IsVendorID(mmDeviceId, "VEN_10EC");
        }

        /// <summary>
        /// True when an APO endpoint exists for the device named by the trailing "{guid}".
        /// </summary>
        public bool IsAPOInstalledonMMDevice(string guidTail)
        {
            string guid = EndpointGuid(guidTail);
            foreach (string name in ApoEndpointNames())
            {
                if (string.Equals(EndpointGuid(name), guid, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The RegistryPath of the first APO endpoint, or null when there is none.
        /// </summary>
        public string IsDTSAPOInstalledonAnyEndpointAndReturnApoRegPath()
        {
            string[] names = ApoEndpointNames();
            return names.Length == 0 ? null : ApoRoot + "\\" + names[0];
        }

        /// <summary>
        /// The RegistryPath of an APO endpoint on an MMDevice other than the given one, or null.
        /// </summary>
        public string GetDTSAPOEnpointApoRegPathInstalledOnAnotherMMDevice(string mmDeviceId)
        {
            string guid = EndpointGuid(mmDeviceId);
            foreach (string name in ApoEndpointNames())
            {
                if (!string.Equals(EndpointGuid(name), guid, StringComparison.OrdinalIgnoreCase))
                    return ApoRoot + "\\" + name;
            }
            return null;
        }

        /// <summary>
        /// True when an APO endpoint exists on an MMDevice other than the given one.
        /// </summary>
        public bool IsDTSAPOInstalledOnAnotherMMDevice(string deviceId)
        {
            return GetDTSAPOEnpointApoRegPathInstalledOnAnotherMMDevice(deviceId) != null;
        }

        /// <summary>
        /// The name of the APO endpoint's current op mode, or "" when none is recorded.
        /// </summary>
        public string GetCurrentModeFromAPOEndpoint(string apoRegPath)
        {
            if (string.IsNullOrEmpty(apoRegPath))
                return "";
            lock (Sync)
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(apoRegPath, false))
            {
                string mode = key == null ? null : key.GetValue("OpMode") as string;
                return mode ?? "";
            }
        }

        /// <summary>
        /// True when the endpoint is the default render device (the one whose Role:0 is newest).
        /// </summary>
        public bool IsDefaultEndpoint(string mmDeviceId)
        {
            string guid = EndpointGuid(mmDeviceId);
            return guid != null && string.Equals(guid, DefaultRenderGuid(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The DEVICE_STATE_* of the endpoint; DEVICE_STATE_NOTPRESENT when it is unknown.
        /// </summary>
        public EndpointDeviceState GetDeviceStatus(string mmDeviceId)
        {
            int? value = ReadInt(mmDeviceId, null, "DeviceState");
            // Windows keeps flags of its own above the low four bits.
            return value.HasValue ? (EndpointDeviceState)(value.Value & 0x0F) : EndpointDeviceState.DEVICE_STATE_NOTPRESENT;
        }

        /// <summary>
        /// The text from the last '{' on, in lower case; null when there is no '{'.
        /// </summary>
        internal static string EndpointGuid(string id)
        {
            if (id == null)
                return null;
            int index = id.LastIndexOf('{');
            return index == -1 ? null : id.Substring(index).ToLowerInvariant();
        }

        /// <summary>
        /// The endpoint GUID when its render device key exists, else null.
        /// </summary>
        internal static string RenderGuid(string id)
        {
            lock (Sync)
            using (RegistryKey key = OpenRender(id, null))
            {
                return key == null ? null : EndpointGuid(id);
            }
        }

        /// <summary>
        /// Opens the render device key (or a subkey of it) read-only; null when absent.
        /// </summary>
        internal static RegistryKey OpenRender(string id, string subKey)
        {
            string guid = EndpointGuid(id);
            if (guid == null)
                return null;
            string path = RenderRoot + "\\" + guid;
            if (subKey != null)
                path += "\\" + subKey;
            return Registry.LocalMachine.OpenSubKey(path, false);
        }

        /// <summary>
        /// A DWORD of the render device key (or a subkey); null when absent.
        /// </summary>
        internal static int? ReadInt(string id, string subKey, string valueName)
        {
            lock (Sync)
            using (RegistryKey key = OpenRender(id, subKey))
            {
                object value = key == null ? null : key.GetValue(valueName);
                return value is int ? (int?)(int)value : null;
            }
        }

        /// <summary>
        /// The "{guid}" names of the render devices, in lower case.
        /// </summary>
        internal static string[] RenderGuids()
        {
            lock (Sync)
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RenderRoot, false))
            {
                if (key == null)
                    return new string[0];
                string[] names = key.GetSubKeyNames();
                for (int i = 0; i < names.Length; i++)
                    names[i] = names[i].ToLowerInvariant();
                return names;
            }
        }

        /// <summary>
        /// The GUID of the default render device: the one whose Role:0 (a SYSTEMTIME) is newest; null when none has one.
        /// </summary>
        internal static string DefaultRenderGuid()
        {
            string best = null;
            long bestTime = -1;
            foreach (string guid in RenderGuids())
            {
                byte[] role;
                lock (Sync)
                using (RegistryKey key = OpenRender(guid, null))
                {
                    role = key == null ? null : key.GetValue("Role:0") as byte[];
                }
                if (role == null || role.Length < 16)
                    continue;
                // WORDs year, month, (day of week), day, hour, minute, second, milliseconds.
                long time = BitConverter.ToUInt16(role, 0);
                time = time * 13 + BitConverter.ToUInt16(role, 2);
                time = time * 32 + BitConverter.ToUInt16(role, 6);
                time = time * 24 + BitConverter.ToUInt16(role, 8);
                time = time * 60 + BitConverter.ToUInt16(role, 10);
                time = time * 60 + BitConverter.ToUInt16(role, 12);
                time = time * 1000 + BitConverter.ToUInt16(role, 14);
                if (time > bestTime)
                {
                    bestTime = time;
                    best = guid;
                }
            }
            return best;
        }

        private static string[] ApoEndpointNames()
        {
            lock (Sync)
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ApoRoot, false))
            {
                string[] names = key == null ? new string[0] : key.GetSubKeyNames();
                Array.Sort(names, StringComparer.OrdinalIgnoreCase);
                return names;
            }
        }
    }
}
