using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The registry of a test run: Mono keeps HKLM in files under MONO_REGISTRY_PATH. Reset lays the
/// sample machine of stubs/registry there afresh; a test then writes the values it is about.
/// </summary>
public static class Machine
{
    public const string Speaker = "{899906cf-a782-46f7-ab29-435489b286fa}";
    public const string Headphone = "{f832ccab-4e3f-47d0-a7ca-0ce83cad26e2}";
    public const string ApoRoot = @"SOFTWARE\RALMEDEX\APO\Endpoints\{0.0.0.00000000}.";
    const string Render = @"SOFTWARE\Microsoft\Windows\CurrentVersion\MMDevices\Audio\Render\";
    public const string FormFactorValue = "{1da5d803-d492-4edd-8c23-e0c0ffee7f0e},0";
    public const string DockingValue = "{3BA0CD54-830F-4551-A6EB-F3EAB68E3700},13";

    public static void Reset()
    {
        string target = Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"), "LocalMachine");
        if (Directory.Exists(target))
            Directory.Delete(target, true);
        Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "registry", "LocalMachine"), target);
    }

    static void Copy(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (string file in Directory.GetFiles(from))
            File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        foreach (string dir in Directory.GetDirectories(from))
            Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
    }

    public static string ApoPath(string guid) { return ApoRoot + guid; }

    public static void SetFormFactor(string guid, int formFactor)
    {
        Set(Render + guid + @"\Properties", FormFactorValue, formFactor);
    }

    public static void SetDocking(string guid, int docked)
    {
        Set(Render + guid + @"\FxProperties", DockingValue, docked);
    }

    public static void Set(string path, string name, object value)
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
            key.SetValue(name, value);
    }

    public static object Get(string path, string name)
    {
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
            return key == null ? null : key.GetValue(name);
    }

    /// <summary>The endpoint's current op mode, as the device keeps it.</summary>
    public static string OpMode(string guid) { return (string)Get(ApoPath(guid), "OpMode"); }

    /// <summary>Waits up to five seconds for a condition that a watcher thread brings about.</summary>
    public static bool Eventually(Func<bool> condition)
    {
        for (int i = 0; i < 50; i++)
        {
            if (condition())
                return true;
            System.Threading.Thread.Sleep(100);
        }
        return condition();
    }
}
