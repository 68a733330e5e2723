using System.IO;
using Brilara.Common.Core.Elementals;

namespace Brilara.Encryptor.Classes;

/// <summary>The paths used by Brilara Encryptor to store files and configuration data.</summary>
public static class ElementalPaths
{
	/// <summary>The path to where the program resides.</summary>
	public static string PathApplication { get; } = ElementalTool.PathApplication;

	/// <summary>The path to application local settings.</summary>
	public static string PathLocalSettings { get; } = Path.Combine(ElementalTool.PathRootLocalSettings, "ZalraVel", "Brilara Encryptor");

	/// <summary>The path to directory where the keys are stored.</summary>
	public static string PathKeysDirectory { get; } = Path.Combine(ElementalTool.PathRootLocalSettings, "ZalraVel", "Brilara Encryptor", "Keys");

	/// <summary>
	/// Static initializers run in textual order, so these must stay below PathKeysDirectory; moved
	/// above it, they would combine a null path and throw.
	/// </summary>
	private static readonly string StrPathPublicKeysDirectory = Path.Combine(PathKeysDirectory, "Public");
	private static readonly string StrPathPrivateKeysDirectory = Path.Combine(PathKeysDirectory, "Private");
	/// <summary>
	/// This is the roaming root, kept apart from the local settings path above.
	/// </summary>
	private static readonly string PathRootLocalSettingsRoaming = Path.Combine(ElementalTool.PathRootLocalSettingsRoaming, "ZalraVel", "Brilara Encryptor");
	private static readonly string PathLanguages = ElementalTool.PathLanguages;
	/// <summary>
	/// This is read once, when the type is first initialized.
	/// </summary>
	private static readonly string PathTemp = Path.GetTempPath();
}
