// Stand-in for the SolFS storage library's enums and search record (the commercial SolFS product is
// not available here). Only the members that IdfsArchiveManager uses.
namespace SolFS
{
    public enum StorageOpenMode { omCreateNew, omOpenExisting }

    // The stand-in encrypts nothing: the cipher and the password are accepted and ignored.
    public enum SolFSEncryption { ecNoEncryption, ecCustom256 }

    public enum SolFSCompression { cmNone }

    public struct StorageSearch
    {
        // The bare name of the entry found (without its folder).
        public string FileName;
        internal string[]? Matches;
        internal int Index;
    }
}
