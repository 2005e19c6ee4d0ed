/*
 * Sends searches through Handoff while no instance of the receiving program is running. A website
 * build is started directly with the verb as a flag and the text as its argument. A package
 * install is opened by having explorer.exe run a shell:AppsFolder target.
 */
using System.IO;
using Xunit;

namespace DordeZo.OutlookAddin.Tests
{
    /// <summary>Handoff's routes to TelvaDor when it is not running (no pipe can be named under Mono).</summary>
    public class HandoffTests
    {
        [Fact]
        public void TheWebsiteBuildIsStartedWithTheSearchOnItsCommandLine()
        {
            using (var sandbox = new Sandbox())
            {
                var telvaDor = Sandbox.Recorder(Path.Combine(sandbox.Folder, "Programs", "TelvaDor", "TelvaDor.exe"));
                Handoff.Send("search", "say \"hi\"");
                // The inner quotes reach the program intact, inside a single argument.
                Assert.Equal(new[] { "--search", "say \"hi\"" }, Sandbox.ArgumentsOf(telvaDor));
                Handoff.Send("quick", "");
                // Empty text sends only the flag.
                Assert.Equal(new[] { "--quick" }, Sandbox.ArgumentsOf(telvaDor));
            }
        }

        [Fact]
        public void TheStoreBuildIsOpenedThroughTheShell()
        {
            using (var sandbox = new Sandbox())
            {
                Directory.CreateDirectory(Path.Combine(sandbox.Folder, "Packages", Handoff.StoreFamily));
                var shell = Sandbox.Recorder(Path.Combine(sandbox.Folder, "shell", "explorer.exe"));
                // The shell is started by its name, so putting the recorder's folder first on PATH
                // catches that call.
                sandbox.OnPath(Path.GetDirectoryName(shell));
                Handoff.Send("search", "invoice");
                var argument = Assert.Single(Sandbox.ArgumentsOf(shell));
                Assert.StartsWith("shell:AppsFolder", argument);
                Assert.EndsWith(Handoff.StoreFamily + "!" + Handoff.StoreAppId, argument);
            }
        }
    }
}
