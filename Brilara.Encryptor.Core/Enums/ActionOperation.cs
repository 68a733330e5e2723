using System.Text.Json.Serialization;

namespace Brilara.Encryptor.Enums;

/// <summary>The different actions that can happen during an operation.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ActionOperation
{
	/// <summary>A file that is going to be processed.</summary>
	FileBegins,

	/// <summary>A file that ends to be processed.</summary>
	FileEnds,

	/// <summary>Only the progress status is updated.</summary>
	ProgressReport
}
