/*
 * A single window that takes paths from drag and drop, file pickers or the command line. If every
 * path is an existing .zip file it extracts them; otherwise it packs all of them into one new zip.
 * Run reads the options on the UI thread, sets the busy flag and does the work on a background
 * thread. That thread reports back through Say and Prog, and it finishes with one queued call that
 * resets the window and then opens Explorer, prints the status or shows a tray notice. Entry
 * listing, extraction, packing and name choices are delegated to the Zip class.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace NekoZip
{
    /// <summary>ネコZIP。.zip を落とすと 解凍、それ以外は 圧縮する 1 つの窓。</summary>
    class MainForm : Form
    {
        /// <summary>
        /// The whole drop target; Run and UnzipAll overwrite its Text with progress messages, and
        /// the end of each job restores this text.
        /// </summary>
        readonly Label drop = new Label()
        {
            Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter,
            Font = new Font("Yu Gothic UI", 12f), ForeColor = Color.FromArgb(90, 80, 70),
            Text = "🗜 ZIP をここに落とすと 解凍\n📦 ファイル・フォルダを落とすと 圧縮",
            AllowDrop = true
        };
        /// <summary>
        /// An empty box means no password: Run passes null rather than an empty string.
        /// </summary>
        readonly TextBox pw = new TextBox() { Width = 160, UseSystemPasswordChar = true };
        readonly CheckBox junk = new CheckBox() { Text = "Mac・Windows の余計なファイルを除く", Checked = true, AutoSize = true };
        readonly CheckBox sjis = new CheckBox() { Text = "古いパソコン向けの名前（Shift_JIS）で圧縮", AutoSize = true };
        readonly CheckBox open = new CheckBox() { Text = "終わったらフォルダを開く", Checked = true, AutoSize = true };
        readonly ProgressBar bar = new ProgressBar() { Dock = DockStyle.Bottom, Height = 6, Style = ProgressBarStyle.Continuous };
        readonly Label status = new Label()
        {
            Dock = DockStyle.Bottom, Height = 26, TextAlign = ContentAlignment.MiddleLeft,
            Padding = new Padding(8, 0, 0, 0), ForeColor = Color.DimGray
        };
        /// <summary>
        /// busy blocks a new Run and any drag effect while a job runs; quietExit makes the window
        /// print the status and close after one job; silent means results are reported through the
        /// tray by FinishSilent.
        /// </summary>
        bool busy, quietExit, silent;
        /// <summary>
        /// Created only by GoSilent, and disposed by FinishSilent on every path out of it.
        /// </summary>
        NotifyIcon tray;

        static readonly Color Amber = Color.FromArgb(0xF5, 0x9E, 0x0B);
        static readonly Color Paper = Color.FromArgb(0xFF, 0xFB, 0xF0);
        static readonly Color Ink = Color.FromArgb(18, 18, 18);

        /// <summary>
        /// Passing -1 for both minimum and maximum asks Windows to trim the process working set.
        /// </summary>
        [DllImport("kernel32.dll")] static extern bool SetProcessWorkingSetSize(IntPtr p, IntPtr min, IntPtr max);

        /// <summary>使い終わったら GC して メモリの返却を促す。</summary>
        static void Trim()
        {
            // Any failure is swallowed, because trimming is only a hint and must never stop a job.
            try { GC.Collect(); SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, (IntPtr)(-1), (IntPtr)(-1)); }
            catch (Exception) { }
        }

        public MainForm(string[] args)
        {
            Text = "ネコZIP"; ClientSize = new Size(680, 360);
            BackColor = Paper; Font = new Font("Yu Gothic UI", 9.5f);
            StartPosition = FormStartPosition.CenterScreen;
            // If the icon cannot be read from the executable, the form keeps the default icon.
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch (Exception) { }

            var toolbar = new FlowLayoutPanel() { Dock = DockStyle.Top, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Padding = new Padding(8, 8, 8, 2), BackColor = Amber };
            var pickZip = Btn("🗜 ZIP を選んで解凍");
            pickZip.Click += delegate(object s, EventArgs e)
            {
                using (var d = new OpenFileDialog() { Filter = "ZIP|*.zip|すべて|*.*" })
                    if (d.ShowDialog(this) == DialogResult.OK) Run(new[] { d.FileName });
            };
            var pickFiles = Btn("📦 ファイルを選んで圧縮");
            pickFiles.Click += delegate(object s, EventArgs e)
            {
                using (var d = new OpenFileDialog() { Multiselect = true })
                    if (d.ShowDialog(this) == DialogResult.OK) Run(d.FileNames);
            };
            var desktop = Btn("デスクトップにアイコン");
            desktop.Click += delegate(object s, EventArgs e) { AddShortcut(Environment.SpecialFolder.DesktopDirectory, "ネコZIP.lnk", "✔ デスクトップに「ネコZIP」を置きました。ZIP を落とすと 解凍、ファイルを落とすと 圧縮します"); };
            var sendTo = Btn("右クリックの「送る」に追加");
            sendTo.Click += delegate(object s, EventArgs e) { AddSendTo(); };
            toolbar.Controls.AddRange(new Control[] { pickZip, pickFiles, desktop, sendTo });

            var opts = new FlowLayoutPanel() { Dock = DockStyle.Bottom, Height = 92, Padding = new Padding(8, 4, 8, 0), FlowDirection = FlowDirection.LeftToRight };
            opts.Controls.Add(new Label() { Text = "パスワード（付けて圧縮・開くとき）", AutoSize = true, Padding = new Padding(0, 4, 0, 0) });
            opts.Controls.Add(pw);
            opts.Controls.Add(junk); opts.Controls.Add(sjis); opts.Controls.Add(open);

            // ラベルに、破線のふち取り
            var inner = new Panel() { Dock = DockStyle.Fill, BackColor = Color.White };
            inner.Paint += delegate(object s, PaintEventArgs e)
            {
                using (Pen p = new Pen(Color.FromArgb(220, 205, 180), 2f) { DashStyle = DashStyle.Dash })
                    e.Graphics.DrawRectangle(p, 1, 1, inner.Width - 3, inner.Height - 3);
            };
            inner.Controls.Add(drop);
            var holder = new Panel() { Dock = DockStyle.Fill, Padding = new Padding(14) };
            holder.Controls.Add(inner);
            // WinForms docks controls in reverse order of adding, so bar takes the very bottom
            // edge first, then status, toolbar and opts, and holder fills what is left.
            Controls.Add(holder); Controls.Add(opts); Controls.Add(toolbar); Controls.Add(status); Controls.Add(bar);

            // Refuses anything that is not a file drop, and refuses every drop while a job is
            // running.
            drop.DragEnter += delegate(object s, DragEventArgs e)
            { e.Effect = (e.Data.GetDataPresent(DataFormats.FileDrop) && !busy) ? DragDropEffects.Copy : DragDropEffects.None; };
            drop.DragDrop += delegate(object s, DragEventArgs e) { Run((string[])e.Data.GetData(DataFormats.FileDrop)); };
            status.Text = "パスワードの ZIP は弱い守り方です。大事な物は別の方法で送ってください";
            // BeginInvoke queues Trim on the message loop, so it runs after the Shown handlers
            // have returned.
            Shown += delegate(object s, EventArgs e) { BeginInvoke(new Action(Trim)); };

            // --quiet also stops Explorer from opening when a job ends.
            quietExit = args.Contains("--quiet"); if (quietExit) open.Checked = false;
            // Substring(11) drops the 11-character prefix, so "--password=abc" fills the box with
            // "abc".
            var pwArg = args.FirstOrDefault(a => a.StartsWith("--password=")); if (pwArg != null) pw.Text = pwArg.Substring(11);
            // Every argument not starting with "--" is taken as a path; relative paths are
            // resolved against the current directory.
            var files = args.Where(a => !a.StartsWith("--")).Select(Path.GetFullPath).ToArray();
            if (files.Length > 0)
            {
                if (!quietExit) GoSilent(); // 送る・ドロップは 邪魔にならない控えめな通知にする
                // The job starts from Shown, so the window handle exists before the worker calls
                // Invoke or BeginInvoke; this handler runs after the Trim handler added earlier.
                Shown += delegate(object s, EventArgs e) { Run(files); };
            }
        }

        Button Btn(string t) { return new Button() { Text = t, AutoSize = true, FlatStyle = FlatStyle.Flat, BackColor = Color.White, ForeColor = Ink, Margin = new Padding(0, 0, 6, 6) }; }

        /// <summary>窓を隠し、通知領域（トレイ）のアイコンで知らせる形に切り替える。</summary>
        void GoSilent()
        {
            // The window still opens so that Shown fires and starts the job, but it has no taskbar
            // button, is fully transparent and sits off-screen at 1×1.
            silent = true; quietExit = true; open.Checked = false;
            ShowInTaskbar = false; Opacity = 0; FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual; Location = new Point(-32000, -32000); ClientSize = new Size(1, 1);
            // Falls back to the stock application icon when the form has no icon.
            tray = new NotifyIcon() { Icon = Icon ?? SystemIcons.Application, Text = "ネコZIP：処理しています…", Visible = true };
        }

        /// <summary>終わりの通知：エラーは必ず見せ・完了は泡で知らせて 自分で畳む。</summary>
        void FinishSilent()
        {
            // Long statuses are cut for the message box and balloon: a 300-character status
            // becomes its first 240 characters plus "…".
            string s = status.Text; if (s.Length > 240) s = s.Substring(0, 240) + "…";
            // The status prefix chooses the outcome: ✖ is an error and ⚠ a partial result, both
            // shown in a message box; ✔ gets a balloon; any other text, such as the cancel
            // message, closes without notice.
            if (s.StartsWith("✖") || s.StartsWith("⚠"))
            {
                // The tray icon is hidden before the modal box, so a stale icon does not linger
                // while the box is open.
                tray.Visible = false;
                MessageBox.Show(s, "ネコZIP", MessageBoxButtons.OK, s.StartsWith("✖") ? MessageBoxIcon.Error : MessageBoxIcon.Warning);
                tray.Dispose(); Close(); return;
            }
            if (!s.StartsWith("✔")) { tray.Dispose(); Close(); return; }
            tray.ShowBalloonTip(4000, "ネコZIP", s, ToolTipIcon.Info);
            // The balloon is asked to stay for 4000 ms, and the timer closes the form 5000 ms
            // after it appears.
            var t = new System.Windows.Forms.Timer() { Interval = 5000 }; // 泡を読める時間を取ってから
            t.Tick += delegate(object s2, EventArgs e2) { t.Stop(); tray.Dispose(); Close(); };
            t.Start();
        }

        /// <summary>
        /// Invoke waits until the label is updated, so a status set by the worker is already in
        /// status.Text when the final queued call reads it.
        /// </summary>
        void Say(string t) { if (InvokeRequired) Invoke(new Action(delegate
        { status.Text = t; })); else status.Text = t; }
        /// <summary>
        /// Queues the update without waiting. Maximum is at least 1 and Value is capped at b, so
        /// Prog(0, 0) sets Maximum 1 and Value 0.
        /// </summary>
        void Prog(int a, int b) { BeginInvoke(new Action(delegate
        { bar.Maximum = Math.Max(1, b); bar.Value = Math.Min(b, a); })); }

        void Run(string[] paths)
        {
            // Ignores calls while a job is running, and ignores empty drops.
            if (busy || paths == null || paths.Length == 0) return;
            // Extraction happens only when every path is an existing file ending in .zip in any
            // letter case; one folder or other file among them means the whole set, zips included,
            // is packed.
            bool unzip = paths.All(x => File.Exists(x) && Path.GetExtension(x).Equals(".zip", StringComparison.OrdinalIgnoreCase));
            string password = pw.Text.Length > 0 ? pw.Text : null;
            // The options are copied on the UI thread so the worker never reads the controls.
            bool skip = junk.Checked, oldNames = sjis.Checked, after = open.Checked;
            busy = true; drop.Text = unzip ? (paths.Length > 1 ? paths.Length + " 個の ZIP を 解凍しています…" : "解凍しています…") : "圧縮しています…";

            // A background thread does not keep the process alive if the window closes.
            new Thread(delegate()
            {
                string result = null;
                // Several zips go through UnzipAll, which catches errors for each zip; with a
                // single path, an exception becomes a ✖ status.
                if (unzip && paths.Length > 1) result = UnzipAll(paths, password, skip);
                else { try { result = unzip ? Unzip(paths[0], password, skip) : Pack(paths, password, skip, oldNames); } catch (Exception e) { Say("✖ " + e.Message); } }
                BeginInvoke(new Action(delegate
                {
                    busy = false; Trim(); drop.Text = "🗜 ZIP をここに落とすと 解凍\n📦 ファイル・フォルダを落とすと 圧縮"; bar.Value = 0;
                    if (silent) { FinishSilent(); return; }
                    // result is null after a cancel or an error. A folder is opened; a file is
                    // selected in its folder with /select.
                    if (result != null && after) System.Diagnostics.Process.Start("explorer.exe",
                        Directory.Exists(result) ? "\"" + result + "\"" : "/select,\"" + result + "\"");
                    // In quiet mode the final status goes to standard output before the window
                    // closes.
                    if (quietExit) { Console.Out.WriteLine(status.Text); Close(); }
                }));
            })
            { IsBackground = true }.Start();
        }

        /// <summary>複数の ZIP を 1 つずつ それぞれのフォルダへ 解凍する。</summary>
        string UnzipAll(string[] zips, string password, bool skip)
        {
            int ok = 0; var failed = new List<string>(); string lastDir = null;
            for (int i = 0; i < zips.Length; i++)
            {
                int n = i + 1;
                // n is a fresh copy for each pass, so the delegate, which runs later, shows the
                // right index.
                BeginInvoke(new Action(delegate { drop.Text = zips.Length + " 個中 " + n + " 個目を 解凍しています…\n" + Path.GetFileName(zips[n - 1]); }));
                // Unzip returns null when the user cancels, and that zip is listed as failed with
                // no reason.
                try { string r = Unzip(zips[i], password, skip); if (r != null) { ok++; lastDir = r; } else failed.Add(Path.GetFileName(zips[i])); }
                catch (Exception e) { failed.Add(Path.GetFileName(zips[i]) + "（" + e.Message + "）"); }
            }
            Say((failed.Count == 0 ? "✔ " : "⚠ ") + zips.Length + " 個中 " + ok + " 個を 解凍しました" + (failed.Count > 0 ? "。できなかった ZIP：" + string.Join("、", failed) : ""));
            // With 3 zips of which 2 succeed, the folder of the first zip is opened; with 1
            // success, its output folder; with none, null, so nothing opens.
            return ok > 1 ? Path.GetDirectoryName(zips[0]) : lastDir; // 2 つ以上なら 並んでいたフォルダを開く
        }

        string Unzip(string zip, string password, bool skip)
        {
            // The stream stays open for the whole extraction because Zip.Extract reads every entry
            // from it.
            using (FileStream f = File.OpenRead(zip))
            {
                List<Entry> all = Zip.List(f);
                var kept = all.Where(delegate(Entry e) { return !skip || !Zip.IsJunk(e.Name); }).ToList(); // ゴミを抜いた 本当の中身
                int dropped = all.Count - kept.Count;
                // 展開後の大きさと 圧縮率（展開サイズ ÷ 圧縮サイズ）で 危ない ZIP を見分ける
                long total = kept.Sum(delegate(Entry e) { return e.USize; }),
                     packed = Math.Max(1, kept.Sum(delegate(Entry e) { return e.CSize; }));
                // Asks first when the output exceeds 20 GiB, or exceeds 1 GiB at a ratio over 200.
                // For example, 2 GiB from 5 MiB packed gives a ratio of 409, so the user is asked.
                // Setting packed to at least 1 avoids a division by zero.
                if (total > 20L * 1024 * 1024 * 1024 || (total > 1L << 30 && total / packed > 200))
                {
                    // Invoke shows the box on the UI thread and waits. In silent mode no owner is
                    // passed, because the form is off-screen.
                    var ok = (DialogResult)Invoke(new Func<DialogResult>(delegate { return MessageBox.Show(silent ? (IWin32Window)null : this, "展開すると " + (total / 1073741824.0).ToString("0.0") + " GB になります" +
                        "（ZIP の " + (total / packed) + " 倍）。危ない ZIP（ZIP 爆弾）かもしれません。続けますか？", "ネコZIP", MessageBoxButtons.YesNo, MessageBoxIcon.Warning); }));
                    if (ok != DialogResult.Yes) { Say("やめました"); return null; }
                }
                string parent = Path.GetDirectoryName(zip), root = Zip.SingleRoot(kept.Select(delegate(Entry e) { return e.Name; }));
                string outDir, rootAlt = null;
                // With a root name, entries go straight into the zip's folder. If that name is
                // taken, the name FreeName picks is kept in rootAlt; without a root, a new folder
                // named after the zip is used.
                if (root != null) { outDir = parent; string want = Path.Combine(parent, root), got = Zip.FreeName(want); if (got != want) rootAlt = Path.GetFileName(got); }
                else outDir = Zip.FreeName(Path.Combine(parent, Path.GetFileNameWithoutExtension(zip)));

                int k = 0, bad = 0; string pass = password;
                foreach (Entry e in kept)
                {
                    // When rootAlt is set, backslashes become slashes and the first root.Length
                    // characters of the name are replaced by rootAlt.
                    string name = rootAlt != null ? rootAlt + e.Name.Replace('\\', '/').Substring(root.Length) : e.Name;
                    // Entries that SafePath rejects are counted in bad, skipped and reported in
                    // the final status.
                    string dest = Zip.SafePath(outDir, name);
                    if (dest == null) { bad++; continue; }
                    if (e.IsDir) { Directory.CreateDirectory(dest); continue; }
                    // Creates the parent folder for files whose folders have no entry of their
                    // own.
                    Directory.CreateDirectory(Path.GetDirectoryName(dest));
                    for (;;) // パスワードが 違えば たずね直す
                    {
                        // On each retry, File.Create truncates the output again before the entry
                        // is re-extracted.
                        try { using (FileStream o = File.Create(dest)) Zip.Extract(f, e, o, pass); break; }
                        catch (UnauthorizedAccessException ex) when (ex.Message == "パスワードが必要です" || ex.Message == "パスワードが違います")
                        {
                            // Deletes the partial output before asking again.
                            File.Delete(dest);
                            // Only Zip.Extract's two password errors come here (File.Create's own
                            // access error goes up to the caller). The message text is compared as a
                            // string to tell a wrong password from a missing one, so it must match
                            // exactly what Zip.Extract throws.
                            string p = (string)Invoke(new Func<string>(delegate { return Ask(ex.Message == "パスワードが違います" ? "パスワードが違います。もう一度入れてください" : "この ZIP はパスワード付きです。パスワードを入れてください"); }));
                            // Cancelling stops the whole zip, and files already extracted stay on
                            // disk.
                            if (p == null) { Say("やめました"); return null; }
                            // The new password is also used for all later entries.
                            pass = p;
                        }
                    }
                    // A timestamp that cannot be set is ignored; the file itself is kept.
                    try { File.SetLastWriteTime(dest, Zip.FromDos(e.DosTime)); } catch (Exception) { }
                    // The total counts only non-folder entries, so the bar and counter match k.
                    Prog(++k, kept.Count(delegate(Entry x) { return !x.IsDir; }));
                    Say("解凍中 " + k + " / " + kept.Count(delegate(Entry x) { return !x.IsDir; }) + "  " + Path.GetFileName(dest));
                }
                // Returns the top folder that was created, which Run then opens.
                string res = root != null ? Path.Combine(outDir, rootAlt ?? root) : outDir;
                Say("✔ " + k + "個を解凍しました → " + res +
                    (dropped > 0 ? "（Mac・Windows の余計なファイル " + dropped + "個は除きました）" : "") +
                    (bad > 0 ? "（外に書き出そうとする危ない名前 " + bad + "個は止めました）" : ""));
                return res;
            }
        }

        string Pack(string[] paths, string password, bool skip, bool oldNames)
        {
            var files = new List<KeyValuePair<string, string>>(); // ZIP の中の名前 → 元のファイル（フォルダは null）
            foreach (string p in paths)
            {
                if (Directory.Exists(p))
                {
                    // Entry names are made relative to the dropped folder's parent, so the folder
                    // itself becomes the top level in the ZIP. The trailing separator is trimmed
                    // first so GetDirectoryName returns the real parent.
                    string parent = Path.GetDirectoryName(p.TrimEnd(Path.DirectorySeparatorChar)) ?? p;
                    // Adds the folder's own entry, with a trailing slash, so it exists in the zip
                    // even when empty.
                    files.Add(new KeyValuePair<string, string>(Path.GetFileName(p.TrimEnd(Path.DirectorySeparatorChar)) + "/", null));
                    foreach (string d in Directory.EnumerateFileSystemEntries(p, "*", SearchOption.AllDirectories))
                    {
                        // For p = C:\a\b, parent is C:\a, so C:\a\b\c.txt becomes "b/c.txt".
                        string rel = d.Substring(parent.TrimEnd(Path.DirectorySeparatorChar).Length + 1).Replace('\\', '/');
                        // The junk test sees the relative path, not only the file name.
                        if (skip && Zip.IsJunk(rel)) continue;
                        files.Add(new KeyValuePair<string, string>(Directory.Exists(d) ? rel + "/" : rel, Directory.Exists(d) ? null : d));
                    }
                }
                else if (File.Exists(p)) { if (!skip || !Zip.IsJunk(Path.GetFileName(p))) files.Add(new KeyValuePair<string, string>(Path.GetFileName(p), p)); }
            }
            if (files.Count == 0) throw new InvalidOperationException("圧縮する物がありません");
            string baseP = paths[0].TrimEnd(Path.DirectorySeparatorChar);
            // For C:\x and C:\y at the drive root, the parent is C:\, whose file name is empty, so
            // the next line supplies the fallback.
            string parentName = Path.GetFileName(Path.GetDirectoryName(baseP)); // 親のフォルダ名 → ZIP の名前
            if (string.IsNullOrEmpty(parentName)) parentName = "まとめ"; // ドライブ直下を まとめる ときは ドライブ名が取れないので
            // One folder C:\a\b gives C:\a\b.zip; several paths in C:\a give C:\a\a.zip.
            string stem = paths.Length == 1 ? baseP : Path.Combine(Path.GetDirectoryName(baseP), parentName);
            string zip = Zip.FreeName(stem + ".zip");
            // A single file C:\a\x.txt is named C:\a\x.zip instead of x.txt.zip.
            if (paths.Length == 1 && File.Exists(baseP)) zip = Zip.FreeName(Path.Combine(Path.GetDirectoryName(baseP), Path.GetFileNameWithoutExtension(baseP) + ".zip"));
            // Zip.Create calls back with done and total counts, and each callback updates both the
            // bar and the status.
            try { using (FileStream f = File.Create(zip)) Zip.Create(f, files, password, oldNames, delegate(int a, int b) { Prog(a, b); Say("圧縮中 " + a + " / " + b); }); }
            catch (Exception) { File.Delete(zip); throw; } // 途中まで書いた ZIP は残さない
            // Only entries with a source file are counted, so folder entries are left out.
            Say("✔ " + files.Count(delegate(KeyValuePair<string, string> f) { return f.Value != null; }) + "個を圧縮しました → " + zip + (password != null ? "（パスワード付き）" : ""));
            return zip;
        }

        /// <summary>パスワードを たずねる小窓。通知だけで動いているときは 画面の真ん中に 一番上で出す。</summary>
        string Ask(string msg)
        {
            // When silent, the dialog is centred on the screen and kept on top, because the owner
            // form is hidden off-screen.
            using (var f = new Form() { Text = "ネコZIP", ClientSize = new Size(360, 120), FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = silent ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent, TopMost = silent, MaximizeBox = false, MinimizeBox = false, BackColor = Paper, Font = this.Font })
            {
                var l = new Label() { Text = msg, Location = new Point(12, 12), Size = new Size(336, 36) };
                var t = new TextBox() { Location = new Point(12, 50), Width = 336, UseSystemPasswordChar = true };
                var ok = new Button() { Text = "開く", DialogResult = DialogResult.OK, Location = new Point(192, 82), Width = 75 };
                var no = new Button() { Text = "やめる", DialogResult = DialogResult.Cancel, Location = new Point(273, 82), Width = 75 };
                f.Controls.AddRange(new Control[] { l, t, ok, no }); f.AcceptButton = ok; f.CancelButton = no;
                // Enter and Esc map to the two buttons. Cancel returns null; OK with an empty box
                // returns an empty string.
                return f.ShowDialog(this) == DialogResult.OK ? t.Text : null;
            }
        }

        /// <summary>指定のフォルダへショートカットを置く 共通の小口。</summary>
        void AddShortcut(Environment.SpecialFolder where, string name, string done)
        {
            try
            {
                string link = Path.Combine(Environment.GetFolderPath(where), name);
                // WScript.Shell is created by late binding and driven through InvokeMember, so no
                // COM interop reference is needed.
                Type shellT = Type.GetTypeFromProgID("WScript.Shell");
                object shell = Activator.CreateInstance(shellT);
                object sc = shellT.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { link });
                Type t = sc.GetType();
                // Only the target path is set, so the shortcut runs the executable and dropped or
                // sent files arrive as arguments.
                t.InvokeMember("TargetPath", BindingFlags.SetProperty, null, sc, new object[] { Application.ExecutablePath });
                t.InvokeMember("Save", BindingFlags.InvokeMethod, null, sc, null);
                Say(done);
            }
            catch (Exception e) { Say("✖ 追加できませんでした: " + e.Message); }
        }

        void AddSendTo()
        {
            // Uses the shared shortcut helper with the user's SendTo folder.
            AddShortcut(Environment.SpecialFolder.SendTo, "ネコZIP（解凍・圧縮）.lnk",
                "✔ 右クリックの「送る」に「ネコZIP」を足しました（やめるときは「送る」フォルダのショートカットを消すだけ）");
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment for drag and drop, the file dialogs and
        /// COM calls.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm(args));
        }
    }
}
