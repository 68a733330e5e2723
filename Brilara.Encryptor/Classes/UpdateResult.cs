/*
 * Carries the outcome of one update check: a success flag, the error text, and the version, date
 * and notes read from the server.
 */
using System;

namespace Brilara.Encryptor.Classes;

public class UpdateResult
{
	#region Properties

	public bool Result { get; set; }
	public string ErrorMessage { get; set; } = string.Empty;
	public bool NewVersionFound { get; set; }
	public string? Version { get; set; }
	public Nullable<DateTime> TimeStamp { get; set; }
	public string? VersionDetails { get; set; }

	#endregion

}
