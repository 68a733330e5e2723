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
        private static readonly string fileName = Path
            .Combine(
                ElementalToolsEx.PathLocalSettings,
                Path.ChangeExtension(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        Constants.LatestAutoCheckFn,
                        Constants.AppName),
                    Constants.ExtSettings));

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
                using Stream stream = await client.GetStreamAsync(url).ConfigureAwait(true);
                using MemoryStream buffer = new();
                using TextReader reader = new StreamReader(buffer, Encoding.UTF8);

                // The response is buffered in memory, and Position is reset so the reader starts
                // from the first byte.
                await stream.CopyToAsync(buffer).ConfigureAwait(false);
                await stream.FlushAsync().ConfigureAwait(false);
                buffer.Position = 0;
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
                    data[Constants.IndexUpdateVersion],
                    StringComparison.OrdinalIgnoreCase);
                result.CurrentVersion = data[Constants.IndexUpdateVersion];
                result.TimeStamp = Convert.ToDateTime(
                    data[Constants.IndexUpdateDate],
                    CultureInfo.InvariantCulture);
                result.Description = string.Join(Environment.NewLine, data[Constants.IndexUpdateInfo..]);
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
            if (!File.Exists(fileName))
            {
                return null;
            }
            CobStringList lines = [];
            lines.LoadFromFile(fileName, Encoding.UTF8);

            if (lines.Count <= 0)
            {
                return null;
            }
            DateTime? result;
            try
            {
                // This format must match the one written by SaveLastAutoCheck.
                result = DateTime.ParseExact(
                    lines[0],
                    Constants.DateTimeParseFormat,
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
            CobStringList lines = [];
            // Local time is stored without a zone, so the parsed value has an unspecified
            // DateTimeKind.
            lines.Add(
                DateTime
                    .Now
                    .ToString(
                        Constants.DateTimeParseFormat,
                        CultureInfo.InvariantCulture));
            // The settings folder may not exist yet on first use.
            if (!Directory.Exists(ElementalToolsEx.PathLocalSettings))
            {
                _ = Directory.CreateDirectory(ElementalToolsEx.PathLocalSettings);
            }
            lines.SaveToFile(fileName, Encoding.UTF8);
        }
    }
}
