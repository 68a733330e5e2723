using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Collections.ObjectModel;
using Brilara.Common.Core;
using Brilara.DiskProfiler.Classes;

namespace Brilara.DiskProfiler
{
    /// <summary>
    /// Keeps disk profile stat CobIO FS information.
    /// </summary>
    public class StatItemFS
    {
        #region Class properties

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the object identifier.
        /// </summary>
        /// <value>The object identifier.</value>
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is directory.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is directory; otherwise, <c>false</c>.
        /// </value>
        public bool IsDirectory { get; set; }

        /// <summary>
        /// Gets or sets the children list.
        /// </summary>
        /// <value>Children list.</value>
        public Collection<StatItemFS> Children { get; } = new();

        /// <summary>
        /// Gets or sets the size in bytes.
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Gets or sets the number of contained files.
        /// </summary>
        public long Files { get; set; }

        /// <summary>
        /// Gets or sets the number of contained directories.
        /// </summary>
        public long Directories { get; set; }

        /// <summary>
        /// Gets or sets the number of errors.
        /// </summary>
        public long Errors { get; set; }

        /// <summary>
        /// Gets or sets the number of links.
        /// </summary>
        public long Links { get; set; }

        /// <summary>
        /// Gets or sets the creation date.
        /// </summary>
        public DateTime? CreationDate { get; set; }

        /// <summary>
        /// Gets or sets the modified date.
        /// </summary>
        public DateTime? LastModified { get; set; }

        /// <summary>
        /// Gets or sets the file attributes.
        /// </summary>
        public FileAttributes Attributes { get; set; }

        /// <summary>
        /// Gets or sets the parent identifier.
        /// </summary>
        /// <value>The parent identifier.</value>
        public long? ParentId { get; set; }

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

        /// <summary>
        /// Gets formatted string of items size.
        /// </summary>
        /// <value>Size String.</value>
        public string SizeStr => CobTools.SizeToHuman(Size, CultureInfo.CurrentCulture);
        #endregion Class properties

        #region Export methods

        /// <summary>
        /// Encodes the text value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <returns>Encoded string.</returns>
        private static string EncodeTextValue(string name, string value) =>
            string.Format(
                CultureInfo.InvariantCulture,
                "{0} = {1}",
                name,
                value);

        /// <summary>
        /// Exports as text.
        /// </summary>
        /// <returns>FS Stat Result.</returns>
        public string ExportAsText()
        {
            StringBuilder sb = new(
                capacity: 2 * 1024);
            // The text block is bracketed, with one "key = value" line per property. Keys and
            // order match ExportAsJson. Values are written as is.
            _ = sb.AppendLine("[");

            // A null Name is written as the text null.
            _ = sb.AppendLine(
                EncodeTextValue("ObjectName", Name ?? "null"));
            _ = sb.AppendLine(
                EncodeTextValue("Size", Size.ToString(CultureInfo.InvariantCulture)));
            _ = sb.AppendLine(
                EncodeTextValue(
                    "CreationDate",
                    CreationDate == null
                    ? "null"
                    : CreationDate.Value
                        .ToString(
                            "yyyy-MM-dd HH:mm:ss",
                            CultureInfo.InvariantCulture)));
            _ = sb.AppendLine(
                EncodeTextValue(
                    "LastModified",
                    !LastModified.HasValue
                    ? "null"
                    : LastModified.Value
                        .ToString(
                            "yyyy-MM-dd HH:mm:ss",
                            CultureInfo.InvariantCulture)));
            _ = sb.AppendLine(
                EncodeTextValue("Attributes", UICommon.AttributeToTextShort(Attributes)));
            _ = sb.AppendLine(
                EncodeTextValue("IsDirectory", IsDirectory.ToString(CultureInfo.InvariantCulture)));
            // Counts are written only for directories. A file gets null whatever its counters
            // hold.
            _ = sb.AppendLine(
                EncodeTextValue(
                    "Subdirectories",
                    IsDirectory
                    ? Directories.ToString(CultureInfo.InvariantCulture)
                    : "null"));
            _ = sb.AppendLine(
                EncodeTextValue(
                    "Files",
                    IsDirectory
                    ? Files.ToString(CultureInfo.InvariantCulture)
                    : "null"));
            _ = sb.AppendLine(
                EncodeTextValue(
                    "ReparsePoints",
                    IsDirectory
                    ? Links.ToString(CultureInfo.InvariantCulture)
                    : "null"));
            _ = sb.AppendLine(
                EncodeTextValue(
                    "Errors",
                    IsDirectory
                    ? Errors.ToString(CultureInfo.InvariantCulture)
                    : "null"));
            _ = sb.AppendLine(
                EncodeTextValue("Id", Id.ToString(CultureInfo.InvariantCulture)));
            _ = sb.AppendLine(
                EncodeTextValue("ParentId",
                !ParentId.HasValue
                ? "null"
                : ParentId.Value.ToString(CultureInfo.InvariantCulture)));
            _ = sb.AppendLine("]");

            return sb.ToString();
        }


        /// <summary>
        /// Escapes a JSON string literal (no surrounding quotes added).
        /// Handles Unicode and control characters.
        /// </summary>
        /// <param name="s">String to escape.</param>
        /// <returns>Escaped string</returns>
        private static string EscapeJson(string s)
        {
            // A null string returns an empty string, and an empty one is returned unchanged.
            if (string.IsNullOrEmpty(s))
            {
                return s ?? string.Empty;
            }

            // The extra 16 characters leave room for a few escapes before the builder grows.
            StringBuilder sb = new(s.Length + 16);
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"':
                        _ = sb.Append("\\\"");
                        break;
                    case '\\':
                        _ = sb.Append("\\\\");
                        break;
                    case '\b':
                        _ = sb.Append("\\b");
                        break;
                    case '\f':
                        _ = sb.Append("\\f");
                        break;
                    case '\n':
                        _ = sb.Append("\\n");
                        break;
                    case '\r':
                        _ = sb.Append("\\r");
                        break;
                    case '\t':
                        _ = sb.Append("\\t");
                        break;
                    default:
                        if (c < ' ')
                        {
                            _ = sb.Append("\\u");
                            _ = sb.Append(((int)c)
                                .ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            // Characters from space upward, including non-ASCII ones, are copied
                            // unchanged.
                            _ = sb.Append(c);
                        }
                        break;
                }
            }

            return sb.ToString();
        }


        /// <summary>
        /// Exports as JSON.
        /// Object keys match the text export exactly.
        /// All values are written as quoted strings.
        /// </summary>
        /// <returns>JSON value from the internal state.</returns>
        public string ExportAsJson()
        {
            StringBuilder sb = new(capacity: 512);
            // Every property except the first is preceded by ",\n", so the last one gets no
            // trailing comma.
            bool first = true; // track if first property to control commas

            // helper appends "key": "escapedString"
            void AppendStr(string key, string value)
            {
                if (!first)
                {
                    _ = sb.AppendLine(",");
                }
                _ = sb.Append("   ").Append('"').Append(EscapeJson(key))
                      .Append("\": ")
                      .Append('"').Append(EscapeJson(value ?? string.Empty)).Append('"');
                first = false;
            }

            // helper appends "key": "raw" without escaping the value
            void AppendRaw(string key, string raw)
            {
                if (!first)
                {
                    _ = sb.AppendLine(",");
                }
                _ = sb.Append("   ").Append('"').Append(EscapeJson(key))
                      .Append("\": ")
                      .Append('"').Append(raw).Append('"');
                first = false;
            }

            _ = sb.AppendLine("  {");

            AppendStr("ObjectName", Name);
            AppendRaw("Size", Size.ToString(CultureInfo.InvariantCulture));

            if (CreationDate.HasValue)
            {
                AppendStr("CreationDate", CreationDate.Value.ToString(
                    "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            }
            else
            {
                AppendRaw("CreationDate", "null");
            }

            if (LastModified.HasValue)
            {
                AppendStr("LastModified", LastModified.Value.ToString(
                    "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            }
            else
            {
                AppendRaw("LastModified", "null");
            }

            AppendStr("Attributes", UICommon.AttributeToTextShort(Attributes));
            AppendRaw("IsDirectory", IsDirectory ? "true" : "false");
            AppendRaw("Subdirectories", IsDirectory
                ? Directories.ToString(CultureInfo.InvariantCulture)
                : "null");
            AppendRaw("Files", IsDirectory
                ? Files.ToString(CultureInfo.InvariantCulture)
                : "null");
            AppendRaw("ReparsePoints", IsDirectory
                ? Links.ToString(CultureInfo.InvariantCulture)
                : "null");
            AppendRaw("Errors", IsDirectory
                ? Errors.ToString(CultureInfo.InvariantCulture)
                : "null");
            AppendRaw("Id", Id.ToString(CultureInfo.InvariantCulture));
            AppendRaw("ParentId",
                ParentId.HasValue
                    ? ParentId.Value.ToString(CultureInfo.InvariantCulture)
                    : "null");

            // The helpers never end a line, so this closes the last property line. Unlike
            // ExportAsText, no newline follows the closing brace.
            _ = sb.AppendLine().Append("  }");

            return sb.ToString();
        }
        #endregion Export methods
    }
}
