/*
 * Builds a batch script that copies a folder to another disk with robocopy and leaves an mklink /D
 * link at the old path. Generate restores the sample paths when either field is blank, calls
 * Build, and puts the text in _out. The copy and save buttons work only on _out's current text,
 * and SaveBat generates first if it is empty. Nothing is executed; PrepareShot fills the output
 * for screenshot mode.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace ObleRio.MklinkKocurme {
    // Qovluğu (keş/log/arxiv) bir diskdən başqasına köçürüb yerində mklink /D keçidi
    // qoymaq üçün robocopy + mklink əmrlərini hazırlayır; əmrləri özü icra etmir.
    public class MainForm : KyForm {
        const string AboutText = "Böyük qovluğu (keş, log, arxiv, temp) başqa diskə köçürüb yerinə simvolik keçid (mklink /D) qoymaq üçün əmrlər yaradır — sistem diski (C:) dolanda yer qazanmaq üçün.\n\nProqram heç nə icra etmir: robocopy + mklink əmrlərini hazırlayır, siz onları yoxlayıb özünüz (administrator kimi) işə salırsınız. Keçiddən sonra proqramlar qovluğu elə əvvəlki ünvanda görür.";
        /// <summary>
        /// _out holds the last generated script; copying and saving use it as is instead of
        /// rebuilding from the fields.
        /// </summary>
        TextBox _src = new TextBox(), _dst = new TextBox(), _out = new TextBox();
        CheckBox _mir = new CheckBox { Text = "robocopy /MIR (tam güzgü) — köçürülən qovluq tam köçürülsün", AutoSize = true, ForeColor = Ky.Dark, Checked = true, Margin = new Padding(0, 6, 0, 0) };
        CheckBox _stopsvc = new CheckBox { Text = "Köçürmədən əvvəl 1C server xidmətini dayandır (log/keş üçün)", AutoSize = true, ForeColor = Ky.Dark, Margin = new Padding(0, 2, 0, 0) };

        /// <summary>
        /// Grey left-column caption with a top margin that lines it up with the text boxes.
        /// </summary>
        Label L(string t) => new Label { Text = t, AutoSize = true, ForeColor = Ky.Gray, Margin = new Padding(0, 9, 6, 0) };

        public MainForm() : base("mklink Köçürmə", "Böyük qovluğu başqa diskə köçürüb simvolik keçid qoyur", AboutText) {
            // Three columns: fixed 150 px captions, stretching inputs, and fixed 110 px browse
            // buttons.
            var g = new TableLayoutPanel { Dock = DockStyle.Top, ColumnCount = 3, Height = 120, Padding = new Padding(0, 4, 0, 4), AutoSize = true };
            g.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 150f));
            g.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            g.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110f));
            _src.Dock = _dst.Dock = DockStyle.Fill; _src.Font = _dst.Font = Ky.UiFont; _src.Margin = _dst.Margin = new Padding(0, 5, 0, 5);
            _src.Text = @"C:\Program Files\1cv8\srvinfo\reg_1541\snccntx";
            _dst.Text = @"D:\1c_moved\snccntx";
            g.Controls.Add(L("Mənbə qovluq (C:):"), 0, 0); g.Controls.Add(_src, 1, 0);
            g.Controls.Add(Ky.Btn("Seç...", false, (s, e) => { using (var d = new FolderBrowserDialog()) if (d.ShowDialog(this) == DialogResult.OK) _src.Text = d.SelectedPath; }), 2, 0);
            g.Controls.Add(L("Hədəf qovluq (D:):"), 0, 1); g.Controls.Add(_dst, 1, 1);
            // Appends the source folder's own name to the chosen folder, e.g. source C:\a\logs\
            // and pick D:\x give D:\x\logs. TrimEnd keeps GetFileName from returning empty.
            g.Controls.Add(Ky.Btn("Seç...", false, (s, e) => { using (var d = new FolderBrowserDialog()) if (d.ShowDialog(this) == DialogResult.OK) _dst.Text = Path.Combine(d.SelectedPath, Path.GetFileName(_src.Text.TrimEnd('\\'))); }), 2, 1);
            var ops = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, Dock = DockStyle.Fill, WrapContents = false };
            ops.Controls.Add(_mir); ops.Controls.Add(_stopsvc);
            g.Controls.Add(ops, 1, 2);
            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 44, WrapContents = false, Padding = new Padding(0, 4, 0, 4) };
            bar.Controls.Add(Ky.Btn("⚙  Əmr yarat (göstər)", true, (s, e) => Generate()));
            // The guard also keeps Clipboard.SetText, which rejects an empty string, from being
            // called before anything is generated.
            bar.Controls.Add(Ky.Btn("Kopyala", false, (s, e) => { if (_out.TextLength > 0) { Clipboard.SetText(_out.Text); Status = "Əmrlər panoya kopyalandı."; } }));
            bar.Controls.Add(Ky.Btn(".bat saxla", false, (s, e) => SaveBat()));
            // A blanked field makes Generate put both sample paths back before it regenerates.
            bar.Controls.Add(Ky.Btn("Nümunə", false, (s, e) => { _src.Text = ""; Generate(); }));
            _out.Multiline = true; _out.ReadOnly = true; _out.Dock = DockStyle.Fill; _out.Font = Ky.Mono;
            _out.BackColor = Color.FromArgb(30, 30, 30); _out.ForeColor = Color.FromArgb(230, 230, 230);
            _out.ScrollBars = ScrollBars.Both; _out.WordWrap = false; _out.BorderStyle = BorderStyle.FixedSingle;
            var note = new Label { Dock = DockStyle.Bottom, Height = 46, ForeColor = Ky.Red, Font = Ky.UiFont, Padding = new Padding(4, 4, 4, 0), Text = "⚠ mklink administrator hüququ tələb edir. Köçürmədən əvvəl qovluğu istifadə edən prosesi (1C server, platforma) dayandırın. Yeni diskdə NTFS icazələrinin eyni olduğundan əmin olun. Hədəf diskin yedəyi olmasa, əvvəlcə test qovluğunda yoxlayın." };
            // Added in reverse of the docking order: g docks top first, bar below it, note at the
            // bottom, and _out fills the middle.
            Body.Controls.Add(_out); Body.Controls.Add(note); Body.Controls.Add(bar); Body.Controls.Add(g);
            Status = "Mənbə və hədəf qovluğu göstərib \"Əmr yarat\" basın. Proqram yalnız əmr yaradır, icra etmir.";
        }

        string Build() {
            // Trims spaces and trailing backslashes, e.g. "C:\data\cache\ " becomes C:\data\cache,
            // named cache. A backslash before a closing quote would be read as an escaped quote by
            // robocopy's argument parsing.
            string src = _src.Text.Trim().TrimEnd('\\'), dst = _dst.Text.Trim().TrimEnd('\\');
            string name = Path.GetFileName(src);
            var sb = new StringBuilder();
            sb.AppendLine(":: ObleRio — qovluğu başqa diskə köçürüb mklink keçidi qoyur");
            sb.AppendLine(":: Administrator cmd-də işə salın. Hər addımdan sonra nəticəni yoxlayın.");
            sb.AppendLine("@echo off");
            // cmd reads a .bat in the OEM code page; switching to UTF-8, which SaveBat writes without
            // a BOM, before the first path keeps non-ASCII folder names intact.
            sb.AppendLine("chcp 65001 >nul");
            // The quotes are stored inside the variables, so %SRC% and %DST% expand already quoted
            // and paths with spaces stay one argument.
            sb.AppendLine("set SRC=\"" + src + "\"");
            sb.AppendLine("set DST=\"" + dst + "\"");
            sb.AppendLine();
            if (_stopsvc.Checked) {
                sb.AppendLine(":: 1) 1C server xidmətini dayandır (ad fərqli ola bilər)");
                sb.AppendLine("net stop \"1C:Enterprise 8.3 Server Agent (x86-64)\"");
                sb.AppendLine();
            }
            sb.AppendLine(":: 2) Faylları yeni diskə köçür (robocopy — icazələrlə birlikdə /COPYALL)");
            // /MIR also deletes destination files missing from the source, while /E only adds.
            // /R:1 /W:1 limit retries to one with a one-second wait, and /NFL /NDL drop per-file
            // and per-folder lines.
            sb.AppendLine("robocopy %SRC% %DST% " + (_mir.Checked ? "/MIR" : "/E") + " /COPYALL /R:1 /W:1 /NFL /NDL");
            sb.AppendLine();
            sb.AppendLine(":: 3) Köçürmə uğurlu oldusa köhnə qovluğu silin (önizləmə — şərhi götürün)");
            // Emitted as a comment, so running the script never deletes the source; the user
            // removes the prefix deliberately.
            sb.AppendLine(":: rmdir /S /Q %SRC%");
            sb.AppendLine();
            sb.AppendLine(":: 4) Köhnə ünvanda simvolik keçid (junction) yaradın");
            // Uses the literal paths rather than %SRC%/%DST%, so the line reads the same when
            // copied alone.
            sb.AppendLine("mklink /D \"" + src + "\" \"" + dst + "\"");
            sb.AppendLine();
            if (_stopsvc.Checked) {
                sb.AppendLine(":: 5) Xidməti yenidən başladın");
                sb.AppendLine("net start \"1C:Enterprise 8.3 Server Agent (x86-64)\"");
                sb.AppendLine();
            }
            // Suggests listing the parent folder, where the moved folder's entry should now show
            // as a link.
            sb.AppendLine(":: Yoxlama: dir \"" + Path.GetDirectoryName(src) + "\"  — \"" + name + "\" sətrində <SYMLINKD> görünməlidir");
            return sb.ToString();
        }

        void Generate() {
            // Either field blank resets both to the sample pair, so Build always gets two paths.
            if (_src.Text.Trim().Length == 0 || _dst.Text.Trim().Length == 0) {
                _src.Text = @"C:\Program Files\1cv8\srvinfo\reg_1541\snccntx";
                _dst.Text = @"D:\1c_moved\snccntx";
            }
            _out.Text = Build();
            Status = "Əmrlər hazırdır (önizləmə). İcra OLUNMUR — yoxlayıb administrator cmd-də özünüz işə salın.";
        }
        void SaveBat() {
            // An empty preview is generated first, so the saved file is never blank.
            if (_out.TextLength == 0) Generate();
            using (var d = new SaveFileDialog { Filter = "Bat skript (*.bat)|*.bat", FileName = "mklink_kocurme.bat" })
                if (d.ShowDialog(this) == DialogResult.OK) { File.WriteAllText(d.FileName, _out.Text, new UTF8Encoding(false)); Status = "Saxlanıldı: " + d.FileName + " — administrator kimi işə salın."; }
        }
        /// <summary>
        /// Screenshot mode shows a filled command preview.
        /// </summary>
        protected override void PrepareShot() { Generate(); }
    }

    /// <summary>
    /// STAThread is required for the clipboard and the folder and file dialogs used by this form.
    /// </summary>
    static class Program { [STAThread] static void Main() => Ky.Run(() => new MainForm()); }
}
