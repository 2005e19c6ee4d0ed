/*
 * Calls the add-in's parts directly, the way the add-in itself calls them: the ribbon XML from
 * Connect, the stored bar choices in BarSetting, the search queries built by Selected, how Handoff
 * finds and starts the receiving program, the Enter key in SearchBar, and the Logo bitmaps. Any
 * test that reads or writes the registry or LocalApplicationData runs inside a Sandbox, so those
 * keys start empty and are put back afterwards. Program starts are seen through recorder scripts,
 * which write their arguments to a file that ArgumentsOf then reads back.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace DordeZo.OutlookAddin.Tests
{
    /// <summary>The add-in's own parts, each called as the add-in calls it.</summary>
    public class AddinTests
    {
        [Fact]
        public void OnlyTheExplorerRibbonGetsTheXml()
        {
            // GetCustomUI takes a ribbon id and returns XML text only for the Explorer ribbon.
            var connect = new Connect();
            var xml = XElement.Parse(connect.GetCustomUI("Microsoft.Outlook.Explorer"));
            // The root's onLoad attribute names the callback that receives the ribbon, and
            // somewhere in the XML an element extends the mail item context menu.
            Assert.Equal("OnRibbonLoad", (string)xml.Attribute("onLoad"));
            Assert.Contains(xml.Descendants(), e => (string)e.Attribute("idMso") == "ContextMenuMailItem");
            // Any other ribbon id, such as the read inspector, gets an empty string, so Outlook
            // adds nothing there.
            Assert.Equal("", connect.GetCustomUI("Microsoft.Outlook.Mail.Read"));
        }

        [Fact]
        public void BarSettingReadsBackStoredChoicesAndFallsBackOnUnknownOnes()
        {
            // The sandbox has deleted the settings key, so both getters fall back to their
            // defaults: shown, at the top.
            using (new Sandbox())
            {
                Assert.True(BarSetting.Show);
                Assert.Equal("top", BarSetting.Position);

                BarSetting.Show = false;
                BarSetting.Position = "right";
                Assert.False(BarSetting.Show);
                Assert.Equal("right", BarSetting.Position);

                // The setter refuses what the getter would not know; the getter ignores case.
                BarSetting.Position = "Left";
                // The capitalised value was refused, so the earlier "right" still stands.
                Assert.Equal("right", BarSetting.Position);
                using (var key = Registry.CurrentUser.CreateSubKey(Sandbox.SettingsKey))
                {
                    // Writing the key directly goes around the setter's check, which shows how the
                    // getter itself treats the value.
                    key.SetValue("SearchBarPosition", "Left");
                    // The getter gives back the lower-case name, not the text as stored.
                    Assert.Equal("left", BarSetting.Position);
                    key.SetValue("SearchBarPosition", "middle");
                    // A name the getter does not know falls back to the default "top".
                    Assert.Equal("top", BarSetting.Position);
                    // Only a DWORD is a stored show choice.
                    key.SetValue("ShowSearchBar", "0");
                    // The string "0" is not a DWORD, so it is ignored and the default of true is
                    // returned.
                    Assert.True(BarSetting.Show);
                }
                // Every position name survives the round trip through Dock and back through Name.
                Assert.All(BarSetting.Positions, p => Assert.Equal(p, BarSetting.Name(BarSetting.Dock(p))));
            }
        }

        [Fact]
        public void SenderQueryIsTheAddressElseTheQuotedName()
        {
            // The address is trimmed and used bare, without quotes.
            Assert.Equal("from:ann@example.com", Selected.FromQuery(" ann@example.com ", "Ann"));
            // A value with no usable address falls back to the display name, with its inner quotes
            // dropped and the whole name quoted.
            Assert.Equal("from:\"Ann Lee\"", Selected.FromQuery("/O=EXCH/CN=ANN LEE", "Ann \"Lee\""));
            // An address with nothing before the @ is not taken, so the name is used.
            Assert.Equal("from:\"Ann\"", Selected.FromQuery("@example.com", "Ann"));
            // With no address, and a name that is empty once the quote and spaces go, there is no
            // query at all.
            Assert.Null(Selected.FromQuery(null, " \" "));
        }

        [Fact]
        public void ConversationQueryIsTheIdElseTheIndexElseTheTopic()
        {
            var id = "0123456789abcdef0123456789ABCDEF";
            // A 32-digit hex id becomes "thread:c" followed by the id in upper case.
            Assert.Equal("thread:c" + id.ToUpperInvariant(), Selected.ConversationQuery(id, "", "Topic"));
            var index = "01D2A3B4C5D6" + id + "FFFF";
            // The id is not hex, so the index is used instead: 12 characters, then the 32-digit
            // id, then "FFFF", and the 32 characters after the first 12 are taken.
            Assert.Equal("thread:c" + id.ToUpperInvariant(), Selected.ConversationQuery("not hex", index, "Topic"));
            // Cut to 43 characters, the index leaves only 31 after its first 12, so the topic is
            // used, with its quotes removed.
            Assert.Equal("subject:\"Lunch plans\"", Selected.ConversationQuery("", index.Substring(0, 43), "\"Lunch\" plans"));
            Assert.Null(Selected.ConversationQuery(null, null, null));
        }

        [Fact]
        public void TheWebsiteBuildIsFoundThroughItsUninstallEntry()
        {
            using (var sandbox = new Sandbox())
            {
                // With no uninstall entry, no website build is found.
                Assert.Null(Handoff.WebsiteExe());
                var folder = Path.Combine(sandbox.Folder, "Elsewhere");
                Sandbox.Recorder(Path.Combine(folder, "TelvaDor.exe"));
                using (var key = Registry.CurrentUser.CreateSubKey(Sandbox.UninstallKey))
                    key.SetValue("InstallLocation", folder);
                Assert.Equal(Path.Combine(folder, "TelvaDor.exe"), Handoff.WebsiteExe());
            }
        }

        [Fact]
        public void TheStoreBuildIsFoundThroughItsPackageFolder()
        {
            using (var sandbox = new Sandbox())
            {
                Assert.False(Handoff.StoreInstalled());
                Directory.CreateDirectory(Path.Combine(sandbox.Folder, "Packages", Handoff.StoreFamily));
                // The sandbox folder is LocalApplicationData, so a Packages subfolder named after
                // the package family counts as the install.
                Assert.True(Handoff.StoreInstalled());
            }
        }

        [Fact]
        public void QuoteArgumentEscapesQuotesAndTheBackslashesBeforeThem()
        {
            // Quoting follows the Windows argument rules: the text is wrapped in quotes, and each
            // inner quote becomes a backslash and a quote.
            Assert.Equal("\"a b\"", Handoff.QuoteArgument("a b"));
            Assert.Equal("\"say \\\"hi\\\"\"", Handoff.QuoteArgument("say \"hi\""));
            // Backslashes that come right before a quote are doubled: a\"b becomes a, then two
            // backslashes, then \", then b.
            Assert.Equal("\"a\\\\\\\"b\"", Handoff.QuoteArgument("a\\\"b"));
            // A trailing backslash is doubled so that it does not escape the closing quote, and
            // the backslash inside the path stays single.
            Assert.Equal("\"C:\\dir\\\\\"", Handoff.QuoteArgument("C:\\dir\\"));
            Assert.Equal("\"\"", Handoff.QuoteArgument(""));
        }

        [Fact]
        public void TelvaDorIsOfferedWhenNothingIsInstalled()
        {
            using (new Sandbox())
            {
                // Nothing is installed in the sandbox, so Send opens a GetTelvaDor form instead of
                // starting a program.
                Handoff.Send("search", "budget");
                var offer = Application.OpenForms.OfType<GetTelvaDor>().Single();
                // The tests share one process's open forms, so the offer is closed here to keep it
                // out of later tests.
                offer.Close();
            }
        }

        [Fact]
        public void EnterInTheSearchBarHandsItsTextOn()
        {
            using (var sandbox = new Sandbox())
            using (var bar = new SearchBar())
            {
                // A program under Programs\TelvaDor in LocalApplicationData is where the website
                // build is found and started.
                var telvaDor = Sandbox.Recorder(Path.Combine(sandbox.Folder, "Programs", "TelvaDor", "TelvaDor.exe"));
                var box = bar.Controls.OfType<TextBox>().Single();
                box.Text = "  quarterly report ";
                // OnKeyDown is protected, so it is called by reflection to press Enter without a
                // shown window or focus.
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(box, new object[] { new KeyEventArgs(Keys.Enter) });
                // The text is trimmed and passed as one argument after the --search flag.
                Assert.Equal(new[] { "--search", "quarterly report" }, Sandbox.ArgumentsOf(telvaDor));
            }
        }

        [Fact]
        public void LogoGivesTheEmbeddedGlyph()
        {
            // The argument sets the bitmap's size, and the using blocks dispose both GDI bitmaps.
            using (var small = Logo.Bitmap(16))
            using (var large = Logo.Bitmap(32))
            {
                Assert.Equal(16, small.Width);
                Assert.Equal(32, large.Height);
            }
        }
    }
}
