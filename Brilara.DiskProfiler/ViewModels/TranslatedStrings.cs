namespace Brilara.DiskProfiler.ViewModels;

/// <summary>Translator ids of the about box.</summary>
public enum TransStrings
{
	tsTitle = 10,
	tsVersion = 11,
	tsCopyright = 12,
	tsCurrentLanguage = 13,
	tsCurrentTranslator = 14,
	tsCurrentTranslatorMail = 15,
}

/// <summary>Translator ids of the details window.</summary>
public enum Strings
{
	STR_NAME = 20,
	STR_SIZE = 21,
	STR_SIZE_FMT = 22,
	STR_DIRECTORIES = 23,
	STR_FILES = 24,
	STR_LINKS = 25,
	STR_ERRORS = 26,
	STR_CREATION_DATE = 27,
	STR_LAST_MODIFIED = 28,
	STR_ATTRIBUTES = 29,
	STR_DISKPERCENTAGE = 30,
}
