/*
 * Builds the shared window frame and the About dialog for the ObleRio tools. KyForm lays out a
 * fixed header, a two-colour stripe, a status bar and a Body panel that subclasses fill. It also
 * wires F1 and the logo to KyAbout. When started with a --kyshot=<path> argument, it waits after
 * Shown and lets the subclass prepare content through PrepareShotAsync. It then screenshots either
 * the form, the window last opened by ShowCentered, or the About dialog, saves a PNG and exits.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ObleRio {
    /// <summary>
    /// Base form that subclasses extend by adding controls to Body and buttons to HeaderButtons.
    /// </summary>
    public class KyForm : Form {
        protected readonly Panel Body;
        protected readonly FlowLayoutPanel HeaderButtons;
        readonly Label _status;
        readonly string _title, _subtitle, _aboutText;
        /// <summary>
        /// Set by ShowCentered so screenshot mode captures that child window instead of this form.
        /// </summary>
        protected Form ShotTarget;

        /// <summary>
        /// DWM attribute that returns the visible window rectangle, without the invisible resize
        /// border that Bounds includes.
        /// </summary>
        const int DWMWA_EXTENDED_FRAME_BOUNDS = 9;

        [DllImport("dwmapi.dll", EntryPoint = "DwmGetWindowAttribute")]
        static extern int DwmGetWindowAttribute(IntPtr hwnd, int attr, out RECT rect, int size);

        struct RECT { public int L, T, R, B; }

        public KyForm(string title, string subtitle, string aboutText) {
            _title = title; _subtitle = subtitle; _aboutText = aboutText;
            Text = title + " – ObleRio";
            Icon = Ky.AppIcon; Font = Ky.UiFont; BackColor = Ky.Back;
            AutoScaleMode = AutoScaleMode.Dpi;
            StartPosition = FormStartPosition.CenterScreen;
            MinimumSize = new Size(900, 600);
            Size = new Size(1200, 780);

            var header = new Panel { Dock = DockStyle.Top, Height = 68, BackColor = Color.White };
            var logo = new PictureBox { Image = Ky.Mark, SizeMode = PictureBoxSizeMode.Zoom, Size = new Size(48, 48), Location = new Point(14, 10), Cursor = Cursors.Hand };
            logo.Click += (s, e) => ShowAbout();
            var titleLabel = new Label { Text = title, Font = Ky.TitleFont, ForeColor = Ky.Dark, AutoSize = true, Location = new Point(70, 9) };
            var subtitleLabel = new Label { Text = subtitle, Font = Ky.SubFont, ForeColor = Ky.Gray, AutoSize = true, Location = new Point(72, 40) };
            HeaderButtons = new FlowLayoutPanel { Dock = DockStyle.Right, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false, Padding = new Padding(0, 18, 12, 0), BackColor = Color.White };
            HeaderButtons.Controls.Add(Ky.Btn("ObleRio haqqında", false, (s, e) => ShowAbout()));
            header.Controls.AddRange(new Control[] { HeaderButtons, logo, titleLabel, subtitleLabel });

            var stripe = new Panel { Dock = DockStyle.Top, Height = 4 };
            stripe.Paint += (s, e) => {
                // Red takes 62 percent of the width and yellow the rest, e.g. width 1000 gives 620
                // red and 380 yellow pixels.
                int split = stripe.Width * 62 / 100;
                using (var red = new SolidBrush(Ky.Red)) e.Graphics.FillRectangle(red, 0, 0, split, 4);
                using (var yellow = new SolidBrush(Ky.Yellow)) e.Graphics.FillRectangle(yellow, split, 0, stripe.Width - split, 4);
            };
            // Invalidate on resize so the split is recomputed; otherwise only newly exposed areas
            // would repaint.
            stripe.Resize += (s, e) => stripe.Invalidate();

            var statusBar = new Panel { Dock = DockStyle.Bottom, Height = 28, BackColor = Ky.Dark };
            _status = new Label { Dock = DockStyle.Fill, ForeColor = Color.White, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(10, 0, 0, 0), Text = "Hazırdır" };
            var link = new LinkLabel { Dock = DockStyle.Right, AutoSize = true, TextAlign = ContentAlignment.MiddleRight, Padding = new Padding(0, 6, 10, 0), Text = "ObleRio · 1C proqramlaşdırma və təhsil mərkəzi · oblerio.example", LinkColor = Ky.Yellow, ActiveLinkColor = Color.White, LinkBehavior = LinkBehavior.HoverUnderline };
            // Starts the link area at text length minus the site-name length, so only the trailing
            // site name is clickable.
            link.LinkArea = new LinkArea(link.Text.Length - "oblerio.example".Length, "oblerio.example".Length);
            link.LinkClicked += (s, e) => Ky.OpenUrl("https://oblerio.example");
            statusBar.Controls.Add(_status);
            statusBar.Controls.Add(link);

            Body = new Panel { Dock = DockStyle.Fill, Padding = new Padding(12), BackColor = Ky.Back };
            // Docking is laid out from the last-added control backwards: statusBar and header
            // claim their edges first, stripe sits under header, and Body fills the rest.
            // Reordering these calls changes the layout.
            Controls.Add(Body); Controls.Add(stripe); Controls.Add(header); Controls.Add(statusBar);

            // Lets the form see F1 before the focused child control handles it.
            KeyPreview = true;
            KeyDown += (s, e) => { if (e.KeyCode == Keys.F1) { ShowAbout(); e.Handled = true; } };

            string shot = Environment.GetCommandLineArgs().FirstOrDefault(a => a.StartsWith("--kyshot="));
            if (shot != null) {
                bool about = Environment.GetCommandLineArgs().Contains("--kyabout");
                // The delays give layout, PrepareShotAsync and any window it opens time to settle
                // and paint before the screen is read.
                Shown += async (s, e) => {
                    await Task.Delay(1500);
                    // Exceptions from the subclass preparation are swallowed, so a capture is
                    // still taken of whatever is on screen.
                    try { await PrepareShotAsync(); } catch { }
                    await Task.Delay(1500);
                    Form target = ShotTarget ?? this;
                    if (about) {
                        var dlg = new KyAbout(_title, _subtitle, _aboutText) { StartPosition = FormStartPosition.CenterParent };
                        dlg.Show(this);
                        target = dlg;
                        await Task.Delay(800);
                    }
                    // CopyFromScreen reads screen pixels, so the target must be topmost, active
                    // and freshly painted.
                    target.TopMost = true; target.Activate(); target.Refresh();
                    await Task.Delay(600);
                    Rectangle bounds = target.Bounds;
                    RECT frame;
                    // A return of 0 means success, and only then are the DWM bounds used. On
                    // failure the plain Bounds rectangle is kept.
                    if (DwmGetWindowAttribute(target.Handle, DWMWA_EXTENDED_FRAME_BOUNDS, out frame, Marshal.SizeOf(typeof(RECT))) == 0)
                        bounds = Rectangle.FromLTRB(frame.L, frame.T, frame.R, frame.B);
                    using (var bmp = new Bitmap(bounds.Width, bounds.Height)) {
                        using (var gr = Graphics.FromImage(bmp)) gr.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
                        // The file path is everything after the --kyshot= prefix.
                        bmp.Save(shot.Substring("--kyshot=".Length), ImageFormat.Png);
                    }
                    Application.Exit();
                };
            }
        }

        protected virtual void PrepareShot() { }
        /// <summary>
        /// Subclasses override either hook; the async default just runs the synchronous
        /// PrepareShot.
        /// </summary>
        protected virtual Task PrepareShotAsync() { PrepareShot(); return Task.CompletedTask; }

        /// <summary>
        /// Shows f without blocking and centres it on this form, e.g. Left 100, Width 1200 and
        /// f.Width 400 give x = 100 + 400 = 500.
        /// </summary>
        protected void ShowCentered(Form f) {
            f.StartPosition = FormStartPosition.Manual;
            f.Show(this);
            // Location is set after Show, so the position uses f's size as shown.
            f.Location = new Point(Left + (Width - f.Width) / 2, Top + (Height - f.Height) / 2);
            ShotTarget = f;
        }

        public string Status {
            get => _status.Text;
            // Refresh repaints the label at once, so the text appears even while the UI thread is
            // busy.
            set { _status.Text = value; _status.Refresh(); }
        }

        public void ShowAbout() {
            // Modal and disposed on return; F1, the logo and the header button all come here.
            using (var a = new KyAbout(_title, _subtitle, _aboutText)) a.ShowDialog(this);
        }
    }

    /// <summary>
    /// Fixed, auto-sized dialog with logo, version, app description and centre info, sized to its
    /// content.
    /// </summary>
    public class KyAbout : Form {
        public KyAbout(string app, string subtitle, string aboutApp) {
            // AutoSize with MaximumSize height 0 makes each label wrap at the given width and grow
            // downwards.
            Label L(string t, Font font, Color color, int width, Padding margin) =>
                new Label { Text = t, Font = font, ForeColor = color, AutoSize = true, MaximumSize = new Size(width, 0), Margin = margin };

            Text = "ObleRio haqqında";
            Icon = Ky.AppIcon; Font = Ky.UiFont; BackColor = Color.White;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false; ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoScaleMode = AutoScaleMode.Dpi;
            // The form grows or shrinks to fit root, which is why root is positioned explicitly
            // rather than docked.
            AutoSize = true; AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(20);

            var root = new TableLayoutPanel { ColumnCount = 1, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Location = new Point(20, 20) };
            var top = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Margin = new Padding(0) };
            var logo = new PictureBox { Image = Ky.Logo, SizeMode = PictureBoxSizeMode.Zoom, Size = new Size(200, 200), Margin = new Padding(0, 0, 16, 0) };
            var info = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false, Margin = new Padding(0) };
            info.Controls.Add(L(app, Ky.TitleFont, Ky.Dark, 424, new Padding(0, 4, 0, 2)));
            info.Controls.Add(L("Versiya " + Ky.Version + " · pulsuz tətbiq", Ky.SubFont, Ky.Gray, 424, new Padding(2, 0, 0, 10)));
            info.Controls.Add(L(aboutApp, Ky.UiFont, Ky.Dark, 424, new Padding(2, 0, 0, 0)));
            top.Controls.Add(logo, 0, 0);
            top.Controls.Add(info, 1, 0);
            root.Controls.Add(top);

            var sep = new Panel { Size = new Size(640, 3), Margin = new Padding(0, 14, 0, 10) };
            sep.Paint += (s, e) => {
                // The 62 percent split matches the header stripe.
                using (var red = new SolidBrush(Ky.Red)) e.Graphics.FillRectangle(red, 0, 0, sep.Width * 62 / 100, 3);
                using (var yellow = new SolidBrush(Ky.Yellow)) e.Graphics.FillRectangle(yellow, sep.Width * 62 / 100, 0, sep.Width, 3);
            };
            root.Controls.Add(sep);
            root.Controls.Add(L("ObleRio – 1C proqramlaşdırma və təhsil mərkəzi", Ky.UiBold, Ky.Red, 640, new Padding(0, 0, 0, 6)));
            root.Controls.Add(L("ObleRio Bakıda fəaliyyət göstərən komandadır: 1C proqramlaşdırma, sistem inteqrasiyası, n8n əsaslı biznes avtomatlaşdırması və 1C təlimləri (fərdi və korporativ kurslar) üzrə xidmət göstərir.", Ky.UiFont, Ky.Dark, 640, new Padding(0, 0, 0, 8)));
            root.Controls.Add(L("oblerio.example saytında pulsuz 1C emalları, onlayn alətlər (əmək haqqı, kredit, ƏDV kalkulyatorları, QR Studio), 1C xətaları kataloqu, kurs proqramı və məqalələr var. Bu tətbiq ObleRio tərəfindən pulsuz paylanır.", Ky.UiFont, Ky.Dark, 640, new Padding(0, 0, 0, 8)));
            root.Controls.Add(L("Sayt: oblerio.example   ·   Telefon: +994 00 000 00 00", Ky.UiFont, Ky.Gray, 640, new Padding(0, 0, 0, 12)));

            // RightToLeft flow puts close, added first, at the right edge with the site button to
            // its left.
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Size = new Size(640, 40), Margin = new Padding(0) };
            var close = Ky.Btn("Bağla", false, (s, e) => Close());
            var site = Ky.Btn("oblerio.example saytına keç", true, (s, e) => Ky.OpenUrl("https://oblerio.example"));
            buttons.Controls.Add(close);
            buttons.Controls.Add(site);
            root.Controls.Add(buttons);
            // Enter and Escape both close the dialog.
            AcceptButton = close;
            CancelButton = close;
            Controls.Add(root);
        }
    }
}
