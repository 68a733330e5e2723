using Brilara.Common.Core;
using Brilara.Common.Core.Lists;
using System;
using System.Globalization;
using System.IO;

namespace Brilara.DiskProfiler
{
    /// <summary>
    /// Keeps statistic information about a stored history
    /// for a folder or drive at a specific date & time.
    /// </summary>
    public class HistoryItem : FolderStats
    {
        /// <summary>
        /// Gets or sets the unique identifier string for this history entry.
        /// </summary>
        public string HistoryId { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the date and time when the history entry was recorded.
        /// </summary>
        public DateTime HistoryTimeStamp { get; set; }

        #region Drive extra vars

        /// <summary>
        /// Gets or sets the total size of the drive, in bytes.
        /// </summary>
        public long? DriveSize { get; set; }

        /// <summary>
        /// Gets or sets the free space size of the drive, in bytes.
        /// </summary>
        public long? DriveFreeSize { get; set; }

        #endregion Drive extra vars

        /// <summary>
        /// Gets a formatted size of the item for display.
        /// </summary>
        public string SizeStr => CobTools.SizeToHuman(Size, CultureInfo.CurrentCulture);

        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryItem"/> class.
        /// </summary>
        public HistoryItem()
            : base() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryItem"/> class
        /// by copying data from the specified <see cref="FolderStats"/> instance.
        /// </summary>
        /// <param name="folderStats">The folder statistics to copy data from.</param>
        public HistoryItem(FolderStats folderStats)
        {
            // A null source leaves every field at its default instead of throwing. HistoryId,
            // HistoryTimeStamp and the drive sizes are never copied here, so the caller has to set
            // them.
            if (folderStats == null)
            {
                return;
            }

            // This copies every FolderStats field. A new FolderStats field must also be added
            // here, in ToString, FromString, Clone and FromSource.
            Name = folderStats.Name;
            Id = folderStats.Id;
            Size = folderStats.Size;
            Files = folderStats.Files;
            Directories = folderStats.Directories;
            Errors = folderStats.Errors;
            Links = folderStats.Links;
            CreationDate = folderStats.CreationDate;
            LastModified = folderStats.LastModified;
            Attributes = folderStats.Attributes;
            ParentId = folderStats.ParentId;
            CaseSensitive = folderStats.CaseSensitive;
        }

        /// <summary>
        /// Serializes the <see cref="HistoryItem"/> instance to a comma-separated string.
        /// </summary>
        /// <returns>A comma-separated string representation of the history item.</returns>
        public override string ToString()
        {
            // The field order is the record layout, and FromString reads the same 15 positions
            // back, so reordering or inserting a field makes stored history unreadable. A null
            // value is written as the fixed marker string and read back as null. Dates keep whole
            // seconds only, so fractions of a second are lost on a round trip.
            CobStringList args = new CobStringList()
            {
                HistoryId,
                HistoryTimeStamp
                    .ToString(
                        Constants.DateTimeParseFormat,
                        CultureInfo.InvariantCulture),
                Name ?? Constants.NullValue,
                Id.ToString(CultureInfo.InvariantCulture),
                Size.ToString(CultureInfo.InvariantCulture),
                Files.ToString(CultureInfo.InvariantCulture),
                Directories.ToString(CultureInfo.InvariantCulture),
                Errors.ToString(CultureInfo.InvariantCulture),
                Links.ToString(CultureInfo.InvariantCulture),
                CreationDate != null
                    ? CreationDate
                        .Value
                        .ToString(
                            Constants.DateTimeParseFormat,
                            CultureInfo.InvariantCulture)
                    : Constants.NullValue,
                LastModified.HasValue
                    ? LastModified
                        .Value
                        .ToString(
                            Constants.DateTimeParseFormat,
                            CultureInfo.InvariantCulture)
                    : Constants.NullValue,
                ((int)Attributes).ToString(CultureInfo.InvariantCulture),
                ParentId.HasValue
                    ? ParentId.Value.ToString(CultureInfo.InvariantCulture)
                    : Constants.NullValue,
                DriveSize.HasValue
                    ? DriveSize.Value.ToString(CultureInfo.InvariantCulture)
                    : Constants.NullValue,
                DriveFreeSize.HasValue
                    ? DriveFreeSize.Value.ToString(CultureInfo.InvariantCulture)
                    : Constants.NullValue,
                CaseSensitive.ToString(CultureInfo.InvariantCulture)
            };
            return args.CommaText;
        }

        /// <summary>
        /// Deserializes the <see cref="HistoryItem"/> instance 
        /// from a comma-separated string.
        /// </summary>
        /// <param name="value">
        /// The comma-separated string containing the history item data.
        /// </param>
        public override void FromString(string value)
        {
            CobStringList args = new CobStringList() { CommaText = value };
            // A line with any other field count is ignored and leaves the instance unchanged.
            // Lines written before CaseSensitive was kept have 15 fields and read as not sensitive.
            if (args.Count != 15 && args.Count != 16)
            {
                return;
            }

            HistoryId = args[0];
            // ParseExact and Convert throw on a malformed field. Fields assigned before the
            // failing one keep their new values.
            HistoryTimeStamp = DateTime.ParseExact(
                args[1],
                Constants.DateTimeParseFormat,
                CultureInfo.InvariantCulture);
            // A Name equal to the marker string reads back as null.
            Name = args[2] == Constants.NullValue ? null : args[2];
            Id = Convert.ToInt64(args[3], CultureInfo.InvariantCulture);
            Size = Convert.ToInt64(args[4], CultureInfo.InvariantCulture);
            Files = Convert.ToInt64(args[5], CultureInfo.InvariantCulture);
            Directories = Convert.ToInt64(args[6], CultureInfo.InvariantCulture);
            Errors = Convert.ToInt64(args[7], CultureInfo.InvariantCulture);
            Links = Convert.ToInt64(args[8], CultureInfo.InvariantCulture);
            CreationDate = args[9] == Constants.NullValue
                ? null
                : DateTime.ParseExact(
                    args[9],
                    Constants.DateTimeParseFormat,
                    CultureInfo.InvariantCulture);
            LastModified = args[10] == Constants.NullValue
                ? null
                : DateTime.ParseExact(
                    args[10],
                    Constants.DateTimeParseFormat,
                    CultureInfo.InvariantCulture);
            // This reads back the integer that ToString wrote for the attribute flags.
            Attributes = (FileAttributes)Convert.ToInt32(
                args[11],
                CultureInfo.InvariantCulture);
            ParentId = args[12] == Constants.NullValue
                ? null
                : Convert.ToInt64(args[12], CultureInfo.InvariantCulture);
            DriveSize = args[13] == Constants.NullValue
                ? null
                : Convert.ToInt64(args[13], CultureInfo.InvariantCulture);
            DriveFreeSize = args[14] == Constants.NullValue
                ? null
                : Convert.ToInt64(args[14], CultureInfo.InvariantCulture);
            CaseSensitive = args.Count > 15 && Convert.ToBoolean(args[15], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Creates a shallow copy of the current history item.
        /// </summary>
        /// <returns>A new cloned instance.</returns>
        public override object Clone()
            => new HistoryItem
            {
                Name = Name,
                Id = Id,
                Size = Size,
                Files = Files,
                Directories = Directories,
                Errors = Errors,
                Links = Links,
                CreationDate = CreationDate,
                LastModified = LastModified,
                Attributes = Attributes,
                ParentId = ParentId,
                HistoryTimeStamp = HistoryTimeStamp,
                HistoryId = HistoryId,
                DriveSize = DriveSize,
                DriveFreeSize = DriveFreeSize,
                CaseSensitive = CaseSensitive,
            };

        /// <summary>
        /// Copies all values from another <see cref="HistoryItem"/> into this instance.
        /// </summary>
        /// <param name="stats">
        /// The source <see cref="HistoryItem"/> instance to copy from.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when <paramref name="stats"/> is <see langword="null"/>.
        /// </exception>
        public override void FromSource(object stats)
        {
            // Unlike the FolderStats constructor, a null source throws here.
            if (stats == null)
            {
                throw new ArgumentNullException(nameof(stats));
            }

            // The cast throws InvalidCastException when stats is not a HistoryItem, including when
            // it is a plain FolderStats.
            HistoryItem source = (HistoryItem)stats;
            HistoryId = source.HistoryId;
            HistoryTimeStamp = source.HistoryTimeStamp;
            Name = source.Name;
            Id = source.Id;
            Size = source.Size;
            Files = source.Files;
            Directories = source.Directories;
            Errors = source.Errors;
            Links = source.Links;
            CreationDate = source.CreationDate;
            LastModified = source.LastModified;
            Attributes = source.Attributes;
            ParentId = source.ParentId;
            DriveSize = source.DriveSize;
            DriveFreeSize = source.DriveFreeSize;
            CaseSensitive = source.CaseSensitive;
        }
    }
}
