using System.Text.Json.Serialization;

namespace Brilara.Encryptor.Enums;

/// <summary>The different palettes for the theme colors.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum UiThemePalette
{
	/// <summary>Default palette, Teal.</summary>
	Default = 0,

	/// <summary>Lavender palette.</summary>
	Lavender,

	/// <summary>Forest palette.</summary>
	Forest,

	/// <summary>Night time palette.</summary>
	NightTime
}
