using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Brilara.Common.Core
{
    /// <summary>
    /// Miscellaneous helper functions
    /// </summary>
    public static class CobTools
    {
        private const string userDomainSeparator = "\\";
        private const string localMachine = ".";

        #region "Date stuff"
        /// <summary>
        /// Creates a new date by trimming time
        /// </summary>
        /// <param name="dt">Original date/time</param>
        /// <param name="trimSeconds">Should it also trim seconds</param>
        /// <returns>System.DateTime</returns>
        public static DateTime TrimTime(DateTime dt, bool trimSeconds)
        {
            // Milliseconds are always zeroed. The new value is built without a DateTimeKind, so
            // its Kind is Unspecified.
            return new DateTime(dt.Year, dt.Month,
                dt.Day, dt.Hour, dt.Minute,
                trimSeconds ? 0 : dt.Second, 0);
        }

        /// <summary>
        /// Determines if now is the last day of the week in the month
        /// </summary>
        public static bool IsLastDayOfWeekInMonth(DateTime now)
        {
            int daysInWeek = 7;

            // Calculating current month
            int totalDaysInMonth = DateTime.DaysInMonth(now.Year, now.Month);

            // Checking for last day of week in a month
            return (now.Day + daysInWeek > totalDaysInMonth);
        }

        /// <summary>
        /// Determines the sequential number of the weekday in the month
        /// </summary>
        public static int OccurrenceOfDay(DateTime now)
        {
            int dayOfMonth = now.Day,
                daysInWeek = 7, week = 0;

            // Finding maximum period
            while (dayOfMonth >= (1 + (daysInWeek * week)) &&
            dayOfMonth > (daysInWeek + (daysInWeek * week)))
            {
                // One week is over. So add to counter.
                week++;
            }

            // Selecting 1-5 from week 0-4
            return (week + 1);
        }
        #endregion

        #region "Size conversions"
        /// <summary>
        /// Converts a size to a human-readable equivalent
        /// </summary>
        public static string SizeToHuman(long size)
        {
            return SizeToHuman(size, 2, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Converts a size to a human-readable equivalent
        /// </summary>
        public static string SizeToHuman(long size, int decimalPlaces)
        {
            return SizeToHuman(size, decimalPlaces, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Converts a size to a human-readable equivalent
        /// </summary>
        public static string SizeToHuman(this long size, IFormatProvider format)
        {
            return SizeToHuman(size, 2, format);
        }

        /// <summary>
        /// Converts a size to a human-readable equivalent
        /// </summary>
        public static string SizeToHuman(long size, int decimalPlaces, IFormatProvider format)
        {
            string[] sizeSuffixes = ["bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB"];

            if (size < 0)
            {
                // Negative sizes are formatted as their magnitude with a leading minus sign.
                return "-" + SizeToHuman(-size, decimalPlaces, format);
            }

            int sizeSuffixIndex = 0;
            decimal decimalSize = size;
            // The size is rounded to the output precision before the comparison, so a value that
            // would print as 1000 or more moves up a unit. For example, 1023.999 with 2 places
            // rounds to 1024 and is shown as KB.
            while (decimal.Round(decimalSize, decimalPlaces) >= 1000m)
            {
                // The threshold is 1000 but each step divides by 1024. For example, 1000 bytes
                // becomes 0.98 KB rather than "1000 bytes".
                decimalSize /= 1024m;
                sizeSuffixIndex++;
            }

            // The pattern "0.##" prints up to decimalPlaces digits and drops trailing zeros. For
            // example, 1536 bytes gives "1.5 KB".
            string decimalPlacesString = "0.";
            for (int i = 0; i < decimalPlaces; i++)
            {
                decimalPlacesString += "#";
            }
            return decimalSize.ToString(decimalPlacesString, format) + " " + sizeSuffixes[sizeSuffixIndex];
        }
        #endregion

        #region "Legal file names"
        /// <summary>
        /// Returns a legal file name based on Windows filesystems restrictions
        /// </summary>
        public static string GetLegalFileNameWindows(string fileName)
        {
            StringBuilder sb = new(fileName);
            char[] invalidChars = Path.GetInvalidFileNameChars();
            // The specific replacements run before the generic pass, so these characters get
            // readable substitutes instead of '_'.
            sb.Replace(':', ';');
            sb.Replace('<', '{');
            sb.Replace('>', '}');
            sb.Replace('|', ';');
            sb.Replace('"', '\'');
            sb.Replace('*', '.');
            sb.Replace('?', '!');
            sb.Replace('\\', '!'); //backslash
            sb.Replace('/', '!'); //slash
            // Any character the current platform still reports as invalid, such as control
            // characters, becomes '_'.
            foreach (char c in invalidChars)
            {
                sb.Replace(c, '_');
            }
            return sb.ToString();
        }

        #endregion

        #region "Line breaks"
        /// <summary>
        /// Encodes multiline text by replacing new lines with an alternate
        /// text.
        /// </summary>
        public static string EncodeLineBreaks(string text, string altNewLine)
        {
            // A null or empty text is returned as is, and altNewLine is not used.
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            // Only the platform's Environment.NewLine sequence is replaced. Other line-break forms
            // stay in the text.
            return text.Replace(Environment.NewLine, altNewLine, StringComparison.Ordinal);
        }

        /// <summary>
        /// Decodes  multiline text by replacing a replacement string for a
        /// standard new line
        /// </summary>
        public static string DecodeLineBreaks(string text, string altNewLine)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            // This reverses the encoding only when altNewLine does not also occur as ordinary
            // text.
            return text.Replace(altNewLine, Environment.NewLine, StringComparison.Ordinal);
        }
        #endregion

		#region "Paths"
        /// <summary>
        /// Returns a common minimal path, if it exists
        /// </summary>
        /// <param name="paths">Array of all paths to check for common path</param>
        /// <param name="caseSensitive">Whether check should be case sensitive</param>
        /// <returns>Null if no common path exists, otherwise the common path</returns>
        public static string GetMinCommonPath(string[] paths, bool caseSensitive = false)
        {
            //If no paths, return null
            if (paths == null || paths.Length == 0)
            {
                return null;
            }

            //If there is only a single path, return it
            if (paths.Length == 1)
            {
                return paths[0];
            }

            //Create a list of paths to compare, ordered alphabetically
            List<string> allPathsToCompare = paths.OrderBy(x => x).ToList();
            for (int i = 0; i < allPathsToCompare.Count; i++)
            {
                // Trailing separators are removed so that "C:\A\" and "C:\A" compare as the same
                // folder.
                allPathsToCompare[i] = RemoveTrailingDirSeparator(allPathsToCompare[i]);
            }

            List<string> comparisonPaths;
            if (caseSensitive)
            {
                //If the comparison must be case sensitive, there is no need to
                //uppercase anything
                comparisonPaths = allPathsToCompare;
            }
            else
            {
                //Uppercase for comparison, this will eventually cause problems with
                //certain foreign characters, it is assumed that foreign-named
                //directories are rare
                comparisonPaths = [];
                for (int i = 0; i < allPathsToCompare.Count; i++)
                {
                    comparisonPaths.Add(allPathsToCompare[i].ToUpperInvariant());
                }
            }

            //Now try to find the largest substring common to all the strings
            StringBuilder sbCommon = new();
            int lastDirSeparator = 0;

            //Start looking at the characters of the first string
            bool allMatch = true;
            // Characters are compared in the comparison copy, which may be uppercased, but the
            // builder appends the original casing from allPathsToCompare.
            for (int j = 0; j < comparisonPaths[0].Length; j++)
            {
                //Get a character from the first string
                char c = comparisonPaths[0][j];
                //Compare the char with the rest of strings
                for (int i = 1; i < comparisonPaths.Count; i++)
                {
                    if (comparisonPaths[i][j] != c)
                    {
                        allMatch = false;
                        break;
                    }
                }

                //No more common chars?
                if (!allMatch)
                {
                    break;
                }
                //If it is a directory separator, update position
                if ((c == Path.DirectorySeparatorChar) ||
                    (c == Path.AltDirectorySeparatorChar))
                {
                    // The last separator that all paths share marks the deepest folder shared by
                    // all paths.
                    lastDirSeparator = j;
                }

                //No, append it to builder to store position
                sbCommon.Append(allPathsToCompare[0][j]);
            }

            //Determine whether the common string matches either full path or ends
            //in a directory boundary (which causes recurssion)
            string commonStr = sbCommon.ToString();
            //By default
            int maxPos = comparisonPaths[0].Length;
            bool partialName = false;
            // If the whole first path matched, the other paths decide whether it ends on a folder
            // boundary.
            if (allMatch)
            {
                //If the whole first string matches, the directory recurssion level
                //is only determined by other strings
                //Find a string longer than max length (starts above)
                for (int i = 1; i < comparisonPaths.Count; i++)
                {
                    if (comparisonPaths[i].Length > maxPos)
                    {
                        //If char in this string position is not a directory separator,
                        //then the first string is only a partial name
                        if ((comparisonPaths[i][maxPos] != Path.DirectorySeparatorChar) &&
                            (comparisonPaths[i][maxPos] != Path.AltDirectorySeparatorChar))
                        {
                            // Here the first path is only a name prefix of another. For example,
                            // C:\DATA and C:\DATABASE would otherwise yield "C:\DATA", but
                            // truncation gives "C:\".
                            partialName = true;
                            break;
                        }
                    }
                }
            }
            if ((!allMatch) || (allMatch && partialName))
            {
                //If not everything matches or recurssion, truncate at last matching.
                //substring position to avoid having a file listed as path
                commonStr = commonStr[..lastDirSeparator];
            }
            //Return NULL is no common path was found at all
            //Add trailing directory separator, common path is always a dir
            return commonStr.Length > 0 ? AddTrailingDirSeparator(commonStr) : null;
        }

        /// <summary>
        /// Removes any trailing dir separator from a path (if any)
        /// </summary>
        /// <param name="directory">String to treat as directory</param>
        /// <returns></returns>
        public static string RemoveTrailingDirSeparator(string directory)
        {
            //Nothing to do if directory is correct
            if (string.IsNullOrEmpty(directory))
            {
                return directory;
            }

            if (!(directory.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) ||
                directory.EndsWith(Path.AltDirectorySeparatorChar.ToString(), StringComparison.Ordinal)))
            {
                return directory;
            }
            //Avoid removal when there is only the dir separator and another
            //dir separator or volume separator
            if (directory.Length > 1 && (
                (directory[directory.Length - 2] == Path.VolumeSeparatorChar) ||
                (directory[directory.Length - 2] == Path.DirectorySeparatorChar) ||
                (directory[directory.Length - 2] == Path.AltDirectorySeparatorChar)))
            {
                return directory;
            }
            // Exactly one trailing separator is removed.
            return directory[..^1];
        }

        /// <summary>
        /// Adds a trailing directory separator to a path, as long as the current is not one already.
        /// </summary>
        /// <param name="directory">Directory string</param>
        /// <returns>null if directory is null. The directory with an ending dir separator otherwise</returns>
        public static string AddTrailingDirSeparator(string directory)
        {
            if (directory == null)
            {
                return null;
            }

            if (directory.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) ||
            directory.EndsWith(Path.AltDirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                return directory;
            }
            // The platform's primary separator is always appended, even when the path uses the
            // alternate one elsewhere.
            return directory + Path.DirectorySeparatorChar;
        }

        #endregion

        #region "User Names"
        /// <summary>
        /// Decodes a Domain/User into its parts
        /// </summary>
        /// <param name="encoded">[domain\]user encoded name</param>
        /// <param name="domain">Out: Domain name. If missing domain and forceLocalDomain is passed, "." is assigned</param>
        /// <param name="forceLocalDomain">If input string doesn't have a domain and this is set, a local domain is assumed</param>
        public static string DecodeUserNameDomain(string encoded, out string domain, bool forceLocalDomain = false)
        {
            domain = null;
            if (encoded == null)
            {
                // A null input is handled as empty, so it returns "" with no domain, or "." when
                // forceLocalDomain is set.
                encoded = string.Empty;
            }

            //Check if it has a domain name
            int slashPos = encoded.IndexOf(userDomainSeparator, StringComparison.OrdinalIgnoreCase);
            string userName;
            if (slashPos >= 0)
            {
                //We have a domain, separate it
                domain = encoded[..slashPos];
                userName = encoded[(slashPos + 1)..];
            }
            else
            {
                //No domain, only use the string as username
                userName = encoded;
            }

            //If there is no domain and we are forcing it, return the canonical
            //local domain
            if (string.IsNullOrEmpty(domain) && forceLocalDomain)
            {
                domain = localMachine;
            }

            return userName;
        }

        /// <summary>
        /// Takes a domain\user and returns encoded without the try domain, if
        /// there is one, and it is local
        /// </summary>
        public static string SimplifyUserName(string userName)
        {
            string user = DecodeUserNameDomain(userName, out string domain, false);

            // Only the exact "." domain is dropped, so ".\bob" becomes "bob" while other domains
            // are kept.
            if (domain == localMachine)
            {
                domain = null;
            }

            return EncodeUserNameDomain(domain, user);
        }

        /// <summary>
        /// Encodes a Domain/User into a brilara.ini supported string
        /// </summary>
        /// <param name="domain">Domain name</param>
        /// <param name="userName">User name</param>
        /// <param name="forceLocalDomain">If true and domain is missing, ".\" will be returned before username</param>
        public static string EncodeUserNameDomain(string domain, string userName, bool forceLocalDomain = false)
        {
            // A domain that is empty or whitespace counts as missing.
            if (string.IsNullOrWhiteSpace(domain))
            {
                if (forceLocalDomain)
                {
                    return localMachine + userDomainSeparator + userName;
                }
                else
                {
                    return userName;
                }
            }
            else
            {
                return (domain + userDomainSeparator + userName);
            }
        }
        #endregion
	}
}
