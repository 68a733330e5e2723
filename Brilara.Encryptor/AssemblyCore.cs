namespace Brilara.Encryptor;

/// <summary>
/// The program's name and version. The name holds no dot, because the settings files are named
/// after it with Path.ChangeExtension.
/// </summary>
public static class AssemblyCore
{
	public const string ApplicationName = "Brilara Encryptor";

	public const string ApplicationVersion = "1.0.0";
}
