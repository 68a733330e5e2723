using System.Text.Json.Serialization;

namespace Brilara.Encryptor.Enums;

/// <summary>Determines the look of the Theme for the main window.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum UiTheme
{
	/// <summary>System dependency.</summary>
	OSDependent = 0,

	/// <summary>Light theme.</summary>
	Light,

	/// <summary>Dark theme.</summary>
	Dark
}
