/*
 * Holds the aggregated statistics of one scanned folder and moves them between objects and a
 * twelve-field comma text used for the history data. Clone and FromSource copy each property one
 * by one. ToString and FromString write and read the same fields in a fixed order, so the two
 * methods must be changed together. Nullable dates and the nullable parent id are written as
 * Constants.NullValue and read back as null.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Brilara.Common.Core.Lists;

// Special folders might be << i.e. Recycle bin, network drive... >>
// directory might not include known directories
namespace Brilara.DiskProfiler
{
    public class FolderStats : ICloneable
    {
        /// <summary>
        /// Folder id in the file structure table
        /// </summary>
        public long Id
        {
            get;
            set;
        }

        /// <summary>
        /// Total size of the directory including its subdirs
        /// </summary>
        public long Size
        {
            get;
            set;
        }

        /// <summary>
        /// Number of files in the directory
        /// </summary>
        public long Files
        {
            get;
            set;
        }

        /// <summary>
        /// Number of subdirectories in the directory
        /// </summary>
        public long Directories
        {
            get;
            set;
        }

        /// <summary>
        /// Number of errors
        /// </summary>
        public long Errors
        {
            get;
            set;
        }

        /// <summary>
        /// Number of reparse points
        /// </summary>
        public long Links
        {
            get;
            set;
        }

        /// <summary>
        /// The directory creation date, can be null
        /// </summary>
        public DateTime? CreationDate
        {
            get;
            set;
        }

        /// <summary>
        /// The directory last modification date, can be null
        /// </summary>
        public DateTime? LastModified
        {
            get;
            set;
        }

        /// <summary>
        /// The folder attributes
        /// </summary>
        public FileAttributes Attributes
        {
            get;
            set;
        }

        /// <summary>
        /// The folder name
        /// </summary>
        public string Name
        {
            get;
            set;
        } = string.Empty;


        public bool CaseSensitive
        {
            get;
            set;
        }

        /// <summary>
        /// Id of the directory relative to the file structure table
        /// </summary>
        public long? ParentId
        {
            // When no parent id is set, this stays null; ToString then writes Constants.NullValue,
            // and FromString reads that back as null.
            get;
            set;
        }

        // IClonable implementation
        public virtual object Clone()
        {
            // Always builds a plain FolderStats, even when called on a derived type. A
            // member-by-member copy is enough here because every property is a value type or an
            // immutable string.
            return new FolderStats()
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
                CaseSensitive = CaseSensitive,
            };
        }

        public virtual void FromSource(object stats)
        {
            if (stats == null)
            {
                throw new ArgumentNullException(nameof(stats));
            }

            // This check runs only in debug builds. In release, any FolderStats passes, and an
            // argument of another type fails on the cast below with InvalidCastException.
            Debug.Assert(stats.GetType() == this.GetType());
            FolderStats source = (FolderStats)stats;

            // Copies the same twelve properties as Clone, so a property added to the class must be
            // added to both.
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
            CaseSensitive = source.CaseSensitive;
        }

        public override string ToString()
        {
            CobStringList list = new CobStringList();

            // Convert all values
            _ = list.Add(Name ?? Constants.NullValue);
            _ = list.Add(Id.ToString(CultureInfo.InvariantCulture));
            _ = list.Add(Size.ToString(CultureInfo.InvariantCulture));
            _ = list.Add(Files.ToString(CultureInfo.InvariantCulture));
            _ = list.Add(Directories.ToString(CultureInfo.InvariantCulture));
            _ = list.Add(Errors.ToString(CultureInfo.InvariantCulture));
            _ = list.Add(Links.ToString(CultureInfo.InvariantCulture));
            // A null date is written as Constants.NullValue instead of a formatted string, and
            // FromString maps it back to null. For example, a folder with no creation date stores
            // NullValue in field 7.
            _ = list.Add(CreationDate != null ? CreationDate.Value.ToString(Constants.DateTimeParseFormat, CultureInfo.InvariantCulture) : Constants.NullValue);
            _ = list.Add(LastModified != null ? LastModified.Value.ToString(Constants.DateTimeParseFormat, CultureInfo.InvariantCulture) : Constants.NullValue);
            _ = list.Add(((int)Attributes).ToString(CultureInfo.InvariantCulture));
            _ = list.Add(ParentId != null ? ParentId.Value.ToString(CultureInfo.InvariantCulture) : Constants.NullValue);
            // Invariant bool formatting gives True or False, which Convert.ToBoolean accepts when
            // reading back.
            _ = list.Add(CaseSensitive.ToString(CultureInfo.InvariantCulture));

            return list.CommaText;
        }

        public virtual void FromString(string value)
        {
            CobStringList parts = new CobStringList
            {
                CommaText = value
            };

            // Text with any other field count leaves the object unchanged and reports no error.
            if (parts.Count != 12)
            {
                return;
            }

            // Constants.NullValue restores a null name even though the property is declared
            // non-nullable, matching the null branch in ToString.
            Name = parts[0] == Constants.NullValue ? null! : parts[0];
            // A malformed number or date throws from here on. The earlier fields have already been
            // assigned by then, so a failed parse can leave the object partly updated.
            Id = Convert.ToInt64(parts[1], CultureInfo.InvariantCulture);
            Size = Convert.ToInt64(parts[2], CultureInfo.InvariantCulture);
            Files = Convert.ToInt64(parts[3], CultureInfo.InvariantCulture);
            Directories = Convert.ToInt64(parts[4], CultureInfo.InvariantCulture);
            Errors = Convert.ToInt64(parts[5], CultureInfo.InvariantCulture);
            Links = Convert.ToInt64(parts[6], CultureInfo.InvariantCulture);
            CreationDate = parts[7] == Constants.NullValue ? default(DateTime?) : DateTime.ParseExact(parts[7], Constants.DateTimeParseFormat, CultureInfo.InvariantCulture);
            LastModified = parts[8] == Constants.NullValue ? default(DateTime?) : DateTime.ParseExact(parts[8], Constants.DateTimeParseFormat, CultureInfo.InvariantCulture);
            // Attributes are stored as their integer value, so the int is cast straight back to
            // the flag enum.
            Attributes = (FileAttributes)Convert.ToInt32(parts[9], CultureInfo.InvariantCulture);
            ParentId = parts[10] == Constants.NullValue ? default(long?) : Convert.ToInt64(parts[10], CultureInfo.InvariantCulture);
            CaseSensitive = Convert.ToBoolean(parts[11], CultureInfo.InvariantCulture);
        }  
    }
}
