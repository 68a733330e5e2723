using Brilara.Common.Core;
using System;
using System.Globalization;

namespace Brilara.DiskProfiler
{
    /// <summary>
    /// Keeps disk profile stat CobIO extensions information.
    /// </summary>
    public class StatItemExtensions
    {
        /// <summary>
        /// Gets or sets the extension type description.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the total size consumed by all files of this extension type (in bytes).
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Gets or sets the total number of files with this extension type.
        /// </summary>
        public long Count { get; set; }

        /// <summary>
        /// Gets formatted string of items size.
        /// </summary>
        /// <value>Size String.</value>
        public string SizeStr => CobTools.SizeToHuman(Size, CultureInfo.CurrentCulture);

        /// <summary>
        /// Gets or sets the total disk percent.
        /// </summary>
        /// <value>The total disk percent.</value>
        public double TotalDiskPercent { get; set; }

        /// <summary>
        /// Gets or sets the total non free disk percent.
        /// </summary>
        /// <value>The total non free disk percent.</value>
        public double TotalNonFreeDiskPercent { get; set; }
    }
}
