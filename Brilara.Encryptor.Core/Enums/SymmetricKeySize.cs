namespace Brilara.Encryptor.Enums;

/// <summary>Defines the available sizes for the symmetric keys.</summary>
public enum SymmetricKeySize
{
	/// <summary>128-bits Symmetric key.</summary>
	Aes128,

	/// <summary>192-bits Symmetric key.</summary>
	Aes192,

	/// <summary>256-bits Symmetric key.</summary>
	Aes256
}
