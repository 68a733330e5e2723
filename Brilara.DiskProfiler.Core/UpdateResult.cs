namespace Brilara.DiskProfiler
{
    /// <summary>
    /// Represents the result of an update check.
    /// </summary>
    public class UpdateResult
    {
        /// <summary>
        /// Gets or sets a value indicating whether an update is available.
        /// </summary>
        public bool? Result { get; set; }

        /// <summary>
        /// Gets or sets an error message if the update check failed.
        /// </summary>
        public string? Error { get; set; }

        /// <summary>
        /// Gets or sets the current application version.
        /// </summary>
        public string? CurrentVersion { get; set; }

        /// <summary>
        /// Gets or sets the timestamp when the update information was generated.
        /// </summary>
        public DateTime? TimeStamp { get; set; }

        /// <summary>
        /// Gets or sets a description of the update or release notes.
        /// </summary>
        public string? Description { get; set; }
    }
}
