using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace ObleRio {
    /// <summary>
    /// The ObleRio look (colours, fonts, images, buttons) and start-up shared by the modules.
    /// </summary>
    public static class Ky {
        public static readonly Color Back = Color.FromArgb(245, 246, 248), Dark = Color.FromArgb(33, 37, 41), Gray = Color.FromArgb(108, 117, 125), Red = Color.FromArgb(200, 16, 46), Yellow = Color.FromArgb(255, 193, 7);
        public static readonly Font UiFont = new Font("Segoe UI", 10f), UiBold = new Font("Segoe UI", 10f, FontStyle.Bold), TitleFont = new Font("Segoe UI", 16f, FontStyle.Bold), SubFont = new Font("Segoe UI", 9.5f), Mono = new Font(FontFamily.GenericMonospace, 10f);
        // The art is missing, so the logos and the icon are blank placeholders.
        public static readonly Image Mark = new Bitmap(48, 48), Logo = new Bitmap(200, 200);
        public static readonly Icon AppIcon = Icon.FromHandle(new Bitmap(32, 32).GetHicon());
        public const string Version = "1.0.0";

        public static Button Btn(string text, bool primary, EventHandler click) {
            var b = new Button { Text = text, AutoSize = true, FlatStyle = FlatStyle.Flat, BackColor = primary ? Red : Color.White, ForeColor = primary ? Color.White : Dark, Padding = new Padding(6, 2, 6, 2), Cursor = Cursors.Hand };
            b.FlatAppearance.BorderColor = primary ? Red : Gray;
            b.Click += click;
            return b;
        }

        // Windows' shell hands a URL to the default browser; Mono's does not, so there xdg-open does.
        public static void OpenUrl(string url) { if (Environment.OSVersion.Platform == PlatformID.Unix) Process.Start("xdg-open", url); else Process.Start(url); }

        /// <summary>
        /// Visual styles must be on before any control exists, so the window comes from a factory.
        /// </summary>
        public static void Run(Func<Form> create) {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(create());
        }
    }
}
