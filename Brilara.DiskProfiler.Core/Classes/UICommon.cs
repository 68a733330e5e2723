using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Brilara.Common.Core.Elementals;

namespace Brilara.DiskProfiler.Classes {
	/// <summary>
	/// Class with common methods for the user interface
	/// </summary>
	public static class UICommon {

		/// <summary>
		/// Attributes to text, verbose mode
		/// </summary>
		/// <param name="attributes">Attributes</param>
		/// <param name="polyglot">Translator class</param>
		/// <returns>Text</returns>
		public static String AttributeToTextLong (FileAttributes attributes, [NotNull] Translator polyglot) {
			// A value of zero gives an empty string rather than the file entry or the "-"
			// placeholder.
			if (attributes == 0) {
				return String.Empty;
			}

			List<String> Lines = new List<string>();

			// The first entry is always present: a value without the Directory flag is listed as a
			// file, even if no other flag is set.
			if (attributes.HasFlag(FileAttributes.Directory)) {
				// The directory and file entries look up the translator with string keys, while
				// every other entry uses an integer key.
				Lines.Add(polyglot["423"]);
			} else {
				Lines.Add(polyglot["424"]);
			}
			if (attributes.HasFlag(FileAttributes.ReadOnly)) {
				Lines.Add(polyglot[425]);
			}
			if (attributes.HasFlag(FileAttributes.Hidden)) {
				Lines.Add(polyglot[426]);
			}
			if (attributes.HasFlag(FileAttributes.System)) {
				Lines.Add(polyglot[427]);
			}
			if (attributes.HasFlag(FileAttributes.Archive)) {
				Lines.Add(polyglot[428]);
			}
			if (attributes.HasFlag(FileAttributes.Device)) {
				Lines.Add(polyglot[429]);
			}
			// Normal is listed like any other flag, so it still shows up if it is combined with
			// other bits.
			if (attributes.HasFlag(FileAttributes.Normal)) {
				Lines.Add(polyglot[430]);
			}
			if (attributes.HasFlag(FileAttributes.Temporary)) {
				Lines.Add(polyglot[431]);
			}
			if (attributes.HasFlag(FileAttributes.SparseFile)) {
				Lines.Add(polyglot[432]);
			}
			if (attributes.HasFlag(FileAttributes.ReparsePoint)) {
				Lines.Add(polyglot[433]);
			}
			if (attributes.HasFlag(FileAttributes.Compressed)) {
				Lines.Add(polyglot[434]);
			}
			if (attributes.HasFlag(FileAttributes.Offline)) {
				Lines.Add(polyglot[435]);
			}
			if (attributes.HasFlag(FileAttributes.NotContentIndexed)) {
				Lines.Add(polyglot[436]);
			}
			if (attributes.HasFlag(FileAttributes.Encrypted)) {
				Lines.Add(polyglot[437]);
			}
			if (attributes.HasFlag(FileAttributes.IntegrityStream)) {
				Lines.Add(polyglot[438]);
			}
			if (attributes.HasFlag(FileAttributes.NoScrubData)) {
				Lines.Add(polyglot[439]);
			}

			if (Lines.Count > 0) {
				return String.Join(Environment.NewLine, Lines);
			}

			// Only reachable for a nonzero value: the first entry (directory or file) is always
			// added, so the list is never empty here.
			return "-";
		}

		/// <summary>
		/// Attribute to text, compact mode
		/// </summary>
		/// <param name="attributes">File attributes</param>
		/// <returns>Text representation </returns>
		public static String AttributeToTextShort (FileAttributes attributes) {
			if (attributes == 0) {
				return String.Empty;
			}

			List<String> Lines = new List<string>();

			if (attributes.HasFlag(FileAttributes.Directory)) {
				Lines.Add("d");
			} else {
				Lines.Add("f");
			}
			if (attributes.HasFlag(FileAttributes.ReadOnly)) {
				Lines.Add("r");
			}
			if (attributes.HasFlag(FileAttributes.Hidden)) {
				Lines.Add("h");
			}
			if (attributes.HasFlag(FileAttributes.System)) {
				Lines.Add("s");
			}
			if (attributes.HasFlag(FileAttributes.Archive)) {
				Lines.Add("a");
			}
			if (attributes.HasFlag(FileAttributes.Device)) {
				// Multi-letter codes keep single flags apart, so "dv" for Device cannot be
				// mistaken for "d" followed by "v".
				Lines.Add("dv");
			}
			if (attributes.HasFlag(FileAttributes.Normal)) {
				Lines.Add("n");
			}
			if (attributes.HasFlag(FileAttributes.Temporary)) {
				Lines.Add("t");
			}
			if (attributes.HasFlag(FileAttributes.SparseFile)) {
				Lines.Add("sf");
			}
			if (attributes.HasFlag(FileAttributes.ReparsePoint)) {
				Lines.Add("rp");
			}
			if (attributes.HasFlag(FileAttributes.Compressed)) {
				Lines.Add("c");
			}
			if (attributes.HasFlag(FileAttributes.Offline)) {
				Lines.Add("o");
			}
			if (attributes.HasFlag(FileAttributes.NotContentIndexed)) {
				Lines.Add("ni");
			}
			if (attributes.HasFlag(FileAttributes.Encrypted)) {
				Lines.Add("e");
			}
			if (attributes.HasFlag(FileAttributes.IntegrityStream)) {
				Lines.Add("is");
			}
			if (attributes.HasFlag(FileAttributes.NoScrubData)) {
				Lines.Add("ns");
			}

			if (Lines.Count > 0) {
				// Codes are joined with hyphens in a fixed order, for example Directory with
				// Hidden and System gives "d-h-s".
				return String.Join("-", Lines);
			}

			return "-";
		}

		/// <summary>
		/// Format a double value
		/// </summary>
		/// <param name="value">Value</param>
		/// <returns>Formatted string</returns>
		public static String FormatDouble (Double value) {
			// Always two decimal places in the current culture, for example 3.14159 gives "3.14"
			// and 2 gives "2.00".
			return $"{value:0.00}";
		}
	}

}
