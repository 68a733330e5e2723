using System;

namespace Brilara.Encryptor.Classes;

/// <summary>The result of the execution update.</summary>
public class UpdateResult
{
	/// <summary>Gets or sets the result.</summary>
	public bool Result { get; set; }

	/// <summary>Sets if a new version has been found.</summary>
	public bool NewVersionFound { set => this.FoundNewVersion = value; }

	/// <summary>Sets the version.</summary>
	public string Version { set => this.VersionFound = value; }

	/// <summary>Sets the time stamp.</summary>
	public DateTime? TimeStamp { set => this.VersionFoundTimeStamp = value; }

	/// <summary>Sets the version details.</summary>
	public string VersionDetails { set => this.VersionDetailsUrl = value; }

	/// <summary>Gets or sets the error message.</summary>
	public string ErrorMessage { get; set; }

	/// <summary>True if a new version is found.</summary>
	private bool FoundNewVersion;

	/// <summary>The new version available.</summary>
	private string? VersionFound;

	/// <summary>The time stamp of the new version available.</summary>
	private DateTime? VersionFoundTimeStamp;

	/// <summary>The URL to show the details of the new version.</summary>
	private string? VersionDetailsUrl;
}
