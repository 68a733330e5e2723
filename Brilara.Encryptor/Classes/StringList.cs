namespace Brilara.Encryptor.Classes;

/// <summary>Translator ids used by the classes.</summary>
public enum StringList
{
	STR_WARNING_MSG_INVALID_SERVER_RESPONSE = 271,
}
