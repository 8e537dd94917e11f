// Stand-in for Chilkat.Zip and Chilkat.ZipEntry (outside library that no registry serves): the called members over DotNetZip; UnlockComponent always refuses.
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using Ionic.Zlib;

namespace Chilkat
{
    public class Zip : IDisposable
    {
        private ZipFile _zip;
        private readonly List<string[]> _appended = new List<string[]>();
        private readonly HashSet<string> _noCompressExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private int _compressionLevel = 6;
        private string _password;

        public string FileName { get; set; } = "";
        public string AppendFromDir { get; set; } = "";
        public int Encryption { get; set; }
        public int EncryptKeyLength { get; set; } = 128;
        public string EncryptPassword { get; set; } = "";
        public string LastErrorText { get; private set; } = "";
        public int FileCount => _zip?.Count ?? 0;

        public bool UnlockComponent(string unlockCode)
        {
            LastErrorText = "UnlockComponent: the ZIP component is not unlocked (no licence).";
            return false;
        }

        public bool IsUnlocked() => false;

        public bool NewZip(string zipPath)
        {
            CloseZip();
            _zip = new ZipFile();
            FileName = zipPath;
            return true;
        }

        public bool OpenZip(string zipPath) => Try(() =>
        {
            CloseZip();
            _zip = ZipFile.Read(Local(zipPath));
            FileName = zipPath;
        });

        public void SetPassword(string password) => _password = password;

        public void AddNoCompressExtension(string fileExtension) => _noCompressExtensions.Add(fileExtension.TrimStart('.'));

        public void SetCompressionLevel(int level) => _compressionLevel = level;

        public ZipEntry GetEntryByName(string entryName)
        {
            var entry = _zip?[Local(entryName)];
            return entry == null ? null : new ZipEntry(entry.FileName);
        }

        public bool AppendOneFileOrDir(string fileOrDirPath, bool saveExtraPath) => Try(() =>
        {
            string path = Local(fileOrDirPath);
            bool relative = !Path.IsPathRooted(path);
            string source = relative ? Path.Combine(Local(AppendFromDir ?? ""), path) : path;
            string folder = saveExtraPath && relative ? Path.GetDirectoryName(path) : "";
            _zip = _zip ?? new ZipFile();
            Add(_zip, source, folder);
            _appended.Add(new[] { source, folder });
        });

        public bool QuickAppend(string zipPath) => Try(() =>
        {
            using (var target = ZipFile.Read(Local(zipPath)))
            {
                foreach (string[] appended in _appended)
                    Add(target, appended[0], appended[1]);
                target.Save();
            }
        });

        public bool WriteZip() => Try(() => _zip?.Save(Local(FileName)));

        public bool WriteZipAndClose()
        {
            bool written = WriteZip();
            CloseZip();
            return written;
        }

        public void CloseZip()
        {
            _zip?.Dispose();
            _zip = null;
            _appended.Clear();
        }

        public void Dispose() => CloseZip();

        private void Add(ZipFile zip, string source, string folder)
        {
            if (!File.Exists(source))
                throw new FileNotFoundException("File not found: " + source);
            var entry = zip.UpdateFile(source, folder);
            entry.CompressionLevel = _noCompressExtensions.Contains(Path.GetExtension(source).TrimStart('.'))
                ? CompressionLevel.None
                : (CompressionLevel)_compressionLevel;
            if (Encryption == 4)
            {
                entry.Password = EncryptPassword;
                entry.Encryption = EncryptKeyLength == 128 ? EncryptionAlgorithm.WinZipAes128 : EncryptionAlgorithm.WinZipAes256;
            }
        }

        private static string Local(string path) => path.Replace('\\', '/');

        private bool Try(Action action)
        {
            try
            {
                action();
                LastErrorText = "";
                return true;
            }
            catch (Exception e)
            {
                LastErrorText = e.Message;
                return false;
            }
        }
    }

    public class ZipEntry
    {
        internal ZipEntry(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }
}
