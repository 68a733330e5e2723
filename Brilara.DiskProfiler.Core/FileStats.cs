using System;
using System.Globalization;
using System.IO;
using Brilara.Common.Core.Lists;

namespace Brilara.DiskProfiler
{
    public class FileStats
    {
        /// <summary>
        /// The file or directory name
        /// </summary>
        public string Name
        {
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// The file size
        /// </summary>
        public long Size
        {
            get;
            set;
        }

        /// <summary>
        /// The file creation date in UTC
        /// </summary>
        public DateTime CreationDate
        {
            get;
            set;
        }

        /// <summary>
        /// The file last modification date in UTC
        /// </summary>
        public DateTime LastModified
        {
            get;
            set;
        }

        /// <summary>
        /// The file extension if it is file or null if it is a directory
        /// </summary>
        public string? Extension
        {
            get;
            set;
        }

        /// <summary>
        /// The file or the directory attributes
        /// </summary>
        public FileAttributes Attributes
        {
            get;
            set;
        }

        /// <summary>
        /// Creates the common text representation of the object. Useful on the
        /// history database
        /// </summary>
        /// <returns>Returns the common text representation of the object</returns>
        public override string ToString()
        {
            // Seven fields in a fixed order, with ParentId last. FromString reads the same
            // indexes, so both must change together.
            CobStringList list = new CobStringList();

            // Convert all values
            _ = list.Add(Name);
            _ = list.Add(Size.ToString(CultureInfo.InvariantCulture));
            // Dates keep whole seconds and no kind: 14:07:09.750 comes back as 14:07:09, and the
            // parsed value is Unspecified, not UTC.
            _ = list.Add(CreationDate.ToString(Constants.DateTimeParseFormat, CultureInfo.InvariantCulture));
            _ = list.Add(LastModified.ToString(Constants.DateTimeParseFormat, CultureInfo.InvariantCulture));
            _ = list.Add(Extension ?? Constants.NullValue);
            // Attributes are stored as their integer flags, so combined values round-trip.
            _ = list.Add(((int)Attributes).ToString(CultureInfo.InvariantCulture));
            _ = list.Add(ParentId.ToString(CultureInfo.InvariantCulture));

            return list.CommaText;
        }

        /// <summary>
        /// Reads the file stats from the common text representation of the
        /// object. Useful on the history database
        /// </summary>
        /// <param name="value">The value to be read from</param>
        public void FromString(string value)
        {
            CobStringList parts = new CobStringList
            {
                CommaText = value
            };

            // A wrong field count leaves every property unchanged, without error.
            if (parts.Count != 7)
            {
                return;
            }

            // Getting all the pieces
            Name = parts[0];
            // A bad number or date throws here, after earlier fields are assigned, which leaves
            // the object partly updated.
            Size = Convert.ToInt64(parts[1], CultureInfo.InvariantCulture);
            CreationDate = DateTime.ParseExact(parts[2], Constants.DateTimeParseFormat, CultureInfo.InvariantCulture);
            LastModified = DateTime.ParseExact(parts[3], Constants.DateTimeParseFormat, CultureInfo.InvariantCulture);
            Extension = parts[4] == Constants.NullValue ? null : parts[4];
            Attributes = (FileAttributes)Convert.ToInt32(parts[5], CultureInfo.InvariantCulture);
            ParentId = Convert.ToInt64(parts[6], CultureInfo.InvariantCulture);
        }

        public long ParentId
        {
            get;
            set;
        }
    }
}
