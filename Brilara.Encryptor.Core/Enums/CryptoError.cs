namespace Brilara.Encryptor.Enums;

/// <summary>The type of errors that can happen when using the cypto message.</summary>
public enum CryptoError
{
	/// <summary>No error.</summary>
	None,

	/// <summary>Empty password.</summary>
	EmptyPassword,

	/// <summary>Unknown encryption method.</summary>
	UnknownEncryptionMethod,

	/// <summary>Bad header in the cyphered message.</summary>
	BadHeader,

	/// <summary>Bad password or corrupted string.</summary>
	BadPasswordOrCorruptedString,

	/// <summary>Bad input.</summary>
	BadInput,

	/// <summary>Unknow error.</summary>
	UnknownError
}
