using System;

namespace Brilara.DiskProfiler {
	/// <summary>
	/// Filter
	/// </summary>
	public enum FilterType {
		/// <summary>
		/// Mask in DOS format
		/// </summary>
		Mask = 0,
		/// <summary>
		/// Regular expression
		/// </summary>
		RegularExpression = 1,
		/// <summary>
		/// Smaller than
		/// </summary>
		SizeSmallerThan,
		/// <summary>
		/// Equal
		/// </summary>
		SizeEqualTo,
		/// <summary>
		/// Larger than
		/// </summary>
		SizeLargerThan,
		/// <summary>
		/// Creation date older than
		/// </summary>
		CreateDateOlderThan,
		/// <summary>
		/// Creation date equal than
		/// </summary>
		CreateDateEqualTo,
		/// <summary>
		/// Creation date newer than
		/// </summary>
		CreateDateNewerThan,
		/// <summary>
		/// Modification date older than
		/// </summary>
		ModifyDateOlderThan,
		/// <summary>
		/// Modification date equal than
		/// </summary>
		ModifyDateEqualTo,
		/// <summary>
		/// Modificaion date newer than
		/// </summary>
		ModifyDateNewerThan,
		/// <summary>
		/// Whole directory
		/// </summary>
		WholeDirectory,
	}
	/// <summary>
	/// Filter affinity
	/// </summary>
	public enum FilterAffinity {
		/// <summary>
		/// Exclude matching files
		/// </summary>
		Exclude = 0,
		/// <summary>
		/// Include only whatch is matching
		/// </summary>
		IncludeOnly,
	}

	/// <summary>
	/// Case sensitivity
	/// </summary>
	public enum CaseSensitivity {
		/// <summary>
		/// Check in OS
		/// </summary>
		OsDependent = 0,
		/// <summary>
		/// Case sensitive
		/// </summary>
		CaseSensitive,
		/// <summary>
		/// Insensitive
		/// </summary>
		CaseInsensitive,
	}
	/// <summary>
	/// Size comparison
	/// </summary>
	public enum SizeComparison {
		/// <summary>
		/// Is smaller than
		/// </summary>
		SmallerThan = -1,
		/// <summary>
		/// Equal to
		/// </summary>
		EqualTo = 0,
		/// <summary>
		/// Larger than
		/// </summary>
		LargerThan = 1,
		/// <summary>
		/// Unknown relation
		/// </summary>
		Unknown = 100,
	}
	/// <summary>
	/// Timestamp comparison
	/// </summary>
	public enum TimeStampComparison {
		/// <summary>
		/// Newer than
		/// </summary>
		NewerThan = -1,
		/// <summary>
		/// Equal to
		/// </summary>
		EqualTo = 0,
		/// <summary>
		/// Older than
		/// </summary>
		OlderThan = 1,
		/// <summary>
		/// Unknown
		/// </summary>
		Unknown = 100,
	}

	/// <summary>
	/// Type of log
	/// </summary>
	public enum LogType {
		/// <summary>
		/// Trivial observation
		/// </summary>
		Trivial = 0,
		/// <summary>
		/// Simple information
		/// </summary>
		Info,
		/// <summary>
		/// Warning
		/// </summary>
		Warning,
		/// <summary>
		/// Error
		/// </summary>
		Error,
	}
}
