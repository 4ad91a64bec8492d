/*
 * Reads and writes ZIP archives, and adds helpers for entry names, output paths and DOS
 * timestamps. List finds the end-of-central-directory record near the end of the stream and parses
 * each central-directory record into an Entry. Extract takes one such Entry, seeks to its local
 * header and reads exactly its compressed bytes through SubStream. If the entry is encrypted it
 * decrypts them with ZipCrypto via CryptoReadStream, then inflates them and checks the size and
 * CRC-32. Create writes each file's local header and data straight to the output while building
 * the central directory in memory, then appends that directory and the end record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace NekoZip
{
    /// <summary>
    /// One central-directory record as parsed by List; the 32-bit size and offset fields are
    /// widened to long, and Name is already decoded by DecodeName.
    /// </summary>
    public class Entry
    {
        public string Name;
        public bool IsDir, Encrypted, Utf8;
        public int Method;          // 0=保存のまま, 8=deflate, 99=AES(未対応)
        /// <summary>
        /// General-purpose bit flags: bit 0 marks encryption, 0x8 picks which byte checks the
        /// password in Extract, and 0x800 marks a UTF-8 name.
        /// </summary>
        public int Flags;
        public uint Crc, DosTime;
        public long CSize, USize, Offset;
    }

    public static class Zip
    {
        /// <summary>
        /// Built once when the type initialises, with the reflected CRC-32 polynomial 0xEDB88320
        /// that ZIP uses.
        /// </summary>
        static readonly uint[] CrcTable = MakeTable();
        public static Encoding Sjis = Encoding.GetEncoding(932);
        /// <summary>
        /// Throws DecoderFallbackException on invalid bytes instead of substituting, which is how
        /// DecodeName detects that a name is not UTF-8.
        /// </summary>
        static readonly Encoding StrictUtf8 = new UTF8Encoding(false, true);
        static uint[] MakeTable()
        {
            var t = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[i] = c;
            }
            return t;
        }
        /// <summary>
        /// One table-driven CRC-32 step; callers start from 0xFFFFFFFF and invert the result at the
        /// end, while ZipCrypto uses it on raw key values with no inversion.
        /// </summary>
        public static uint Crc(uint crc, byte b) { return CrcTable[(crc ^ b) & 0xff] ^ (crc >> 8); }

        // 名前を読む。UTF-8（目印あり）→UTF-8→Shift_JIS の順で
        public static string DecodeName(byte[] b, int flags)
        {
            // With the 0x800 flag the lenient decoder is used, so bad bytes are replaced rather
            // than thrown; the result is normalised to composed form, as is the strict UTF-8 path
            // below.
            if ((flags & 0x800) != 0) return Encoding.UTF8.GetString(b).Normalize(NormalizationForm.FormC);
            // Names made only of ASCII bytes skip the UTF-8 attempt and go straight to Shift_JIS.
            if (b.Any(x => x >= 0x80))
                try { return StrictUtf8.GetString(b).Normalize(NormalizationForm.FormC); }
                catch (DecoderFallbackException) { }
            return Sjis.GetString(b);
        }

        // __MACOSX 一式、.DS_Store、._*、Thumbs.db、desktop.ini は Mac/Win の落とし物なので、展開時に自動で除く
        public static bool IsJunk(string name)
        {
            var n = name.Replace('\\', '/');
            if (n.StartsWith("__MACOSX/") || n == "__MACOSX") return true;
            // Trailing slashes are trimmed first, so a directory entry such as "a/._x/" yields
            // "._x"; with no slash, LastIndexOf gives -1 and Substring(0) keeps the whole name.
            var leaf = n.TrimEnd('/'); leaf = leaf.Substring(leaf.LastIndexOf('/') + 1);
            return leaf == ".DS_Store" || leaf.StartsWith("._") ||
                   leaf.Equals("Thumbs.db", StringComparison.OrdinalIgnoreCase) ||
                   leaf.Equals("desktop.ini", StringComparison.OrdinalIgnoreCase);
        }

        // パスを安全な組み合わせだけにする（..や絶対パスはここで止める）
        public static string SafePath(string dest, string name)
        {
            // Leading separators are stripped, so an absolute name like "/etc/x" becomes relative
            // to dest.
            var n = name.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);
            // The colon test rejects drive-qualified names such as "C:x"; null tells the caller to
            // skip the entry.
            if (n.Length == 0 || n.Contains(':') || n.IndexOfAny(Path.GetInvalidPathChars()) >= 0) return null;
            // baseDir ends in exactly one separator, so dest "C:\out" becomes "C:\out\" and
            // "C:\out2\a" fails the prefix test.
            var baseDir = Path.GetFullPath(dest).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string p;
            // GetFullPath collapses "..", so "a/../../x" resolves above baseDir and is rejected
            // below.
            try { p = Path.GetFullPath(Path.Combine(baseDir, n)); }
            catch (Exception) { return null; }
            // The second test lets through a name that resolves to dest itself, such as "a/..".
            // The prefix test ignores case.
            if (!p.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase)
                && p + Path.DirectorySeparatorChar != baseDir) return null;
            return p;
        }

        // 中のファイルがぜんぶ1つのフォルダの下にある → そのフォルダ名を返す（そうでなければ null）
        public static string SingleRoot(IEnumerable<string> names)
        {
            string root = null; bool anyDeeper = false;
            foreach (var name in names)
            {
                var n = name.Replace('\\', '/');
                int i = n.IndexOf('/');
                // A non-empty name with no slash, or one starting with a slash, lies at the top
                // level, so there is no single root; empty names are skipped.
                if (i <= 0) { if (n.Length > 0) return null; continue; } // 中身が直接ある／名なし
                var top = n.Substring(0, i);
                if (root == null) root = top; else if (root != top) return null;
                // A bare "a/" does not count, so an archive holding only folder "a/" gives null,
                // while {"a/", "a/x.txt"} gives "a".
                if (n.Length > i + 1) anyDeeper = true;
            }
            return anyDeeper ? root : null;
        }

        /// <summary>
        /// Returns path unchanged when nothing exists there; otherwise tries "stem (2)ext", "stem
        /// (3)ext" and so on until neither a file nor a directory has that name.
        /// </summary>
        public static string FreeName(string path)
        {
            if (!File.Exists(path) && !Directory.Exists(path)) return path;
            var dir = Path.GetDirectoryName(path);
            var stem = Path.GetFileNameWithoutExtension(path);
            var ext = Path.GetExtension(path);
            // Directories keep their whole name as the stem, so folder "v1.2" becomes "v1.2 (2)",
            // not "v1 (2).2".
            if (Directory.Exists(path) && !File.Exists(path)) { stem = Path.GetFileName(path); ext = ""; }
            for (int i = 2; ; i++)
            {
                var c = Path.Combine(dir, stem + " (" + i + ")" + ext);
                if (!File.Exists(c) && !Directory.Exists(c)) return c;
            }
        }

        // 目次を読む
        public static List<Entry> List(Stream s)
        {
            long size = s.Length;
            // The end record is 22 bytes plus a comment of at most 65535 bytes, so it starts
            // within the last 65557 bytes.
            int tail = (int)Math.Min(size, 65557);
            var buf = new byte[tail];
            s.Seek(size - tail, SeekOrigin.Begin);
            ReadFull(s, buf, tail);
            int eocd = -1;
            // Scans backward from the last position a 22-byte record could start, so the "PK\5\6"
            // signature nearest the end wins.
            for (int i = tail - 22; i >= 0; i--)
                if (buf[i] == 0x50 && buf[i + 1] == 0x4b && buf[i + 2] == 0x05 && buf[i + 3] == 0x06) { eocd = i; break; }
            if (eocd < 0) throw new InvalidDataException("ZIP ではないか、壊れています（終わりの印がありません）");
            // Reads the total entry count, the directory size and the directory offset from fixed
            // positions in the end record.
            int n = BitConverter.ToUInt16(buf, eocd + 10);
            uint dirSize = BitConverter.ToUInt32(buf, eocd + 12), dirOff = BitConverter.ToUInt32(buf, eocd + 16);
            // All-ones values in these fields are the ZIP64 markers.
            if (dirOff == 0xFFFFFFFF || n == 0xFFFF) throw new InvalidDataException("4GB を超える ZIP（ZIP64）にはまだ対応していません");
            // The long cast keeps offset plus size from wrapping around in uint arithmetic.
            if ((long)dirOff + dirSize > size) throw new InvalidDataException("ZIP の目次が壊れています");
            s.Seek(dirOff, SeekOrigin.Begin);
            var dir = new byte[dirSize];
            ReadFull(s, dir, (int)dirSize);
            var list = new List<Entry>();
            int p = 0;
            for (int i = 0; i < n; i++)
            {
                // Each record has a fixed 46-byte part followed by name, extra field and comment,
                // and is bounds-checked before any field is read.
                if ((long)p + 46 > dir.Length || BitConverter.ToUInt32(dir, p) != 0x02014b50) throw new InvalidDataException("ZIP の目次が壊れています");
                var e = new Entry
                {
                    Flags = BitConverter.ToUInt16(dir, p + 8), Method = BitConverter.ToUInt16(dir, p + 10),
                    DosTime = BitConverter.ToUInt32(dir, p + 12), Crc = BitConverter.ToUInt32(dir, p + 16),
                    CSize = BitConverter.ToUInt32(dir, p + 20), USize = BitConverter.ToUInt32(dir, p + 24),
                    Offset = BitConverter.ToUInt32(dir, p + 42)
                };
                // The extra and comment lengths are used only to step to the next record.
                int nl = BitConverter.ToUInt16(dir, p + 28), xl = BitConverter.ToUInt16(dir, p + 30), cl = BitConverter.ToUInt16(dir, p + 32);
                if ((long)p + 46 + nl > dir.Length) throw new InvalidDataException("ZIP の目次が壊れています");
                var nb = new byte[nl]; Array.Copy(dir, p + 46, nb, 0, nl);
                e.Name = DecodeName(nb, e.Flags);
                e.Utf8 = (e.Flags & 0x800) != 0;
                e.Encrypted = (e.Flags & 1) != 0;
                // An entry counts as a directory only by a trailing slash or backslash in its
                // name.
                e.IsDir = e.Name.EndsWith("/") || e.Name.EndsWith("\\");
                list.Add(e);
                p += 46 + nl + xl + cl;
            }
            return list;
        }
        /// <summary>
        /// Stream.Read may return fewer bytes than asked, so this loops until n bytes arrive and
        /// throws if the stream ends first.
        /// </summary>
        static void ReadFull(Stream s, byte[] b, int n)
        {
            int got = 0;
            while (got < n) { int k = s.Read(b, got, n - got); if (k <= 0) throw new EndOfStreamException("ZIP が途中で切れています"); got += k; }
        }

        // 1件の中身を書き出す（検査しながら）
        public static void Extract(Stream s, Entry en, Stream output, string password)
        {
            s.Seek(en.Offset, SeekOrigin.Begin);
            var lh = new byte[30]; ReadFull(s, lh, 30);
            if (BitConverter.ToUInt32(lh, 0) != 0x04034b50) throw new InvalidDataException(en.Name + " の場所が壊れています");
            // The local header's own name and extra lengths, at 26 and 28, are used to skip to the
            // data because they may differ from the central record's.
            s.Seek(BitConverter.ToUInt16(lh, 26) + BitConverter.ToUInt16(lh, 28), SeekOrigin.Current);
            if (en.Method == 99) throw new NotSupportedException("AES の暗号（WinZip 形式）にはまだ対応していません");
            if (en.Method != 0 && en.Method != 8) throw new NotSupportedException("この圧縮のしかた（" + en.Method + "）には対応していません");
            // Caps reading at CSize so decryption and inflation cannot run into the next entry's
            // bytes.
            Stream ds = new SubStream(s, en.CSize);
            ZipCrypto zc = null;
            if (en.Encrypted)
            {
                if (string.IsNullOrEmpty(password)) throw new UnauthorizedAccessException("パスワードが必要です");
                zc = new ZipCrypto(password);
                // After decrypting the 12-byte header, its last byte must match the check byte:
                // with flag 0x8 the high byte of the DOS time, otherwise the CRC's top byte, which
                // is what Create writes.
                var hdr = new byte[12]; ReadFull(ds, hdr, 12); zc.Decrypt(hdr, 12);
                byte check = (en.Flags & 8) != 0 ? (byte)(en.DosTime >> 8) : (byte)(en.Crc >> 24);
                // One byte matches by chance for about 1 in 256 wrong passwords; those reach the
                // CRC test at the end instead.
                if (hdr[11] != check) throw new UnauthorizedAccessException("パスワードが違います");
                ds = new CryptoReadStream(ds, zc);
            }
            // Decryption wraps the compressed bytes, so inflation is layered on top of the
            // decrypting stream.
            if (en.Method == 8) ds = new DeflateStream(ds, CompressionMode.Decompress);
            var buf = new byte[81920];
            uint crc = 0xffffffff; long got = 0;
            int n;
            while ((n = ds.Read(buf, 0, buf.Length)) > 0)
            {
                for (int i = 0; i < n; i++) crc = Crc(crc, buf[i]);
                output.Write(buf, 0, n);
                got += n;
                // Allows 1024 bytes of slack over the declared size before aborting; bytes already
                // written stay in output.
                if (got > en.USize + 1024) throw new InvalidDataException(en.Name + " が書かれた大きさより大きくなりました（危ない ZIP の可能性）");
            }
            if ((crc ^ 0xffffffff) != en.Crc) throw new InvalidDataException(en.Name + " の中身が壊れています（またはパスワード違い）");
        }

        // 作る
        public static void Create(Stream outp, IList<KeyValuePair<string, string>> files, string password, bool sjisNames, Action<int, int> progress)
        {
            // The central directory is buffered in memory because its offset is known only after
            // every entry's data is written.
            var central = new MemoryStream();
            var cw = new BinaryWriter(central);
            var w = new BinaryWriter(outp);
            int n = 0;
            // A count of 0xFFFF would be read back by List as the ZIP64 marker.
            if (files.Count >= 0xFFFF) throw new NotSupportedException("入れる物が " + files.Count + " 個あります（65535 個からは まだ対応していません）");
            var rng = RandomNumberGenerator.Create();
            foreach (var f in files)
            {
                // A null Value marks a directory; otherwise Value is the source file path and Key
                // the name inside the archive.
                bool isDir = f.Value == null;
                var name = f.Key.Replace('\\', '/') + (isDir && !f.Key.EndsWith("/") && !f.Key.EndsWith("\\") ? "/" : "");
                var nb = sjisNames ? Sjis.GetBytes(name) : Encoding.UTF8.GetBytes(name);
                // The UTF-8 flag is set only for non-ASCII UTF-8 names; Shift_JIS names are never
                // flagged, so DecodeName falls back to Shift_JIS for them once strict UTF-8 fails.
                bool nonAscii = !sjisNames && nb.Any(x => x >= 0x80);
                ushort flags = (ushort)((nonAscii ? 0x800 : 0) | (password != null && !isDir ? 1 : 0));
                uint dosTime = ToDos(isDir ? DateTime.Now : File.GetLastWriteTime(f.Value));
                uint crc = 0xffffffff; long usize = 0; ushort method = 0; long csize = 0;
                string tmp = null;
                try
                {
                    if (!isDir)
                    {
                        // Each file is compressed to a temp file first, because the local header
                        // written before the data needs the CRC and both sizes and no data
                        // descriptor follows.
                        tmp = Path.GetTempFileName();
                        using (var src = File.OpenRead(f.Value))
                        using (var comp = new FileStream(tmp, FileMode.Create))
                        using (var def = new DeflateStream(comp, CompressionLevel.Optimal, true))
                        {
                            var buf = new byte[81920]; int m;
                            while ((m = src.Read(buf, 0, buf.Length)) > 0)
                            { for (int i = 0; i < m; i++) crc = Crc(crc, buf[i]); def.Write(buf, 0, m); usize += m; }
                        }
                        csize = new FileInfo(tmp).Length;
                        method = 8;
                        // For example, data that deflates from 100 to 105 bytes is stored raw,
                        // with csize 100, and the original file is read again below.
                        if (csize >= usize) { method = 0; csize = usize; } // 圧縮すると大きくなるなら、そのまま入れる
                    }
                    crc ^= 0xffffffff; if (isDir) crc = 0;
                    long offset = outp.Position;
                    // An encrypted entry's compressed size includes its 12-byte encryption header
                    // in both the local and the central record.
                    long hdr = (flags & 1) != 0 ? 12 : 0;
                    if (usize > 0xFFFFFFFF) throw new NotSupportedException(f.Key + " が 4GB を超えています（まだ対応していません）");
                    w.Write((uint)0x04034b50);
                    w.Write((ushort)20); w.Write(flags); w.Write(method); w.Write(dosTime);
                    w.Write(crc); w.Write((uint)(csize + hdr)); w.Write((uint)usize);
                    w.Write((ushort)nb.Length); w.Write((ushort)0);
                    w.Write(nb);
                    if (!isDir)
                    {
                        ZipCrypto z = null;
                        if ((flags & 1) != 0)
                        {
                            z = new ZipCrypto(password);
                            var hdr12 = new byte[12];
                            rng.GetBytes(hdr12);
                            // The CRC is already known from the compression pass, so its top byte
                            // can fill the check byte that Extract compares.
                            hdr12[11] = (byte)(crc >> 24);
                            z.Encrypt(hdr12, 12); w.Write(hdr12);
                        }
                        using (var src = method == 8 ? File.OpenRead(tmp) : File.OpenRead(f.Value))
                        {
                            var buf = new byte[81920]; int m;
                            while ((m = src.Read(buf, 0, buf.Length)) > 0)
                            {
                                // Encryption advances the key state byte by byte, so all buffers
                                // must pass through the same ZipCrypto in order.
                                if (z != null) z.Encrypt(buf, m);
                                w.Write(buf, 0, m);
                            }
                        }
                    }
                    // 目次のほう
                    cw.Write((uint)0x02014b50);
                    // Version made by and version needed are both 2.0; the zeros that follow are
                    // the extra and comment lengths, start disk and internal attributes.
                    cw.Write((ushort)20); cw.Write((ushort)20); cw.Write(flags); cw.Write(method); cw.Write(dosTime);
                    cw.Write(crc); cw.Write((uint)(csize + hdr)); cw.Write((uint)usize);
                    cw.Write((ushort)nb.Length); cw.Write((ushort)0); cw.Write((ushort)0); cw.Write((ushort)0); cw.Write((ushort)0);
                    // 0x10 is the MS-DOS directory attribute and 0x20 the archive attribute.
                    cw.Write(isDir ? (uint)0x10 : 0x20u);  // 外部属性: フォルダ／ファイルの印
                    cw.Write((uint)offset);
                    cw.Write(nb);
                    n++;
                    // Reports (entries done, total) after each entry is fully written.
                    if (progress != null) progress(n, files.Count);
                }
                finally { if (tmp != null) File.Delete(tmp); } // 途中で止まっても 一時ファイルは消す
            }
            // 目次を書く
            long cdOffset = outp.Position;
            if (cdOffset >= 0xFFFFFFFF) throw new NotSupportedException("ZIP が 4GB を超えます（まだ対応していません）");
            central.Position = 0;
            central.CopyTo(outp);
            w.Write((uint)0x06054b50);
            // Single-disk archive: both disk numbers are 0 and the entry counts for this disk and
            // in total are equal.
            w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)files.Count); w.Write((ushort)files.Count);
            // The comment length is 0, so the end record occupies the last 22 bytes that List
            // scans first.
            w.Write((uint)central.Length); w.Write((uint)cdOffset); w.Write((ushort)0);
            w.Flush();
        }

        // 日時
        public static uint ToDos(DateTime t)
        {
            // The DOS year field counts from 1980, so earlier times are clamped to 1 January 1980.
            if (t.Year < 1980) t = new DateTime(1980, 1, 1);
            // Seconds are halved, giving 2-second resolution; 13:45:31 packs as 13<<11 | 45<<5 |
            // 15.
            return (uint)(((t.Year - 1980) << 25) | (t.Month << 21) | (t.Day << 16) | (t.Hour << 11) | (t.Minute << 5) | (t.Second / 2));
        }
        public static DateTime FromDos(uint d)
        {
            // Fields such as month 0 make the constructor throw, and the current time is returned
            // instead.
            try { return new DateTime(((int)(d >> 25)) + 1980, (int)((d >> 21) & 15), (int)((d >> 16) & 31), (int)((d >> 11) & 31), (int)((d >> 5) & 63), ((int)(d & 31)) * 2); }
            catch (Exception) { return DateTime.Now; }
        }
    }

    // ZIP のパスワード（古い方式: 人に読まされない程度）
    public class ZipCrypto
    {
        /// <summary>
        /// Fixed starting keys of the traditional PKWARE encryption; the password bytes are then
        /// mixed in.
        /// </summary>
        uint k0 = 0x12345678, k1 = 0x23456789, k2 = 0x34567890;
        public ZipCrypto(string pw)
        {
            foreach (byte b in Encoding.UTF8.GetBytes(pw)) Update(b);
        }
        void Update(byte b)
        {
            k0 = Zip.Crc(k0, b);
            // The multiply overflows and wraps in uint arithmetic, which the key schedule depends
            // on.
            k1 = (k1 + (k0 & 0xff)) * 134775813 + 1;
            k2 = Zip.Crc(k2, (byte)(k1 >> 24));
        }
        /// <summary>
        /// The keystream byte depends only on the low 16 bits of k2.
        /// </summary>
        byte Key() { uint t = (k2 | 2) & 0xffff; return (byte)((t * (t ^ 1)) >> 8); }
        /// <summary>
        /// The state is updated with each decrypted (plain) byte, the same sequence Encrypt feeds,
        /// so the two are inverses.
        /// </summary>
        public void Decrypt(byte[] b, int n) { for (int i = 0; i < n; i++) { b[i] ^= Key(); Update(b[i]); } }
        public void Encrypt(byte[] b, int n) { for (int i = 0; i < n; i++) { byte plain = b[i]; b[i] ^= Key(); Update(plain); } }
    }

    // 読みながら解く（ZipCrypto）
    internal class CryptoReadStream : Stream
    {
        /// <summary>
        /// The ZipCrypto is shared with Extract, which has already run the 12 header bytes through
        /// it, so the key state continues from there.
        /// </summary>
        readonly Stream s; readonly ZipCrypto z;
        public CryptoReadStream(Stream s, ZipCrypto z) { this.s = s; this.z = z; }
        public override int Read(byte[] b, int o, int c)
        {
            int n = s.Read(b, o, c);
            // Decrypt works from index 0, so the bytes read are copied out, decrypted and copied
            // back at offset o.
            if (n > 0) { var t = new byte[n]; Array.Copy(b, o, t, 0, n); z.Decrypt(t, n); Array.Copy(t, 0, b, o, n); }
            return n;
        }
        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return false; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override void Flush() { }
        public override long Seek(long a, SeekOrigin b) { throw new NotSupportedException(); }
        public override void SetLength(long v) { throw new NotSupportedException(); }
        public override void Write(byte[] b, int o, int c) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Exposes only the next len bytes of s from its current position and reports end of stream
    /// after that, even if s has more data.
    /// </summary>
    internal class SubStream : Stream
    {
        readonly Stream s; long left;
        public SubStream(Stream s, long len) { this.s = s; left = len; }
        public override int Read(byte[] b, int o, int c)
        {
            if (left <= 0) return 0;
            // Math.Min(c, left) never exceeds c, so the cast to int cannot overflow; left drops by
            // what was actually read.
            int n = s.Read(b, o, (int)Math.Min(c, left));
            left -= n;
            return n;
        }
        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return false; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override void Flush() { }
        public override long Seek(long a, SeekOrigin b) { throw new NotSupportedException(); }
        public override void SetLength(long v) { throw new NotSupportedException(); }
        public override void Write(byte[] b, int o, int c) { throw new NotSupportedException(); }
    }
}
