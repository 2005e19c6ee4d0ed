using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace DordeZo.OutlookAddin
{
    /// <summary>
    /// The AllMailFound COM add-in for Outlook. It opens the AllMailFound app rather than
    /// replacing Outlook search.
    /// </summary>
    [ComVisible(true)]
    [Guid("436d6c48-14ab-4a8b-8cf3-a39d640e802f")]
    [ProgId("AllMailFound.OutlookSearch")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public sealed partial class Connect : IDTExtensibility2, IRibbonExtensibility, ICustomTaskPaneConsumer
    {
        /// <summary>
        /// The last committed text from the ribbon box, trimmed. OnSearch reads it, so an empty
        /// value makes the button open the quick-search bar instead.
        /// </summary>
        private string _text = "";
        /// <summary>
        /// One pane per Explorer window, so every Outlook window gets its own bar. Entries leave
        /// only through RemoveBar.
        /// </summary>
        private readonly Dictionary<Explorer, CustomTaskPane> _bars =
            new Dictionary<Explorer, CustomTaskPane>();

        // The panes that were just opened or moved and still need sizing.
        private readonly HashSet<CustomTaskPane> _needsFit = new HashSet<CustomTaskPane>();

        private Application _outlook;
        private Explorers _explorers;
        private ICTPFactory _paneFactory;
        private IRibbonUI _ribbon;

        // True while we are moving a pane ourselves, so it is not mistaken for the user.
        private bool _placing;

        public void OnConnection(object application, ext_ConnectMode connectMode,
            object addInInst, ref Array custom)
        {
            // This is null when the host is not an Outlook Application. ShowBars checks for that
            // before listing windows.
            _outlook = application as Application;
        }

        public void OnDisconnection(ext_DisconnectMode removeMode, ref Array custom)
        {
            RemoveAllBars();
        }

        public void OnAddInsUpdate(ref Array custom)
        {
        }

        public void OnBeginShutdown(ref Array custom)
        {
            RemoveAllBars();
        }

        /// <summary>Outlook offers the add-ins that asked for custom task panes one factory.</summary>
        public void CTPFactoryAvailable(ICTPFactory factory)
        {
            _paneFactory = factory;
        }

        /// <summary>Put a pane on a side of Outlook or let it float, with a size that fits.</summary>
        private void Place(CustomTaskPane pane, string where)
        {
            _placing = true;
            try
            {
                // None means a pane can still be dragged where it then lands.
                pane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNone;
                // Any place other than bottom, left, right or floating docks at the top, matching
                // BarSetting.Dock.
                pane.DockPosition = BarSetting.Dock(where);
                // A size that Outlook refuses is swallowed here, so the dock position set above
                // still stands.
                try
                {
                    switch (where)
                    {
                        case "top": case "bottom": pane.Height = 48; break;
                        case "left": case "right": pane.Width = 300; break;
                        default: pane.Width = 640; pane.Height = 90; break;
                    }
                }
                catch { }
            }
            finally
            {
                _placing = false;
            }
        }

        /// <summary>
        /// Size the pane to the box inside it. Only one dimension matters on its own: a bar
        /// that docks along the top or the bottom is sized by its height, and one docked down
        /// the side by its width.
        ///
        /// The margin left round the box is whatever the pane was when we measured it, so the
        /// bar keeps the breathing room it chose rather than being cut back to the box.
        /// </summary>
        private void Fit(CustomTaskPane pane)
        {
            try
            {
                var box = pane.ContentControl as SearchBar;
                if (box == null || box.Width <= 0 || box.Height <= 0)
                    return;

                // Set before any size change, so resizes made here are known to be ours. The
                // finally block clears it even when a COM call throws.
                _placing = true;
                switch (BarSetting.Position)
                {
                    case "top":
                    case "bottom":
                        SetIfDifferent(pane.Height,
                            Math.Max(0, pane.Height - box.Height) + box.DesiredRowHeight,
                            v => pane.Height = v);
                        break;
                    case "left":
                    case "right":
                        SetIfDifferent(pane.Width,
                            Math.Max(0, pane.Width - box.Width) + box.DesiredColumnWidth,
                            v => pane.Width = v);
                        break;
                    // A floating bar has no docked edge to lean on, so both its height and its
                    // width are fitted.
                    default:
                        SetIfDifferent(pane.Height,
                            Math.Max(0, pane.Height - box.Height) + box.DesiredRowHeight,
                            v => pane.Height = v);
                        SetIfDifferent(pane.Width,
                            Math.Max(0, pane.Width - box.Width) + box.DesiredFloatingWidth,
                            v => pane.Width = v);
                        break;
                }
            }
            catch
            {
            }
            finally
            {
                _placing = false;
            }
        }

        /// <summary>
        /// Writes only when the gap is more than 2 pixels. A wanted value of 63 against a current
        /// 64 is left alone, but 67 is written.
        /// </summary>
        private static void SetIfDifferent(int current, int wanted, Action<int> set)
        {
            // Math.Abs makes the rule the same whether the pane is too big or too small.
            if (Math.Abs(current - wanted) > 2)
                set(wanted);
        }

        /// <summary>
        /// Move the bar somewhere and say so, which is the radio button in its menu doing
        /// something visible: the bar goes where the button says it went.
        /// </summary>
        private void MoveBars(string where)
        {
            // The choice is stored before any pane moves, so Fit, which reads BarSetting.Position,
            // sizes each pane for the new edge.
            BarSetting.Position = where;
            // Picking a place while the bar is hidden shows it again, so the move can be seen.
            if (!BarSetting.Show)
                ShowBars(true);

            foreach (var pane in _bars.Values)
            {
                try
                {
                    // Queued for sizing before it moves, so the pane is still marked if Place
                    // throws.
                    _needsFit.Add(pane);
                    Place(pane, where);
                }
                catch { }
            }

            // Makes the ribbon ask GetPlacePressed and GetBarPressed again, so the radio buttons
            // and the toggle follow the new state.
            _ribbon?.Invalidate();
        }

        private void RemoveBar(Explorer explorer)
        {
            try
            {
                CustomTaskPane pane;
                if (_bars.TryGetValue(explorer, out pane))
                {
                    // The entry is dropped before Delete, so a pane whose Delete throws is not
                    // left in either collection.
                    _bars.Remove(explorer);
                    _needsFit.Remove(pane);
                    pane.Delete();
                }
            }
            catch { }
        }

        private void RemoveAllBars()
        {
            // The keys are copied first because RemoveBar changes _bars while the loop walks it.
            foreach (var explorer in new List<Explorer>(_bars.Keys))
                RemoveBar(explorer);
        }

        /// <summary>Show or hide the bar in every Outlook window and remember the choice.</summary>
        private void ShowBars(bool show)
        {
            // The choice is stored first, because BarSetting is the record of visibility rather
            // than the panes themselves.
            BarSetting.Show = show;
            foreach (var pane in _bars.Values)
                try { pane.Visible = show; } catch { }

            // A bar for a window opened while it was hidden needs making too.
            if (show && _outlook != null)
            {
                try
                {
                    foreach (Explorer explorer in _outlook.Explorers)
                        AddBar(explorer);
                }
                catch { }
            }
        }

        public const string RibbonXml = @"<customUI xmlns=""http://schemas.microsoft.com/office/2009/07/customui"" onLoad=""OnRibbonLoad"">
  <ribbon>
    <tabs>
      <tab idMso=""TabMail"">
        <group id=""AllMailFoundSearch"" label=""AllMailFound"" getImage=""GetLogo"">
          <button id=""AllMailFoundGo"" label=""Search all mail"" size=""large"" getImage=""GetLogo"" onAction=""OnSearch"" keytip=""AF""
                  screentip=""Search all mail with AllMailFound""
                  supertip=""Opens AllMailFound with what you typed in the box, or the quick-search bar when the box is empty."" />
          <splitButton id=""AllMailFoundBarSplit"" size=""normal"" keytip=""AB"">
            <toggleButton id=""AllMailFoundBar"" label=""Search bar"" getPressed=""GetBarPressed"" onAction=""OnBarToggle"" getImage=""GetLogoSmall""
                          screentip=""Show the AllMailFound search bar""
                          supertip=""An AllMailFound search box that is always visible in Outlook. Use the arrow to choose where it sits; you can also drag it."" />
            <menu id=""AllMailFoundBarWhere"" itemSize=""normal"">
              <toggleButton id=""AllMailFoundBarTop"" label=""Top"" getPressed=""GetPlacePressed"" onAction=""OnPlace"" />
              <toggleButton id=""AllMailFoundBarBottom"" label=""Bottom"" getPressed=""GetPlacePressed"" onAction=""OnPlace"" />
              <toggleButton id=""AllMailFoundBarLeft"" label=""Left"" getPressed=""GetPlacePressed"" onAction=""OnPlace"" />
              <toggleButton id=""AllMailFoundBarRight"" label=""Right"" getPressed=""GetPlacePressed"" onAction=""OnPlace"" />
              <toggleButton id=""AllMailFoundBarFloating"" label=""Floating"" getPressed=""GetPlacePressed"" onAction=""OnPlace"" />
            </menu>
          </splitButton>
          <editBox id=""AllMailFoundBox"" label=""Search"" showLabel=""false"" sizeString=""WWWWWWWWWWWWWWW""
                   maxLength=""1000"" onChange=""OnChange"" keytip=""AS""
                   screentip=""Search all mail with AllMailFound""
                   supertip=""Every account and archive on this PC, including attachments. Type and press Enter; the results open in AllMailFound."" />
        </group>
      </tab>
    </tabs>
  </ribbon>
  <contextMenus>
    <contextMenu idMso=""ContextMenuMailItem"">
      <menu id=""AllMailFoundMenu"" label=""AllMailFound"" getImage=""GetLogoSmall"" insertBeforeMso=""Copy"">
        <button id=""AllMailFoundFromSender"" label=""All mail from this sender"" onAction=""OnFromSender"" />
        <button id=""AllMailFoundConversation"" label=""This conversation"" onAction=""OnConversation"" />
      </menu>
    </contextMenu>
  </contextMenus>
</customUI>";

        /// <summary>
        /// Only the main Explorer ribbon gets this XML, and its context menus come with it. Any
        /// other ribbon id gets an empty string and so no changes.
        /// </summary>
        public string GetCustomUI(string ribbonId)
        {
            return ribbonId == "Microsoft.Outlook.Explorer" ? RibbonXml : "";
        }

        public void OnRibbonLoad(IRibbonUI ribbon)
        {
            _ribbon = ribbon;
        }

        public bool GetBarPressed(IRibbonControl control)
        {
            return BarSetting.Show;
        }

        public void OnBarToggle(IRibbonControl control, bool pressed)
        {
            // Callback failures stop here, so an error in a ribbon handler does not reach Outlook.
            try { ShowBars(pressed); } catch { }
        }

        /// <summary>The edge a button in the bar's menu stands for, from its id.</summary>
        public static string PlaceOf(string controlId)
        {
            const string Prefix = "AllMailFoundBar";
            return controlId.StartsWith(Prefix)
                ? controlId.Substring(Prefix.Length).ToLowerInvariant()
                : "";
        }

        public bool GetPlacePressed(IRibbonControl control)
        {
            return PlaceOf(control.Id) == BarSetting.Position;
        }

        public void OnPlace(IRibbonControl control, bool pressed)
        {
            try
            {
                // The pressed flag is not read. Clicking a place that is already chosen places the
                // bars there again.
                MoveBars(PlaceOf(control.Id));
            }
            catch { }
        }

        public void OnChange(IRibbonControl control, string text)
        {
            try
            {
                // A null text becomes empty. Text that is empty after trimming sends nothing, but
                // it still clears what OnSearch will send.
                _text = (text ?? "").Trim();
                if (_text.Length > 0)
                    Handoff.Send("search", _text);
            }
            catch { }
        }

        public void OnSearch(IRibbonControl control)
        {
            try
            {
                // Typed text is searched. With nothing typed, the button opens the quick bar
                // instead.
                if (_text.Length > 0)
                    Handoff.Send("search", _text);
                else
                    Handoff.Send("quick", "");
            }
            catch { }
        }

        public object GetLogo(IRibbonControl control)
        {
            return Logo.Picture(32);
        }

        public object GetLogoSmall(IRibbonControl control)
        {
            return Logo.Picture(16);
        }

        public void OnFromSender(IRibbonControl control)
        {
            try
            {
                // A null query means nothing usable was selected, so nothing is sent.
                var q = Selected.FromQuery(control.Context);
                if (q != null)
                    Handoff.Send("search", q);
            }
            catch { }
        }

        public void OnConversation(IRibbonControl control)
        {
            try
            {
                var q = Selected.ConversationQuery(control.Context);
                if (q != null)
                    Handoff.Send("search", q);
            }
            catch { }
        }

        private void OnNewExplorer(Explorer explorer)
        {
            try { AddBar(explorer); } catch { }
        }
    }

    /// <summary>
    /// What the user chose for the bar, kept in one place. Outlook's hidden panes do not
    /// report their visibility reliably, so the choice is stored rather than asked of Outlook.
    /// </summary>
    public static class BarSetting
    {
        // One key so the Connect class does not have to ask which hive it lives in.
        private const string Key = @"Software\AllMailFound\Outlook";

        public static bool Show
        {
            get
            {
                try
                {
                    using (var k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Key))
                    {
                        var v = k?.GetValue("ShowSearchBar");
                        // Only a DWORD counts. A missing key, a missing value or a value of any
                        // other type falls through to the default.
                        if (v is int i) return i != 0;
                    }
                }
                catch { }
                // The bar is shown unless a stored 0 says otherwise.
                return true;   // on by default: an off switch with no sign of where it went is no switch
            }
            set
            {
                try
                {
                    using (var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Key))
                        k?.SetValue("ShowSearchBar", value ? 1 : 0, Microsoft.Win32.RegistryValueKind.DWord);
                }
                catch { }
            }
        }

        /// <summary>Where the bar sits: top, bottom, left, right, or floating.</summary>
        public static string Position
        {
            get
            {
                try
                {
                    using (var k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Key))
                    {
                        // The read ignores case, so a stored "Left" counts as "left". Anything
                        // unknown, or no key at all, gives "top".
                        var v = (k?.GetValue("SearchBarPosition") as string ?? "").ToLowerInvariant();
                        return Array.IndexOf(Positions, v) >= 0 ? v : "top";
                    }
                }
                catch { }
                return "top";
            }
            set
            {
                // The setter needs an exact lower-case member of Positions. Anything else leaves
                // the stored value as it was.
                if (Array.IndexOf(Positions, value) < 0)
                    return;
                try
                {
                    using (var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Key))
                        k?.SetValue("SearchBarPosition", value, Microsoft.Win32.RegistryValueKind.String);
                }
                catch { }
            }
        }

        /// <summary>
        /// Dock and Name are inverses over the five positions. Unknown input on either side maps to
        /// top.
        /// </summary>
        public static MsoCTPDockPosition Dock(string where)
        {
            switch (where)
            {
                case "bottom": return MsoCTPDockPosition.msoCTPDockPositionBottom;
                case "left": return MsoCTPDockPosition.msoCTPDockPositionLeft;
                case "right": return MsoCTPDockPosition.msoCTPDockPositionRight;
                case "floating": return MsoCTPDockPosition.msoCTPDockPositionFloating;
                default: return MsoCTPDockPosition.msoCTPDockPositionTop;
            }
        }

        public static string Name(MsoCTPDockPosition dock)
        {
            switch (dock)
            {
                case MsoCTPDockPosition.msoCTPDockPositionBottom: return "bottom";
                case MsoCTPDockPosition.msoCTPDockPositionLeft: return "left";
                case MsoCTPDockPosition.msoCTPDockPositionRight: return "right";
                case MsoCTPDockPosition.msoCTPDockPositionFloating: return "floating";
                default: return "top";
            }
        }

        /// <summary>
        /// The accepted position names, all lower case. Both the Position getter and its setter
        /// check against this list.
        /// </summary>
        public static readonly string[] Positions = { "top", "bottom", "left", "right", "floating" };
    }
}
