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
                Constants.TextValueEncode,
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
            _ = sb.AppendLine(Constants.TextBegin);

            // A null Name is written as the text null.
            _ = sb.AppendLine(
                EncodeTextValue(Constants.TextNameHeader, Name ?? Constants.StrNull));
            _ = sb.AppendLine(
                EncodeTextValue(Constants.TextSizeHeader, Size.ToString(CultureInfo.InvariantCulture)));
            _ = sb.AppendLine(
                EncodeTextValue(
                    Constants.TextCreationDateHeader,
                    CreationDate == null
                    ? Constants.StrNull
                    : CreationDate.Value
                        .ToString(
                            Constants.DateTimeParseFormat,
                            CultureInfo.InvariantCulture)));
            _ = sb.AppendLine(
                EncodeTextValue(
                    Constants.TextLastModifiedHeader,
                    !LastModified.HasValue
                    ? Constants.StrNull
                    : LastModified.Value
                        .ToString(
                            Constants.DateTimeParseFormat,
                            CultureInfo.InvariantCulture)));
            _ = sb.AppendLine(
                EncodeTextValue(Constants.TextAttributesHeader, UICommon.AttributeToTextShort(Attributes)));
            _ = sb.AppendLine(
                EncodeTextValue(Constants.TextIsDirectoryHeader, IsDirectory.ToString(CultureInfo.InvariantCulture)));
            // Counts are written only for directories. A file gets null whatever its counters
            // hold.
            _ = sb.AppendLine(
                EncodeTextValue(
                    Constants.TextDirectoriesHeader,
                    IsDirectory
                    ? Directories.ToString(CultureInfo.InvariantCulture)
                    : Constants.StrNull));
            _ = sb.AppendLine(
                EncodeTextValue(
                    Constants.TextFilesHeader,
                    IsDirectory
                    ? Files.ToString(CultureInfo.InvariantCulture)
                    : Constants.StrNull));
            _ = sb.AppendLine(
                EncodeTextValue(
                    Constants.TextLinksHeader,
                    IsDirectory
                    ? Links.ToString(CultureInfo.InvariantCulture)
                    : Constants.StrNull));
            _ = sb.AppendLine(
                EncodeTextValue(
                    Constants.TextErrorsHeader,
                    IsDirectory
                    ? Errors.ToString(CultureInfo.InvariantCulture)
                    : Constants.StrNull));
            _ = sb.AppendLine(
                EncodeTextValue(Constants.TextIdHeader, Id.ToString(CultureInfo.InvariantCulture)));
            _ = sb.AppendLine(
                EncodeTextValue(Constants.TextParentIdHeader,
                !ParentId.HasValue
                ? Constants.StrNull
                : ParentId.Value.ToString(CultureInfo.InvariantCulture)));
            _ = sb.AppendLine(Constants.TextEnd);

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
                    case Constants.CharQuotes:
                        _ = sb.Append(Constants.StrEscapedQuotes);
                        break;
                    case Constants.CharBackSlash:
                        _ = sb.Append(Constants.StrEscapedBackSlash);
                        break;
                    case Constants.CharSlashB:
                        _ = sb.Append(Constants.StrEscapedSlashB);
                        break;
                    case Constants.CharSlashF:
                        _ = sb.Append(Constants.StrEscapedSlashF);
                        break;
                    case Constants.CharSlashN:
                        _ = sb.Append(Constants.StrEscapedSlashN);
                        break;
                    case Constants.CharSlashR:
                        _ = sb.Append(Constants.StrEscapedSlashR);
                        break;
                    case Constants.CharSlashT:
                        _ = sb.Append(Constants.StrEscapedSlashT);
                        break;
                    default:
                        if (c < ' ')
                        {
                            _ = sb.Append(Constants.StrEscapedU);
                            _ = sb.Append(((int)c)
                                .ToString(Constants.StrUFormatted, CultureInfo.InvariantCulture));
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
                    _ = sb.AppendLine(Constants.CommaSeparator);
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
                    _ = sb.AppendLine(Constants.CommaSeparator);
                }
                _ = sb.Append("   ").Append('"').Append(EscapeJson(key))
                      .Append("\": ")
                      .Append('"').Append(raw).Append('"');
                first = false;
            }

            _ = sb.AppendLine("  {");

            AppendStr(Constants.TextNameHeader, Name);
            AppendRaw(Constants.TextSizeHeader, Size.ToString(CultureInfo.InvariantCulture));

            if (CreationDate.HasValue)
            {
                AppendStr(Constants.TextCreationDateHeader, CreationDate.Value.ToString(
                    Constants.DateTimeParseFormat, CultureInfo.InvariantCulture));
            }
            else
            {
                AppendRaw(Constants.TextCreationDateHeader, Constants.StrNull);
            }

            if (LastModified.HasValue)
            {
                AppendStr(Constants.TextLastModifiedHeader, LastModified.Value.ToString(
                    Constants.DateTimeParseFormat, CultureInfo.InvariantCulture));
            }
            else
            {
                AppendRaw(Constants.TextLastModifiedHeader, Constants.StrNull);
            }

            AppendStr(Constants.TextAttributesHeader, UICommon.AttributeToTextShort(Attributes));
            AppendRaw(Constants.TextIsDirectoryHeader, IsDirectory ? Constants.StrTrue : Constants.StrFalse);
            AppendRaw(Constants.TextDirectoriesHeader, IsDirectory
                ? Directories.ToString(CultureInfo.InvariantCulture)
                : Constants.StrNull);
            AppendRaw(Constants.TextFilesHeader, IsDirectory
                ? Files.ToString(CultureInfo.InvariantCulture)
                : Constants.StrNull);
            AppendRaw(Constants.TextLinksHeader, IsDirectory
                ? Links.ToString(CultureInfo.InvariantCulture)
                : Constants.StrNull);
            AppendRaw(Constants.TextErrorsHeader, IsDirectory
                ? Errors.ToString(CultureInfo.InvariantCulture)
                : Constants.StrNull);
            AppendRaw(Constants.TextIdHeader, Id.ToString(CultureInfo.InvariantCulture));
            AppendRaw(Constants.TextParentIdHeader,
                ParentId.HasValue
                    ? ParentId.Value.ToString(CultureInfo.InvariantCulture)
                    : Constants.StrNull);

            // The helpers never end a line, so this closes the last property line. Unlike
            // ExportAsText, no newline follows the closing brace.
            _ = sb.AppendLine().Append("  }");

            return sb.ToString();
        }
        #endregion Export methods
    }
}
