// Part of the stand-in for Outlook (see Host.cs): its windows and the task panes in them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn
{
    /// <summary>One Outlook window: an Explorer.</summary>
    public sealed class Window : Form, Outlook.Explorer
    {
        private Outlook.ExplorerEvents_10_CloseEventHandler _close;

        public Window(Host host, string title)
        {
            Text = title;
            Size = new Size(800, 600);
            FormClosed += (sender, e) => host.Closed(this);
        }

        event Outlook.ExplorerEvents_10_CloseEventHandler Outlook.ExplorerEvents_10_Event.Close
        {
            add { _close += value; }
            remove { _close -= value; }
        }

        internal void RaiseClose() => _close?.Invoke();
    }

    /// <summary>
    /// A task pane: a title over the add-in's control, docked at an edge of its window or, when
    /// floating, in a small window of its own.
    /// </summary>
    public sealed class Pane : CustomTaskPane
    {
        public static readonly Dictionary<string, MsoCTPDockPosition> Edges = new Dictionary<string, MsoCTPDockPosition>
        {
            { "top", MsoCTPDockPosition.msoCTPDockPositionTop },
            { "bottom", MsoCTPDockPosition.msoCTPDockPositionBottom },
            { "left", MsoCTPDockPosition.msoCTPDockPositionLeft },
            { "right", MsoCTPDockPosition.msoCTPDockPositionRight },
            { "floating", MsoCTPDockPosition.msoCTPDockPositionFloating },
        };

        // The frame holds the title and the control, and is what moves and is sized.
        private readonly Panel _frame = new Panel { Size = new Size(200, 200), Visible = false };
        private const int TitleHeight = 20;
        private readonly Control _content;
        private Form _float;
        private MsoCTPDockPosition _dock = MsoCTPDockPosition.msoCTPDockPositionRight;

        public Pane(Window window, string title, Control content)
        {
            Window = window;
            ContentControl = content;
            _content = content;
            _frame.Controls.Add(content);
            _frame.Controls.Add(new Label { Text = title, Dock = DockStyle.Top, Height = TitleHeight, BackColor = SystemColors.ControlDark });
            Dock();
        }

        public Window Window { get; }
        public object ContentControl { get; }
        public MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }
        public event _CustomTaskPaneEvents_DockPositionStateChangeEventHandler DockPositionStateChange;
        internal event Action Deleted;

        /// <summary>Set by code or by the user's drag; either way Outlook raises DockPositionStateChange.</summary>
        public MsoCTPDockPosition DockPosition
        {
            get { return _dock; }
            set
            {
                if (value == _dock)
                    return;
                _dock = value;
                Dock();
                DockPositionStateChange?.Invoke(this);
            }
        }

        public int Width
        {
            get { return _frame.Width; }
            set { _frame.Width = value; }
        }

        public int Height
        {
            get { return _frame.Height; }
            set { _frame.Height = value; }
        }

        public bool Visible
        {
            get { return _frame.Visible; }
            set
            {
                _frame.Visible = value;
                if (_float != null)
                    _float.Visible = value;
            }
        }

        public void Delete()
        {
            _float?.Dispose();
            _frame.Dispose();
            Deleted?.Invoke();
        }

        /// <summary>
        /// Sizes the control to the frame below the title. Outlook does this once the add-in's
        /// call has returned, not while it is still moving and sizing the pane; true when it
        /// changed anything.
        /// </summary>
        internal bool LayOut()
        {
            var area = new Rectangle(0, TitleHeight, _frame.Width, Math.Max(0, _frame.Height - TitleHeight));
            if (_frame.IsDisposed || _content.Bounds == area)
                return false;
            _content.Bounds = area;
            return true;
        }

        public override string ToString()
        {
            var edge = Edges.First(e => e.Value == _dock).Key;
            return $"{Window.Text}: {edge} {Width}x{Height} {(Visible ? "visible" : "hidden")}";
        }

        private void Dock()
        {
            bool visible = _frame.Visible;
            if (_dock == MsoCTPDockPosition.msoCTPDockPositionFloating)
            {
                // The small window wraps the frame, so the pane's size stays the frame's.
                _frame.Dock = DockStyle.None;
                _frame.Location = Point.Empty;
                _float = _float ?? new Form
                {
                    Text = Window.Text,
                    Owner = Window,
                    FormBorderStyle = FormBorderStyle.SizableToolWindow,
                    ShowInTaskbar = false,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                };
                _float.Controls.Add(_frame);
                _float.Visible = visible;
                return;
            }
            Window.Controls.Add(_frame);
            _float?.Dispose();
            _float = null;
            switch (_dock)
            {
                case MsoCTPDockPosition.msoCTPDockPositionTop: _frame.Dock = DockStyle.Top; break;
                case MsoCTPDockPosition.msoCTPDockPositionBottom: _frame.Dock = DockStyle.Bottom; break;
                case MsoCTPDockPosition.msoCTPDockPositionLeft: _frame.Dock = DockStyle.Left; break;
                default: _frame.Dock = DockStyle.Right; break;
            }
        }
    }
}
