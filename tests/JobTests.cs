/*
 * Runs NekoZip the way a user does, as a separate mono process on the built assembly, against
 * files made in a per-test temp folder that Dispose deletes. Put writes source files, MakeZip
 * builds archives directly through Zip.Create, Run launches the program and returns its trimmed
 * standard output, and Names reads a result back through Zip.List. Each test then checks the
 * printed status line together with the files and folders left on disk, so packing, unzipping,
 * naming, passwords and error reporting are covered from the outside.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace NekoZip.Tests
{
    // Each job as a user runs it: the built NekoZip.exe under mono, on files made in a temp folder.
    public class JobTests : IDisposable
    {
        /// <summary>
        /// A random name under the system temp path gives each test instance its own folder, so
        /// tests cannot see each other's files.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "nekozip-" + Path.GetRandomFileName())).FullName;
        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>
        /// Creates any missing parent folders first and returns the full path, so a call like
        /// Put("dir/sub/b.txt", "b") needs no setup.
        /// </summary>
        string Put(string rel, string text)
        {
            var p = Path.Combine(dir, rel);
            Directory.CreateDirectory(Path.GetDirectoryName(p));
            File.WriteAllText(p, text);
            return p;
        }

        string Run(params string[] args)
        {
            // Every argument is wrapped in double quotes so paths with spaces stay one argument,
            // and the working directory is the temp folder so relative names like "top.zip"
            // resolve there.
            var psi = new ProcessStartInfo("mono", "\"" + typeof(Zip).Assembly.Location + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, StandardOutputEncoding = Encoding.UTF8 };
            // Forces a UTF-8 locale so the check marks and Japanese messages come back through
            // standard output intact.
            psi.EnvironmentVariables["LANG"] = "C.UTF-8";
            using (var p = Process.Start(psi))
            {
                // Standard error is drained asynchronously as well, so a full error pipe cannot
                // block the child while only standard output is awaited.
                var output = p.StandardOutput.ReadToEndAsync(); p.StandardError.ReadToEndAsync();
                // Sixty seconds, after which the process is killed and the test fails rather than
                // hanging.
                if (!p.WaitForExit(60000)) { p.Kill(); Assert.Fail("NekoZip did not exit"); }
                return output.Result.Trim();
            }
        }

        static string[] Names(string zip)
        {
            // Ordinal sorting gives a fixed order, so "dir/" comes before "dir/a.txt" in the
            // expected arrays.
            using (var f = File.OpenRead(zip)) return Zip.List(f).Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        // A zip whose source files are made beside it in src/ (a null text makes a folder entry).
        string MakeZip(string rel, params string[] namesAndTexts)
        {
            var files = new List<KeyValuePair<string, string>>();
            // Arguments come in name/text pairs; a file is written under src/<zip name>/<entry
            // name>, so "top/sub/b.txt" in "top.zip" lands in src/top.zip/top/sub/b.txt.
            for (int i = 0; i < namesAndTexts.Length; i += 2)
                files.Add(new KeyValuePair<string, string>(namesAndTexts[i],
                    namesAndTexts[i + 1] == null ? null : Put(Path.Combine("src", rel, namesAndTexts[i]), namesAndTexts[i + 1])));
            // The second is even because ZIP's DOS time keeps two-second steps, so 5:06:08
            // survives the round trip checked after unzipping.
            File.SetLastWriteTime(files.Last().Value, new DateTime(2020, 3, 4, 5, 6, 8));
            var zip = Path.Combine(dir, rel);
            using (var f = File.Create(zip)) Zip.Create(f, files, null, false, null);
            return zip;
        }

        [Fact]
        public void Pack_folder_leaves_out_junk_and_keeps_folders()
        {
            Put("dir/a.txt", "a"); Put("dir/sub/b.txt", "b"); Put("dir/.DS_Store", "x");
            // given from its parent folder with a trailing separator, as the shell completes it
            var line = Run("--quiet", "dir" + Path.DirectorySeparatorChar);
            Assert.StartsWith("✔", line);
            // The .DS_Store file is absent while both folders get their own entries.
            Assert.Equal(new[] { "dir/", "dir/a.txt", "dir/sub/", "dir/sub/b.txt" }, Names(Path.Combine(dir, "dir.zip")));
            Put("v1.2/c.txt", "c"); // a dot in the folder's name stays in the ZIP's name
            Run("--quiet", "v1.2");
            Assert.Equal(new[] { "v1.2/", "v1.2/c.txt" }, Names(Path.Combine(dir, "v1.2.zip")));
        }

        [Fact]
        public void Pack_of_only_junk_writes_nothing()
        {
            // With only junk given, the error line is printed and no .zip file is left behind.
            Assert.Equal("✖ 圧縮する物がありません", Run("--quiet", Put(".DS_Store", "x")));
            Assert.Empty(Directory.GetFiles(dir, "*.zip"));
        }

        [Fact]
        public void Send_to_packs_hidden_and_closes_by_itself()
        {
            // Without --quiet the run must still end by itself within Run's time limit.
            Run(Put("a.txt", "a"));
            Assert.True(File.Exists(Path.Combine(dir, "a.zip")));
        }

        [Fact]
        public void Unzip_beside_itself_under_its_top_folder_or_a_folder_named_after_it()
        {
            // Everything sits under "top/", so extraction goes to dir/top rather than dir/top/top.
            var zip = MakeZip("top.zip", "top/", null, "top/sub/", null, "top/sub/b.txt", "b");
            Assert.StartsWith("✔ 1個を解凍しました", Run("--quiet", zip));
            var b = Path.Combine(dir, "top", "sub", "b.txt");
            Assert.Equal("b", File.ReadAllText(b));
            Assert.Equal(new DateTime(2020, 3, 4, 5, 6, 8), File.GetLastWriteTime(b));
            // dir/top already exists from the first run, so the second extraction is numbered "top
            // (2)".
            Run("--quiet", "top.zip"); // from the folder it lies in
            Assert.Equal("b", File.ReadAllText(Path.Combine(dir, "top (2)", "sub", "b.txt")));
            // A loose file with no shared top folder is extracted into a folder named after the
            // zip, here "one".
            Run("--quiet", MakeZip("one.zip", "a.txt", "a"));
            Assert.Equal("a", File.ReadAllText(Path.Combine(dir, "one", "a.txt")));
        }

        [Fact]
        public void Pack_and_unzip_with_a_password()
        {
            var a = Put("pw/a.txt", "a"); var b = Put("pw/b.txt", "b");
            // Two files from pw/ become pw/pw.zip, named after their folder and placed inside it.
            Assert.EndsWith("（パスワード付き）", Run("--quiet", "--password=neko", a, b));
            var zip = Path.Combine(dir, "pw", "pw.zip");
            using (var f = File.OpenRead(zip)) Assert.All(Zip.List(f), e => Assert.True(e.Encrypted));
            Run("--quiet", "--password=neko", zip);
            // The password archive has no top folder, so it unpacks into pw/pw.
            Assert.Equal("b", File.ReadAllText(Path.Combine(dir, "pw", "pw", "b.txt")));
        }

        [Fact]
        public void Unzip_several_reports_the_one_that_failed()
        {
            var one = MakeZip("one.zip", "a.txt", "a"); var two = MakeZip("two.zip", "b.txt", "b");
            // The broken archive sits between two good ones, which shows that one failure does not
            // stop the rest.
            var line = Run("--quiet", one, Put("bad.zip", "no zip"), two);
            Assert.StartsWith("⚠", line); Assert.Contains("bad.zip", line);
            Assert.True(File.Exists(Path.Combine(dir, "one", "a.txt")) && File.Exists(Path.Combine(dir, "two", "b.txt")));
        }
    }
}
