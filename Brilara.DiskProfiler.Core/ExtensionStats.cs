using System;
using System.Globalization;
using Brilara.Common.Core.Lists;

namespace Brilara.DiskProfiler
{
    public class ExtensionStats
    {
        /// <summary>
        /// The filter extension
        /// </summary>
        public string? Extension
        {
            get;
            set;
        }

        /// <summary>
        /// The size of the extension
        /// </summary>
        public long Size
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the common text representation of the extension stats.
        /// Useful on the history database.
        /// </summary>
        /// <returns>Returns the common text representation of the object</returns>
        public override string ToString()
        {
            // Two fields: extension, then size. FromString reads them back by that position. A
            // null extension is written as Constants.NullValue and restored as null.
            CobStringList list = new CobStringList();

            // Add the fields
            _ = list.Add(Extension ?? Constants.NullValue);
            // Invariant culture keeps the digits free of locale group separators, so the text
            // reads back on any machine.
            _ = list.Add(Size.ToString(CultureInfo.InvariantCulture));

            return list.CommaText;
        }

        /// <summary>
        /// Reads the extension stats from the common text representation of the
        /// object. Useful on the history database.
        /// </summary>
        /// <param name="value">The value to be read from</param>
        public void FromString(string value)
        {
            CobStringList list = new CobStringList
            {
                CommaText = value
            };

            // Validate fields
            if (list.Count != 2)
            {
                // Any other field count leaves the object unchanged, without error.
                return;
            }

            // Each field
            Extension = list[0] == Constants.NullValue ? null : list[0];
            // A non-numeric size throws FormatException after Extension has already been set.
            Size = Convert.ToInt64(list[1], CultureInfo.InvariantCulture);
        }
    }
}
