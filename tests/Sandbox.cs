using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Xunit;

// The tests share the registry, the environment and the forms of one process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DordeZo.OutlookAddin.Tests
{
    /// <summary>
    /// Keeps a test apart from what this machine has installed: LocalApplicationData is a new
    /// folder (Mono takes it from XDG_DATA_HOME), and the registry keys that the add-in reads
    /// start empty and are put back as they were found.
    /// </summary>
    public sealed class Sandbox : IDisposable
    {
        public const string SettingsKey = @"Software\AllMailFound\Outlook";
        public const string UninstallKey =
            @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{8C5B4F1E-3B7A-4C1D-9E2F-6A0D2B7C4E11}_is1";

        private readonly Dictionary<string, Dictionary<string, (object, RegistryValueKind)>> _found =
            new Dictionary<string, Dictionary<string, (object, RegistryValueKind)>>();
        private readonly string _dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly string _path = Environment.GetEnvironmentVariable("PATH");

        public Sandbox()
        {
            foreach (var name in new[] { SettingsKey, UninstallKey })
            {
                using (var key = Registry.CurrentUser.OpenSubKey(name))
                    _found[name] = key?.GetValueNames().ToDictionary(v => v, v => (key.GetValue(v), key.GetValueKind(v)));
                Registry.CurrentUser.DeleteSubKeyTree(name, false);
            }
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
        }

        /// <summary>LocalApplicationData while the sandbox stands.</summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "allmailfound-" + Guid.NewGuid().ToString("N"));

        /// <summary>Writes an executable at path that records the arguments it is started with.</summary>
        public static string Recorder(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$0.args.tmp\" && mv \"$0.args.tmp\" \"$0.args\"\n");
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return path;
        }

        /// <summary>The arguments that the recorder at path was last started with, once it has run.</summary>
        public static string[] ArgumentsOf(string path)
        {
            for (int i = 0; i < 100 && !File.Exists(path + ".args"); i++)
                Thread.Sleep(100);
            var lines = File.ReadAllLines(path + ".args");
            File.Delete(path + ".args");
            return lines;
        }

        /// <summary>Puts a folder first on PATH, where programs started by name are looked for.</summary>
        public void OnPath(string folder)
        {
            Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + _path);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
            Environment.SetEnvironmentVariable("PATH", _path);
            Directory.Delete(Folder, true);
            foreach (var found in _found)
            {
                Registry.CurrentUser.DeleteSubKeyTree(found.Key, false);
                if (found.Value == null)
                    continue;
                using (var key = Registry.CurrentUser.CreateSubKey(found.Key))
                    foreach (var value in found.Value)
                        key.SetValue(value.Key, value.Value.Item1, value.Value.Item2);
            }
        }
    }
}
