/*
 * Starts Host with the add-in, sends it text commands (new, close, click, drag) through Run, and
 * checks its panes, the stored BarSetting values and the ribbon lines written to Output. Each test
 * builds an Outlook wrapper. The wrapper's field initialisers create the Sandbox first, the
 * constructor then stores a bar position and starts the host, and Dispose quits the host before
 * the sandbox puts the registry and environment back.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;
using OutlookStandIn;
using Xunit;

namespace DordeZo.OutlookAddin.Tests
{
    /// <summary>The add-in's jobs in Outlook, run in the Outlook stand-in as a user types them.</summary>
    public class OutlookTests
    {
        /// <summary>Outlook started with the add-in, in a sandbox, and quit at the end.</summary>
        private sealed class Outlook : IDisposable
        {
            /// <summary>
            /// Field initialisers run before the constructor body, so the stored position below is
            /// written into the emptied key.
            /// </summary>
            public readonly Sandbox Sandbox = new Sandbox();
            /// <summary>
            /// Everything the host prints collects here, and Ribbon reads the last "ribbon:" line
            /// from it.
            /// </summary>
            public readonly StringWriter Output = new StringWriter();
            public readonly Host Host;

            public Outlook(string storedPosition = "top")
            {
                // The position must be stored before Start, because the first window's bar is
                // placed at the stored edge as it opens.
                BarSetting.Position = storedPosition;
                Host = new Host(Output);
                Host.Start("AllMailFound.OutlookSearch");
            }

            /// <summary>The toggles as the ribbon last drew them.</summary>
            public string Ribbon => Output.ToString().Split('\n').Last(l => l.StartsWith("ribbon:"));

            public void Dispose()
            {
                // The host quits while the sandbox's folder and keys still exist, and only then
                // are they put back.
                Host.Quit();
                Sandbox.Dispose();
            }
        }

        /// <summary>
        /// The pane's content is the SearchBar that the add-in placed in it.
        /// </summary>
        private static SearchBar BoxOf(Pane pane) => (SearchBar)pane.ContentControl;

        [Fact]
        public void StartGivesTheWindowABarAtTheStoredEdgeFittedToItsBox()
        {
            using (var outlook = new Outlook("bottom"))
            {
                var pane = Assert.Single(outlook.Host.Panes);
                Assert.Equal("Outlook 1", pane.Window.Text);
                Assert.Equal(MsoCTPDockPosition.msoCTPDockPositionBottom, pane.DockPosition);
                Assert.True(pane.Visible);
                // The bar's height lands within 2 pixels of the height its own row asks for.
                Assert.InRange(BoxOf(pane).Height - BoxOf(pane).DesiredRowHeight, -2, 2);
            }
        }

        [Fact]
        public void ANewWindowGetsItsOwnBarAndAClosedOneLosesIt()
        {
            using (var outlook = new Outlook())
            {
                outlook.Host.Run("new");
                // Each window has its own pane, in the order the windows were opened.
                Assert.Equal(new[] { "Outlook 1", "Outlook 2" }, outlook.Host.Panes.Select(p => p.Window.Text));
                outlook.Host.Run("close 1");
                Assert.Equal("Outlook 2", Assert.Single(outlook.Host.Panes).Window.Text);
            }
        }

        [Fact]
        public void TheToggleHidesAndShowsEveryBarAndIsRemembered()
        {
            using (var outlook = new Outlook())
            {
                outlook.Host.Run("new");
                outlook.Host.Run("click AllMailFoundBar");
                // One click on the toggle hides the panes of every window and stores the choice.
                Assert.All(outlook.Host.Panes, p => Assert.False(p.Visible));
                Assert.False(BarSetting.Show);

                // A window opened while the bar is hidden gets its bar once it is shown.
                outlook.Host.Run("new");
                // A window opened while the bar is hidden gets no pane, so the count stays at 2.
                Assert.Equal(2, outlook.Host.Panes.Count);
                outlook.Host.Run("click AllMailFoundBar");
                // Showing the bar again creates the third window's pane.
                Assert.Equal(3, outlook.Host.Panes.Count);
                Assert.All(outlook.Host.Panes, p => Assert.True(p.Visible));
                Assert.True(BarSetting.Show);
            }
        }

        [Fact]
        public void APlaceButtonMovesEveryBarAndADragIsRecorded()
        {
            using (var outlook = new Outlook())
            {
                outlook.Host.Run("new");
                outlook.Host.Run("click AllMailFoundBarLeft");
                Assert.Equal("left", BarSetting.Position);
                Assert.Contains("AllMailFoundBarLeft on", outlook.Ribbon);
                Assert.All(outlook.Host.Panes, p =>
                {
                    Assert.Equal(MsoCTPDockPosition.msoCTPDockPositionLeft, p.DockPosition);
                    // A side dock sizes each bar to its column width, within 2 pixels.
                    Assert.InRange(BoxOf(p).Width - BoxOf(p).DesiredColumnWidth, -2, 2);
                });

                // Dragging the second window's pane stores its new position and updates the
                // ribbon, just as a button does.
                outlook.Host.Run("drag 2 floating");
                Assert.Equal("floating", BarSetting.Position);
                Assert.Contains("AllMailFoundBarFloating on", outlook.Ribbon);
                var dragged = BoxOf(outlook.Host.Panes[1]);
                // A floating bar takes the floating width and the height of one row.
                Assert.InRange(dragged.Width - dragged.DesiredFloatingWidth, -2, 2);
                Assert.InRange(dragged.Height - dragged.DesiredRowHeight, -2, 2);
            }
        }

        [Fact]
        public void TheRibbonBoxAndButtonHandTheSearchOn()
        {
            using (var outlook = new Outlook())
            {
                var telvaDor = Sandbox.Recorder(Path.Combine(outlook.Sandbox.Folder, "Programs", "TelvaDor", "TelvaDor.exe"));
                // Everything after the control name, spaces included, is the box's text, and it is
                // trimmed before it is sent.
                outlook.Host.Run("click AllMailFoundBox  tax return ");
                Assert.Equal(new[] { "--search", "tax return" }, Sandbox.ArgumentsOf(telvaDor));
                // The Go button sends the box's current text again.
                outlook.Host.Run("click AllMailFoundGo");
                Assert.Equal(new[] { "--search", "tax return" }, Sandbox.ArgumentsOf(telvaDor));
            }
        }
    }
}
