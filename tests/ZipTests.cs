/*
 * Checks the Zip helpers that the jobs rely on, calling them directly on in-memory archives and
 * temp files rather than through the program. MakeZip builds a one-entry archive from a text file
 * in a MemoryStream, and Extract unpacks its first entry back to a UTF-8 string, so round trips
 * with Shift JIS names, passwords and damaged bytes can be tested without touching disk beyond the
 * source file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

namespace NekoZip.Tests
{
    // The rules in Zip.cs that the jobs rest on.
    public class ZipTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "nekozip-" + Path.GetRandomFileName())).FullName;
        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>
        /// Every call overwrites the same src.txt, which is safe because each archive is built
        /// before the next call.
        /// </summary>
        MemoryStream MakeZip(string name, string text, string password, bool sjis)
        {
            var src = Path.Combine(dir, "src.txt"); File.WriteAllText(src, text);
            var m = new MemoryStream();
            Zip.Create(m, new[] { new KeyValuePair<string, string>(name, src) }, password, sjis, null);
            return m;
        }

        static string Extract(MemoryStream zip, string password)
        {
            var o = new MemoryStream();
            Zip.Extract(zip, Zip.List(zip)[0], o, password);
            return Encoding.UTF8.GetString(o.ToArray());
        }

        [Fact]
        public void SingleRoot_only_when_everything_shares_one_top_folder_with_something_in_it()
        {
            // Backslash and forward-slash names are both counted under the top folder "a".
            Assert.Equal("a", Zip.SingleRoot(new[] { "a/", "a/b.txt", "a\\c\\d.txt" }));
            Assert.Null(Zip.SingleRoot(new[] { "a/b.txt", "c/d.txt" }));
            Assert.Null(Zip.SingleRoot(new[] { "a/b.txt", "x.txt" }));
            // A lone folder entry with nothing inside it gives no root.
            Assert.Null(Zip.SingleRoot(new[] { "a/" }));
        }

        [Fact]
        public void IsJunk_knows_mac_and_windows_leftovers()
        {
            // "THUMBS.DB" shows that the match ignores case.
            foreach (var n in new[] { "__MACOSX/a/b", "d/.DS_Store", "d\\._a.txt", "THUMBS.DB", "desktop.ini" }) Assert.True(Zip.IsJunk(n), n);
            // Only the exact names count: ".DS_Store.txt" is kept, and "_a.txt" lacks the "._"
            // prefix.
            foreach (var n in new[] { "a.txt", "d/.DS_Store.txt", "_a.txt" }) Assert.False(Zip.IsJunk(n), n);
        }

        [Fact]
        public void FreeName_numbers_a_taken_file_or_folder()
        {
            var zip = Path.Combine(dir, "a.zip");
            Assert.Equal(zip, Zip.FreeName(zip));
            File.WriteAllText(zip, "");
            Assert.Equal(Path.Combine(dir, "a (2).zip"), Zip.FreeName(zip));
            var folder = Directory.CreateDirectory(Path.Combine(dir, "b.c")).FullName;
            // The number goes after the folder's whole name, so "b.c" is not split into name and
            // extension.
            Assert.Equal(Path.Combine(dir, "b.c (2)"), Zip.FreeName(folder));
        }

        [Fact]
        public void DecodeName_reads_utf8_with_or_without_flag_else_shift_jis()
        {
            // 0x800 is general-purpose bit 11, the ZIP flag for UTF-8 names; the next two lines
            // show that names decode the same without it.
            Assert.Equal("ねこ.txt", Zip.DecodeName(Encoding.UTF8.GetBytes("ねこ.txt"), 0x800));
            Assert.Equal("ねこ.txt", Zip.DecodeName(Encoding.UTF8.GetBytes("ねこ.txt"), 0));
            Assert.Equal("ねこ.txt", Zip.DecodeName(Zip.Sjis.GetBytes("ねこ.txt"), 0));
        }

        [Fact]
        public void SafePath_stops_names_that_leave_the_folder()
        {
            // "C:x" is refused because a drive prefix would leave the target folder.
            foreach (var n in new[] { "../x", "a\\..\\..\\x", "C:x" }) Assert.Null(Zip.SafePath(dir, n));
            var ab = Path.Combine(dir, "a", "b.txt");
            Assert.Equal(ab, Zip.SafePath(dir, "a/b.txt"));
            Assert.Equal(ab, Zip.SafePath(dir, "a\\b.txt"));
            // A leading slash is dropped and the name stays inside the folder instead of becoming
            // absolute.
            Assert.Equal(Path.Combine(dir, "x"), Zip.SafePath(dir, "/x"));
        }

        [Fact]
        public void Shift_jis_names_are_written_without_the_utf8_flag_and_read_back()
        {
            var e = Zip.List(MakeZip("ねこ/にゃー.txt", "a", null, true))[0];
            Assert.Equal("ねこ/にゃー.txt", e.Name);
            Assert.False(e.Utf8);
        }

        [Fact]
        public void Password_is_needed_and_checked()
        {
            var zip = MakeZip("a.txt", "secret text", "neko", false);
            Assert.Equal("secret text", Extract(zip, "neko"));
            // With no password, the exception message itself is checked, not just its type.
            Assert.Equal("パスワードが必要です", Assert.Throws<UnauthorizedAccessException>(() => Extract(zip, null)).Message);
            // a wrong password passes the check byte once in 256 times, and then fails the CRC check
            var wrong = Record.Exception(() => Extract(zip, "inu"));
            Assert.True(wrong is InvalidDataException || wrong is UnauthorizedAccessException && wrong.Message == "パスワードが違います", "" + wrong);
        }

        [Fact]
        public void Damaged_entry_or_no_zip_is_refused()
        {
            var zip = MakeZip("a.txt", "abc", null, false);
            // For "a.txt" this is offset 35: the 30-byte fixed local header plus the 5-byte name.
            zip.GetBuffer()[30 + "a.txt".Length] ^= 1; // the first stored byte
            Assert.Throws<InvalidDataException>(() => Extract(zip, null));
            // Bytes with no ZIP structure are refused when listing, before any entry is read.
            Assert.Throws<InvalidDataException>(() => Zip.List(new MemoryStream(Encoding.UTF8.GetBytes("not a zip at all"))));
        }
    }
}
