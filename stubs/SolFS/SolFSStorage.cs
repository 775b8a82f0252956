// Stand-in for the SolFS storage class (the commercial SolFS product is not available here): a
// file system of folders and files kept inside one storage file, which is a ZIP archive here.
// Folders are entries ending in '/'; both '/' and '\' separate path parts.
using System.IO.Compression;
using System.IO.Enumeration;

namespace SolFS
{
    public class SolFSStorage : IDisposable
    {
        private FileStream? _file;
        private ZipArchive? _zip;

        public string FileName { get; set; } = "";

        // The stand-in makes and checks no key.
        public static void SetRegistrationKey(string key) { }

        public void Open(StorageOpenMode mode)
        {
            var fileMode = mode == StorageOpenMode.omCreateNew ? FileMode.CreateNew : FileMode.Open;
            _file = new FileStream(FileName, fileMode, FileAccess.ReadWrite, FileShare.None);
            _zip = new ZipArchive(_file, ZipArchiveMode.Update);
        }

        public void CreateDirectory(string path)
        {
            var name = Normalize(path);
            if (!DirectoryExists(Parent(name)))
                throw new DirectoryNotFoundException("No folder for: " + path);
            if (Zip.GetEntry(name + "/") == null)
                Zip.CreateEntry(name + "/");
        }

        // mask is "<folder><sep><pattern>"; lists the files and folders directly in that folder.
        public bool FindFirst(string mask, int attributes, ref StorageSearch search)
        {
            var normalized = Normalize(mask);
            var folder = Parent(normalized);
            var pattern = normalized.Substring(folder.Length == 0 ? 0 : folder.Length + 1);
            var prefix = folder.Length == 0 ? "" : folder + "/";
            search.Matches = Zip.Entries
                .Select(e => e.FullName)
                .Where(n => n.Length > prefix.Length && n.StartsWith(prefix, StringComparison.Ordinal))
                .Select(n => n.Substring(prefix.Length).TrimEnd('/'))
                .Where(n => !n.Contains('/') && FileSystemName.MatchesSimpleExpression(pattern, n))
                .Distinct()
                .ToArray();
            search.Index = -1;
            return FindNext(ref search);
        }

        public bool FindNext(ref StorageSearch search)
        {
            if (search.Matches == null || ++search.Index >= search.Matches.Length)
                return false;
            search.FileName = search.Matches[search.Index];
            return true;
        }

        public void Dispose()
        {
            _zip?.Dispose();
            _file?.Dispose();
            _zip = null;
            _file = null;
        }

        internal byte[] ReadFile(string path)
        {
            var entry = Zip.GetEntry(Normalize(path)) ?? throw new FileNotFoundException("File not found in storage: " + path);
            using var source = entry.Open();
            using var bytes = new MemoryStream();
            source.CopyTo(bytes);
            return bytes.ToArray();
        }

        internal void WriteFile(string path, byte[] contents, CompressionLevel level)
        {
            var name = Normalize(path);
            if (!DirectoryExists(Parent(name)))
                throw new DirectoryNotFoundException("No folder for: " + path);
            Zip.GetEntry(name)?.Delete();
            using var target = Zip.CreateEntry(name, level).Open();
            target.Write(contents);
        }

        private ZipArchive Zip => _zip ?? throw new InvalidOperationException("Storage is not open");

        private bool DirectoryExists(string folder) => folder.Length == 0 || Zip.GetEntry(folder + "/") != null;

        private static string Normalize(string path) => path.Replace('\\', '/').Trim('/');

        private static string Parent(string name)
        {
            var slash = name.LastIndexOf('/');
            return slash < 0 ? "" : name.Substring(0, slash);
        }
    }
}
