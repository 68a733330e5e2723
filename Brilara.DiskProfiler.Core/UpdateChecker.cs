using Brilara.Common.Core;
using Brilara.Common.Core.Lists;
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Brilara.DiskProfiler
{
    /// <summary>
    /// Provides helper methods to check for application updates.
    /// </summary>
    public static class UpdateChecker
    {
        /// <summary>
        /// The path is built once, giving "Brilara DiskProfiler Latest Update Check.ini" in the
        /// local settings folder. The name has no extension, so ChangeExtension appends ".ini".
        /// </summary>
        private static readonly string fn = Path
            .Combine(
                ElementalToolsEx.PathLocalSettings,
                Path.ChangeExtension(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "{0} Latest Update Check",
                        "Brilara DiskProfiler"),
                    ".ini"));

        /// <summary>
        /// Checks for available updates asynchronously.
        /// </summary>
        /// <returns>
        /// An <see cref="UpdateResult"/> containing details about the update status.
        /// </returns>
        public static async Task<UpdateResult> CheckForUpdatesAsync()
        {
            UpdateResult result = new();

            try
            {
                // BRILARA_DISKPROFILER_UPDATE_URL points the check at another server.
                Uri url = new(Environment.GetEnvironmentVariable("BRILARA_DISKPROFILER_UPDATE_URL") ?? Constants.WebSiteUpdate);
                using HttpClient client = new();
                using Stream s = await client.GetStreamAsync(url).ConfigureAwait(true);
                using MemoryStream fs = new();
                using TextReader reader = new StreamReader(fs, Encoding.UTF8);

                // The response is buffered in memory, and Position is reset so the reader starts
                // from the first byte.
                await s.CopyToAsync(fs).ConfigureAwait(false);
                await s.FlushAsync().ConfigureAwait(false);
                fs.Position = 0;
                string[]? data = reader
                    .ReadToEnd()
                    .ReplaceLineEndings()
                    .Split(
                        Environment.NewLine,
                        StringSplitOptions.None);

                if (data == null)
                {
                    throw new ArgumentNullException("text");
                }

                // Any case-insensitive text difference from the running version counts as an
                // update, not only a higher number.
                result.Result = !string.Equals(
                    Constants.Version,
                    data[1],
                    StringComparison.OrdinalIgnoreCase);
                result.CurrentVersion = data[1];
                result.TimeStamp = Convert.ToDateTime(
                    data[2],
                    CultureInfo.InvariantCulture);
                result.Description = string.Join(Environment.NewLine, data[4..]);
                result.Error = null;

                return result;
            }
            catch (Exception e)
            {
                // A null Result separates a failed check from "no update" (false). Any exception,
                // including too few lines, ends here.
                result.Result = null;
                result.Error = e.Message;
                return result;
            }
        }

        /// <summary>
        /// Checks the last automatic update check.
        /// </summary>
        /// <returns>Time Stamp of the last
        /// update check</returns>
        public static DateTime? CheckLastAutoCheck()
        {
            // A missing file, an empty file or an unparsable first line all yield null.
            if (!File.Exists(fn))
            {
                return null;
            }
            CobStringList l = [];
            l.LoadFromFile(fn, Encoding.UTF8);

            if (l.Count <= 0)
            {
                return null;
            }
            DateTime? result;
            try
            {
                // This format must match the one written by SaveLastAutoCheck.
                result = DateTime.ParseExact(
                    l[0],
                    "yyyy-MM-dd HH:mm:ss",
                    CultureInfo.InvariantCulture);
            }
            catch (ArgumentNullException)
            {
                result = null;
            }
            catch (FormatException)
            {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Saves the last automatic update check.
        /// </summary>
        public static void SaveLastAutoCheck()
        {
            CobStringList l = [];
            // Local time is stored without a zone, so the parsed value has an unspecified
            // DateTimeKind.
            l.Add(
                DateTime
                    .Now
                    .ToString(
                        "yyyy-MM-dd HH:mm:ss",
                        CultureInfo.InvariantCulture));
            // The settings folder may not exist yet on first use.
            if (!Directory.Exists(ElementalToolsEx.PathLocalSettings))
            {
                _ = Directory.CreateDirectory(ElementalToolsEx.PathLocalSettings);
            }
            l.SaveToFile(fn, Encoding.UTF8);
        }
    }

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
