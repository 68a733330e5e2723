using System.Text.Json.Serialization;

namespace Brilara.Encryptor.Classes;

/// <summary>The class that holds a token with the key data.</summary>
public sealed class KeyToken
{
	/// <summary>Gets or sets the type of the token.</summary>
	[JsonIgnore]
	public bool IsPrivate { get; set; } = true;

	/// <summary>Gets or sets the name of the key.</summary>
	public string KeyName { get; set; } = string.Empty;

	/// <summary>Gets or sets the full name of the token.</summary>
	public string FullName { get; set; } = string.Empty;

	/// <summary>Gets or sets a value indicating whether this <see cref="KeyToken"/> is encrypted.</summary>
	public bool IsEncrypted { get; set; }

	/// <summary>Gets or sets the size of the key.</summary>
	public int? KeySize { get; set; } = null;
}
