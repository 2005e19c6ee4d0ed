using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace DordeZo.OutlookAddin
{
    /// <summary>Handing a search to TelvaDor - over its pipe when it is
    /// running, by starting it when it is not, and by offering it when it is
    /// not installed at all.</summary>
    public static class Handoff
    {
        public const string StoreFamily = "TelvaDor.com.TelvaDor_w6yh2apwrg3gy";
        public const string StoreAppId = "TelvaDor";

        // The website installer's uninstall entry - what finds the website
        // build in a per-user or per-machine InstallLocation.
        private const string WebsiteUninstallKey =
            @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{8C5B4F1E-3B7A-4C1D-9E2F-6A0D2B7C4E11}_is1";

        public static string PipeName =>
            "TelvaDor.Search." + (WindowsIdentity.GetCurrent().User?.Value ?? Environment.UserName);

        public static void Send(string command, string query)
        {
            // Running already: over the pipe.
            if (TrySend(command, query)) return;

            // Not running: start it with the search on its command line.
            string argument = command == "quick" ? "--quick" : "--search " + QuoteArgument(query);
            string website = WebsiteExe();
            if (website != null)
            {
                // The website build is preferred and receives the search directly on its command
                // line.
                Process.Start(new ProcessStartInfo(website, argument) { UseShellExecute = false })?.Dispose();
                return;
            }
            if (StoreInstalled())
            {
                // Packaged apps cannot be launched by exe path, so explorer opens them via the
                // AppsFolder family and app ID, without arguments.
                Process.Start(new ProcessStartInfo("explorer.exe",
                    "shell:AppsFolder\\" + StoreFamily + "!" + StoreAppId) { UseShellExecute = false })?.Dispose();
                // Started without the search: it follows over the pipe once the app listens.
                new Thread(() =>
                {
                    // Retries for about 30 seconds, 60 tries of 500 ms plus connect time, while
                    // the store app starts; after that the search is dropped silently.
                    for (int i = 0; i < 60; i++)
                    {
                        if (TrySend(command, query)) return;
                        Thread.Sleep(500);
                    }
                }) { IsBackground = true, Name = "TelvaDor hand-off" }.Start();
                return;
            }
            // Reached only when neither build is found.
            GetTelvaDor.Offer();
        }

        /// <summary>The installed website build's TelvaDor.exe, or null when
        /// there is none: where the add-in itself lives first, then the
        /// installer's uninstall entry for its own location - per-user or
        /// per-machine, whichever it was installed into - then the per-user and
        /// per-machine defaults.</summary>
        public static string WebsiteExe()
        {
            var candidates = new System.Collections.Generic.List<string>();
            // An add-in shipped beside the app finds it first; a missing assembly location just
            // skips this candidate.
            try { candidates.Add(Path.Combine(Path.GetDirectoryName(typeof(Handoff).Assembly.Location) ?? "", "TelvaDor.exe")); }
            catch { }
            foreach (var (hive, view) in new[] {
                (RegistryHive.CurrentUser, RegistryView.Default),
                (RegistryHive.LocalMachine, RegistryView.Registry64),
                (RegistryHive.LocalMachine, RegistryView.Registry32) })
            {
                try
                {
                    using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
                    using (var key = baseKey.OpenSubKey(WebsiteUninstallKey))
                    {
                        var location = key?.GetValue("InstallLocation") as string;
                        if (!string.IsNullOrEmpty(location))
                            candidates.Add(Path.Combine(location, "TelvaDor.exe"));
                    }
                }
                catch { }
            }
            candidates.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", StoreAppId, "TelvaDor.exe"));
            // ProgramW6432 points at 64-bit Program Files even from a 32-bit Outlook process.
            candidates.Add(Path.Combine(Environment.GetEnvironmentVariable("ProgramW6432") ?? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), StoreAppId, "TelvaDor.exe"));
            foreach (var path in candidates)
            {
                try { if (File.Exists(path)) return path; } catch { }
            }
            return null;
        }

        public static bool StoreInstalled()
        {
            try
            {
                // A package folder under LocalAppData is the fast check; the repository entries
                // cover a package with no folder yet.
                if (Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Packages", StoreFamily)))
                    return true;
                // Otherwise the package repository: an entry with the same name and publisher.
                int sep = StoreFamily.LastIndexOf('_');
                // The family name is name_publisherId, so the last underscore splits it;
                // repository entries insert version and architecture between.
                string name = StoreFamily.Substring(0, sep), publisher = StoreFamily.Substring(sep + 1);
                using (var repo = Registry.CurrentUser.OpenSubKey(
                    @"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages"))
                    foreach (var entry in repo?.GetSubKeyNames() ?? new string[0])
                        if (entry.StartsWith(name + "_", StringComparison.OrdinalIgnoreCase)
                            && entry.EndsWith("_" + publisher, StringComparison.OrdinalIgnoreCase))
                            return true;
            }
            catch { }
            return false;
        }

        public static bool TrySend(string command, string query)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
                {
                    // A 400 ms connect timeout keeps the menu responsive when nothing listens; a
                    // timeout counts as not running.
                    client.Connect(400);
                    // Command and query are joined by a tab, so a tab inside the command would
                    // shift the split.
                    var data = Encoding.UTF8.GetBytes(command + "\t" + query);
                    // Writes are capped at 4096 bytes, so a longer UTF-8 query arrives cut,
                    // possibly mid-character.
                    client.Write(data, 0, Math.Min(data.Length, 4096));
                    client.Flush();
                    return true;
                }
            }
            catch { return false; }
        }

        /// <summary>In the form Windows's own command-line splitter (CommandLineToArgvW)
        /// undoes, so quotes in the query reach the app intact.</summary>
        public static string QuoteArgument(string value)
        {
            var quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\') { backslashes++; continue; }
                // A backslash run is literal, unless a quote follows it.
                if (c == '"')
                {
                    // Backslashes before a quote are doubled and one more escapes the quote, e.g.
                    // a\" becomes a\\\".
                    quoted.Append('\\', backslashes * 2 + 1);
                    quoted.Append('"');
                }
                else
                {
                    quoted.Append('\\', backslashes);
                    quoted.Append(c);
                }
                backslashes = 0;
            }
            // Trailing backslashes are doubled so the closing quote is not escaped, e.g. C:\
            // becomes "C:\\".
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }
    }

}
