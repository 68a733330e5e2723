namespace Brilara.Encryptor;

/// <summary>Contains the constants for both Brilara Encryptor.</summary>
public static class Constants
{
	/// <summary>The key footer size with the size already included to fit the height of a console box.</summary>
	public static string KeyFooterSizeH { get; } = KeyFooterSize.Substring(0, 42);
	/// <summary>
	/// Being const, this is set before KeyFooterSizeH reads it, and it must stay at least 42
	/// characters or Substring throws.
	/// </summary>
	public const string KeyFooterSize = "******************************** KeySize: {0} ";
}
