using System;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace DordeZo.OutlookAddin
{
    /// <summary>
    /// Connect's search bars: one pane in every Outlook window, made as windows open and kept
    /// where the user last put it.
    /// </summary>
    public sealed partial class Connect
    {
        public void OnStartupComplete(ref Array custom)
        {
            try
            {
                // The collection is kept in a field so that its NewExplorer event stays hooked.
                _explorers = _outlook?.Explorers;
                if (_explorers != null)
                    _explorers.NewExplorer += OnNewExplorer;
                if (BarSetting.Show)
                    ShowBars(true);
            }
            catch { }
        }

        private void AddBar(Explorer explorer)
        {
            // A hidden bar is made when it is shown again (ShowBars), and no pane can be made
            // before Outlook hands over its factory.
            if (!BarSetting.Show || _paneFactory == null || _bars.ContainsKey(explorer))
                return;

            var pane = _paneFactory.CreateCTP("AllMailFound.SearchBar", "AllMailFound", explorer);
            _bars[explorer] = pane;
            // Explorer has a Close method too, so the event is reached through its event interface.
            ((ExplorerEvents_10_Event)explorer).Close += () => RemoveBar(explorer);
            pane.DockPositionStateChange += OnDockPositionStateChange;
            var box = pane.ContentControl as SearchBar;
            if (box != null)
                box.Resize += (sender, e) => OnBarResize(pane, box);

            Place(pane, BarSetting.Position);
            _needsFit.Add(pane);
            pane.Visible = true;
        }

        /// <summary>The user dragged a bar: remember where it went, and let the place buttons follow.</summary>
        private void OnDockPositionStateChange(CustomTaskPane pane)
        {
            if (_placing)
                return;
            try
            {
                BarSetting.Position = BarSetting.Name(pane.DockPosition);
                _needsFit.Add(pane);
                _ribbon?.Invalidate();
            }
            catch { }
        }

        /// <summary>
        /// A queued pane is fitted once its box has been laid out at the pane's new size, since
        /// Fit measures the margin between the two.
        /// </summary>
        private void OnBarResize(CustomTaskPane pane, SearchBar box)
        {
            try
            {
                if (box.Width > 0 && box.Height > 0 && _needsFit.Remove(pane))
                    Fit(pane);
            }
            catch { }
        }
    }
}
