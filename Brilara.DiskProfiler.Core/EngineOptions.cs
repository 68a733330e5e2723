namespace Brilara.DiskProfiler
{
    /// <summary>
    /// The engine options modifies the way in which the aplication
    /// reads the directories: with case sensitivity or not, includes
    /// symlinks or not... 
    /// </summary>
    public class EngineOptions
    {
        /// <summary>
        /// A new instance scans subdirectories and skips per-file statistics. LowPriority,
        /// IgnoreLinks and IgnoreNonFSDirectories start false.
        /// </summary>
        public bool LowPriority
        {
            get;
            set;
        }

        public bool IncludeSubdirectories
        {
            get;
            set;
        } = true;

        public CaseSensitivity CaseType
        {
            get;
            set;
        }

        public bool IgnoreFileStats
        {
            get;
            set;
        } = true;

        public bool IgnoreLinks
        {
            get;
            set;
        }

        public bool IgnoreNonFSDirectories
        {
            get;
            set;
        }
    }
}
