/*
 * Checks the mklink window end to end through its visible controls: each test gets a freshly shown
 * form, finds buttons, checkboxes and text boxes by their texts or kind in the flattened control
 * tree, clicks them, and reads the script box, the path fields, the status text or the clipboard.
 * The link and save tests reach outside the form through PATH, a temporary file and the modal save
 * dialog. The screenshot tests instead start the built executable under mono and judge it by the
 * size of the PNG it writes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using ObleRio.MklinkKocurme;
using Xunit;

namespace ObleRio.Tests {
    // Drives MainForm as the program joins it: shown, its controls found by their texts and clicked.
    public class MainFormTests : IDisposable {
        const string SampleSrc = @"C:\Program Files\1cv8\srvinfo\reg_1541\snccntx", SampleDst = @"D:\1c_moved\snccntx";
        /// <summary>
        /// xUnit builds a new instance for every fact, so each test starts from this untouched form
        /// and Dispose closes it afterwards.
        /// </summary>
        readonly MainForm _form = new MainForm();

        /// <summary>
        /// Showing the form and pumping messages once creates the window handles, so later clicks
        /// and text changes behave as they do on screen.
        /// </summary>
        public MainFormTests() { _form.Show(); Application.DoEvents(); }
        public void Dispose() => _form.Dispose();

        /// <summary>
        /// Flattens the control tree depth-first with each parent before its children, so the order
        /// of the path boxes follows the order in which the form adds them.
        /// </summary>
        static Control[] All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x))).ToArray();
        /// <summary>
        /// Single throws on no match or on two or more, so a missing or duplicated control fails
        /// the test right there.
        /// </summary>
        T Find<T>(Func<T, bool> match) where T : Control => All(_form).OfType<T>().Single(match);
        void Click(string text) => Find<Button>(b => b.Text == text).PerformClick();
        /// <summary>
        /// The script box is taken to be the form's only multiline text box.
        /// </summary>
        TextBox Out => Find<TextBox>(t => t.Multiline);
        /// <summary>
        /// Index 0 is the source field and index 1 the destination, which is how every test here
        /// uses them.
        /// </summary>
        TextBox[] Paths => All(_form).OfType<TextBox>().Where(t => !t.Multiline).ToArray();
        CheckBox Option(string start) => Find<CheckBox>(c => c.Text.StartsWith(start));

        [Fact]
        public void StartShowsTheWindowWithTheSamplePaths() {
            Assert.Equal("mklink Köçürmə – ObleRio", _form.Text);
            Assert.Equal(new[] { SampleSrc, SampleDst }, Paths.Select(t => t.Text));
            Assert.All(new[] { "⚙  Əmr yarat (göstər)", "Kopyala", ".bat saxla", "Nümunə" }, t => Find<Button>(b => b.Text == t));
            Assert.Equal("", Out.Text);
        }

        [Fact]
        public void GenerateFollowsThePathsAndOptions() {
            // The source ends with a backslash, so the expected set SRC line shows it trimmed to
            // C:\data\cache.
            Paths[0].Text = @"C:\data\cache\"; Paths[1].Text = @"E:\moved\cache";
            Click("⚙  Əmr yarat (göstər)");
            string script = Out.Text;
            Assert.Contains("set SRC=\"C:\\data\\cache\"", script);
            Assert.Contains("set DST=\"E:\\moved\\cache\"", script);
            Assert.Contains("robocopy %SRC% %DST% /MIR /COPYALL", script);
            Assert.Contains("mklink /D \"C:\\data\\cache\" \"E:\\moved\\cache\"", script);
            Assert.DoesNotContain("net stop", script);
            Assert.DoesNotContain("net start", script);
            Assert.StartsWith("Əmrlər hazırdır", _form.Status);

            // Turning off the mirror option switches robocopy from /MIR to /E, and the other
            // option adds the service stop and start lines.
            Option("robocopy /MIR").Checked = false; Option("Köçürmədən əvvəl").Checked = true;
            Click("⚙  Əmr yarat (göstər)");
            script = Out.Text;
            Assert.Contains("robocopy %SRC% %DST% /E /COPYALL", script);
            // The service is stopped before the copy and started again after the link.
            int stop = script.IndexOf("net stop"), copy = script.IndexOf("robocopy %SRC%"), link = script.IndexOf("mklink /D"), start = script.IndexOf("net start");
            // The script is passed as the message, so a failure prints the whole generated text.
            Assert.True(stop >= 0 && stop < copy && link < start, script);
        }

        [Fact]
        public void BlankFieldResetsBothToTheSample() {
            // A destination of only spaces counts as blank, and the form then puts back both
            // sample paths, the filled source included.
            Paths[0].Text = @"C:\other"; Paths[1].Text = "  ";
            Click("⚙  Əmr yarat (göstər)");
            Assert.Equal(new[] { SampleSrc, SampleDst }, Paths.Select(t => t.Text));
            Assert.Contains("set SRC=\"" + SampleSrc + "\"", Out.Text);
        }

        [Fact]
        public void SampleRestoresFilledFields() {
            Paths[0].Text = @"C:\other\logs"; Paths[1].Text = @"E:\logs";
            Click("Nümunə");
            Assert.Equal(new[] { SampleSrc, SampleDst }, Paths.Select(t => t.Text));
            Assert.Contains("mklink /D \"" + SampleSrc + "\" \"" + SampleDst + "\"", Out.Text);
        }

        [Fact]
        public void CopyPutsTheScriptOnTheClipboard() {
            // Kopyala is clicked before any script exists; the clipboard and the status must then
            // stay as they were.
            Clipboard.SetText("before");
            string status = _form.Status;
            Click("Kopyala");
            Assert.Equal("before", Clipboard.GetText());
            Assert.Equal(status, _form.Status);

            Click("⚙  Əmr yarat (göstər)");
            Click("Kopyala");
            Assert.Equal(Out.Text, Clipboard.GetText());
            Assert.Equal("Əmrlər panoya kopyalandı.", _form.Status);
        }

        [Fact]
        public void StatusLinkOpensTheSite() {
            // A stand-in xdg-open on PATH records the address that it is handed.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName, got = Path.Combine(dir, "url"), path = Environment.GetEnvironmentVariable("PATH");
            // A shell script named xdg-open writes its first argument to a file, which works
            // because Ky.OpenUrl runs xdg-open on Unix.
            File.WriteAllText(Path.Combine(dir, "xdg-open"), "#!/bin/sh\necho \"$1\" > '" + got + "'\n");
            Process.Start("chmod", "+x " + dir + "/xdg-open").WaitForExit();
            // Putting the temporary directory first on PATH makes it win over any system xdg-open;
            // the finally block puts PATH back.
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
            try {
                var link = Find<LinkLabel>(l => l.Text.EndsWith("oblerio.example"));
                // LinkLabel has no public way to raise a click, so the protected OnLinkClicked is
                // invoked by reflection with the first link.
                typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                // Process.Start does not wait for the script, so the file is polled for up to 50 ×
                // 100 ms, five seconds in all.
                for (int i = 0; i < 50 && !File.Exists(got); i++) System.Threading.Thread.Sleep(100);
                Assert.Equal("https://oblerio.example", File.ReadAllText(got).Trim());
            } finally { Environment.SetEnvironmentVariable("PATH", path); Directory.Delete(dir, true); }
        }

        [Fact]
        public void SaveBatWritesTheScriptForCmd() {
            string bat = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bat");
            Paths[0].Text = @"C:\Sənədlər\arxiv"; Paths[1].Text = @"D:\Köçürülən\arxiv";
            // The save dialog is modal, so a timer types the file name into it and presses Save.
            var timer = new Timer { Interval = 300 };
            timer.Tick += (s, e) => {
                timer.Stop();
                // While the dialog is open it is the only form besides the main one.
                var dialog = Application.OpenForms.Cast<Form>().Single(f => f != _form);
                All(dialog).OfType<ComboBox>().Single(c => c.Text == "mklink_kocurme.bat").Text = bat;
                All(dialog).OfType<Button>().Single(b => b.Text == "Save").PerformClick();
            };
            timer.Start();
            Click(".bat saxla");
            try {
                // UTF-8 without a BOM, and cmd is switched to UTF-8 before the paths are read.
                string text = Encoding.UTF8.GetString(File.ReadAllBytes(bat));
                // Encoding.UTF8.GetString keeps a leading BOM as U+FEFF, so this equality also
                // checks that no BOM was written.
                Assert.Equal(Out.Text, text);
                Assert.Contains("set SRC=\"C:\\Sənədlər\\arxiv\"", text);
                // InRange from 0 requires chcp to be present and to come before the first set SRC
                // line.
                Assert.InRange(text.IndexOf("chcp 65001 >nul"), 0, text.IndexOf("set SRC="));
                Assert.StartsWith("Saxlanıldı: " + bat, _form.Status);
            } finally { File.Delete(bat); }
        }

        // The program started as a user would, with the screenshot flags.
        static Size Shot(params string[] flags) {
            string png = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MklinkKocurme.exe");
            // UseShellExecute is off so that mono is started directly with the executable and the
            // flags as its arguments.
            using (var p = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --kyshot=\"" + png + "\" " + string.Join(" ", flags)) { UseShellExecute = false })) {
                bool exited = p.WaitForExit(60000);
                // A process that is still running after 60 seconds is killed before the assertion,
                // so no process is left behind.
                if (!exited) p.Kill();
                Assert.True(exited, "the program did not exit by itself");
            }
            try { using (var img = Image.FromFile(png)) return img.Size; } finally { File.Delete(png); }
        }

        [Fact]
        public void ScreenshotCapturesTheWindowAndExits() {
            // With no extra flag the PNG has exactly the main form's size.
            Assert.Equal(_form.Size, Shot());
            Size about = Shot("--kyabout");
            // --kyabout must produce an image narrower and shorter than the main form but wider
            // than 640 pixels.
            Assert.True(about.Width < _form.Width && about.Height < _form.Height && about.Width > 640, about.ToString());
        }
    }
}
