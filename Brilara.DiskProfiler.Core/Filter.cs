using System;

// This structure holds each filter for the engine. The engine must be populated
// with once by the type and a comparing string. At least condition must be satisfied.

namespace Brilara.DiskProfiler
{
    public sealed class Filter : ICloneable
    {
        /// <summary>
        /// If more than one filter is set, they must be compared with
        /// OR or AND in order to determine the file inclusion
        /// </summary>
        public FilterAffinity Affinity
        {
            get;
            set;
        }

        // IClonable implementation
        public object Clone()
        {
            // Copies all five settable properties. A property added to the class must be added
            // here too, or clones lose it.
            return new Filter()
            {
                Affinity = Affinity,
                FilterKind = FilterKind,
                Mask = Mask,
                Size = Size,
                TimeStamp = TimeStamp,
            };
        }

        /// <summary>
        /// If the filter is a date, the values passed might supersede other filters.
        /// i.e. "2025*" will be equals to "2025/01/01" to "2025/12/31". The modifier
        /// will be set to Equal nonetheless
        /// </summary>
        public FilterType FilterKind
        {
            get;
            set;
        } = FilterType.WholeDirectory;

        public string Mask
        {
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// Starts at 0, not null.
        /// </summary>
        public long? Size
        {
            get;
            set;
        } = 0;

        /// <summary>
        /// Evaluated per instance at construction, as a local date, so filters made on different
        /// days start with different dates.
        /// </summary>
        public DateTime? TimeStamp
        {
            get;
            set;
        } = DateTime.Today;  // Setup with the current date

        /// <summary>
        /// True for the six create and modify date kinds, the ones where TimeStamp applies.
        /// </summary>
        public bool IsTimeStampFilter()
        {
            return FilterKind == FilterType.CreateDateNewerThan ||
                    FilterKind == FilterType.CreateDateOlderThan ||
                    FilterKind == FilterType.CreateDateEqualTo ||
                    FilterKind == FilterType.ModifyDateNewerThan ||
                    FilterKind == FilterType.ModifyDateOlderThan ||
                    FilterKind == FilterType.ModifyDateEqualTo;
        }

        /// <summary>
        /// True for the three size kinds, the ones where Size applies.
        /// </summary>
        public bool IsSizeFilter()
        {
            return FilterKind == FilterType.SizeEqualTo ||
                    FilterKind == FilterType.SizeLargerThan ||
                    FilterKind == FilterType.SizeSmallerThan;
        }
    }
}
