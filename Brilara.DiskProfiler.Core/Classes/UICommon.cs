/*
 * Turns a FileAttributes bit set into display text for the user interface, and formats doubles to
 * two decimals. Both attribute renderers check the same flags in the same fixed order, so the two
 * forms list attributes alike. The long form looks up each label in the given Translator and puts
 * one per line. The short form takes labels from Constants and joins them with
 * Constants.AttrJoiner. The class keeps no state, so its methods can be called in any order.
 */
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
			// A value with no bits set gives an empty string instead of a file label, so callers
			// can show a blank cell for missing attributes.
			if (attributes == 0) {
				return String.Empty;
			}

			List<String> lines = new List<string>();

			// Every nonzero value first gets exactly one type entry, directory or file, before any
			// other flag. For example, Directory|Hidden yields the directory label and then the
			// hidden label.
			if (attributes.HasFlag(FileAttributes.Directory)) {
				lines.Add(polyglot["423"]);
			} else {
				lines.Add(polyglot["424"]);
			}
			if (attributes.HasFlag(FileAttributes.ReadOnly)) {
				lines.Add(polyglot[425]);
			}
			if (attributes.HasFlag(FileAttributes.Hidden)) {
				lines.Add(polyglot[426]);
			}
			if (attributes.HasFlag(FileAttributes.System)) {
				lines.Add(polyglot[427]);
			}
			if (attributes.HasFlag(FileAttributes.Archive)) {
				lines.Add(polyglot[428]);
			}
			if (attributes.HasFlag(FileAttributes.Device)) {
				lines.Add(polyglot[429]);
			}
			// HasFlag is true only when all bits of the given flag are set, so each check below
			// adds its label independently. A file that is both ReadOnly and Archive gets both
			// labels.
			if (attributes.HasFlag(FileAttributes.Normal)) {
				lines.Add(polyglot[430]);
			}
			if (attributes.HasFlag(FileAttributes.Temporary)) {
				lines.Add(polyglot[431]);
			}
			if (attributes.HasFlag(FileAttributes.SparseFile)) {
				lines.Add(polyglot[432]);
			}
			if (attributes.HasFlag(FileAttributes.ReparsePoint)) {
				lines.Add(polyglot[433]);
			}
			if (attributes.HasFlag(FileAttributes.Compressed)) {
				lines.Add(polyglot[434]);
			}
			if (attributes.HasFlag(FileAttributes.Offline)) {
				lines.Add(polyglot[435]);
			}
			if (attributes.HasFlag(FileAttributes.NotContentIndexed)) {
				lines.Add(polyglot[436]);
			}
			if (attributes.HasFlag(FileAttributes.Encrypted)) {
				lines.Add(polyglot[437]);
			}
			if (attributes.HasFlag(FileAttributes.IntegrityStream)) {
				lines.Add(polyglot[438]);
			}
			if (attributes.HasFlag(FileAttributes.NoScrubData)) {
				lines.Add(polyglot[439]);
			}

			if (lines.Count > 0) {
				// Each label goes on its own line, so multi-line display text grows with the
				// number of flags set.
				return String.Join(Environment.NewLine, lines);
			}

			return "-";
		}

		/// <summary>
		/// Attribute to text, compact mode
		/// </summary>
		/// <param name="attributes">File attributes</param>
		/// <returns>Text representation </returns>
		public static String AttributeToTextShort (FileAttributes attributes) {
			// This zero case matches the long form, so both renderers agree on empty input.
			if (attributes == 0) {
				return String.Empty;
			}

			List<String> lines = new List<string>();

			// The labels come from Constants rather than the translator, so this compact form
			// reads the same in every language.
			if (attributes.HasFlag(FileAttributes.Directory)) {
				lines.Add(Constants.AttrDirectory);
			} else {
				lines.Add(Constants.AttrFile);
			}
			if (attributes.HasFlag(FileAttributes.ReadOnly)) {
				lines.Add(Constants.AttrReadOnly);
			}
			if (attributes.HasFlag(FileAttributes.Hidden)) {
				lines.Add(Constants.AttrHidden);
			}
			if (attributes.HasFlag(FileAttributes.System)) {
				lines.Add(Constants.AttrSystem);
			}
			if (attributes.HasFlag(FileAttributes.Archive)) {
				lines.Add(Constants.AttrArchive);
			}
			if (attributes.HasFlag(FileAttributes.Device)) {
				lines.Add(Constants.AttrDevice);
			}
			if (attributes.HasFlag(FileAttributes.Normal)) {
				lines.Add(Constants.AttrNormal);
			}
			if (attributes.HasFlag(FileAttributes.Temporary)) {
				lines.Add(Constants.AttrTemp);
			}
			if (attributes.HasFlag(FileAttributes.SparseFile)) {
				lines.Add(Constants.AttrSparseFile);
			}
			if (attributes.HasFlag(FileAttributes.ReparsePoint)) {
				lines.Add(Constants.AttrReparsePoint);
			}
			if (attributes.HasFlag(FileAttributes.Compressed)) {
				lines.Add(Constants.AttrCompressed);
			}
			if (attributes.HasFlag(FileAttributes.Offline)) {
				lines.Add(Constants.AttrOffline);
			}
			if (attributes.HasFlag(FileAttributes.NotContentIndexed)) {
				lines.Add(Constants.AttrNotIndexed);
			}
			if (attributes.HasFlag(FileAttributes.Encrypted)) {
				lines.Add(Constants.AttrEncrypted);
			}
			if (attributes.HasFlag(FileAttributes.IntegrityStream)) {
				lines.Add(Constants.AttrIntegrityStream);
			}
			if (attributes.HasFlag(FileAttributes.NoScrubData)) {
				lines.Add(Constants.AttrNoScrubData);
			}

			if (lines.Count > 0) {
				// Constants.AttrJoiner separates the codes on one line, for example the file code,
				// the joiner, then the read-only code.
				return String.Join(Constants.AttrJoiner, lines);
			}

			return "-";
		}

		/// <summary>
		/// Format a double value
		/// </summary>
		/// <param name="value">Value</param>
		/// <returns>Formatted string</returns>
		public static String FormatDouble (Double value) {
			// The value always shows two decimals, so 3.14159 gives "3.14" and 2 gives "2.00".
			// Interpolation uses the current culture, which sets the decimal separator.
			return $"{value:0.00}";
		}
	}

}
