using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DordeZo.OutlookAddin
{
    /// <summary>
    /// The content of the search bar's pane: a box and a search button in one row. Office makes
    /// it from its ProgId, so it is COM-visible like Connect.
    /// </summary>
    [ComVisible(true)]
    [Guid("5b0f7c2e-8d41-4e6a-9c3b-2f1a7e90d4c6")]
    [ProgId("AllMailFound.SearchBar")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public sealed class SearchBar : UserControl
    {
        // The same width as the ribbon's box, which asks for it with this sizeString.
        private const string SizeString = "WWWWWWWWWWWWWWW";
        private const int Gap = 4;

        private readonly TextBox _box = new TextBox();
        private readonly Button _go = new Button();

        public SearchBar()
        {
            Padding = new Padding(Gap);
            // Logo gives null when its icon can't be read, so the button says what it does instead.
            var logo = Logo.Bitmap(16);
            if (logo != null)
                _go.Image = logo;
            else
                _go.Text = "Search";
            _go.Size = _go.GetPreferredSize(Size.Empty);
            _go.Click += (sender, e) => Search();
            _box.KeyDown += OnBoxKeyDown;
            Controls.Add(_box);
            Controls.Add(_go);
        }

        /// <summary>The height that the row needs, padding included.</summary>
        public int DesiredRowHeight => Padding.Vertical + Math.Max(_box.PreferredHeight, _go.Height);

        /// <summary>The width that the row needs docked at a side: a box as wide as the ribbon's.</summary>
        public int DesiredColumnWidth => Padding.Horizontal + BoxWidth + Gap + _go.Width;

        /// <summary>A floating bar has room for a box twice as wide.</summary>
        public int DesiredFloatingWidth => Padding.Horizontal + 2 * BoxWidth + Gap + _go.Width;

        private int BoxWidth => TextRenderer.MeasureText(SizeString, _box.Font).Width;

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            // The box takes what the row leaves beside the button.
            var row = DisplayRectangle;
            _go.Location = new Point(row.Right - _go.Width, row.Top);
            _box.Location = row.Location;
            _box.Width = Math.Max(0, _go.Left - Gap - row.Left);
        }

        private void OnBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter)
                return;
            // Handled here, so the box does not beep at a key it has no use for.
            e.SuppressKeyPress = true;
            Search();
        }

        private void Search()
        {
            try
            {
                // As the ribbon's button: typed text is searched, and nothing typed opens the
                // quick bar.
                var text = _box.Text.Trim();
                if (text.Length > 0)
                    Handoff.Send("search", text);
                else
                    Handoff.Send("quick", "");
            }
            catch { }
        }
    }
}
