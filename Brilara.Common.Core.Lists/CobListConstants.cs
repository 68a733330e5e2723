/*
 * Shared constants for the list classes: separator and quote characters, a -1 no-index sentinel,
 * text markers built around the reserved '§' character, margin settings and level sentinels.
 */
namespace Brilara.Common.Core.Lists;

/// <summary>
/// Stores constants to use across the whole project.
/// </summary>
public static class CobListConstants {

    /// <summary>
    /// CobStringList starts with this as its CommaSeparator, which joins lines in CommaText and
    /// splits them back apart.
    /// </summary>
    public const char DefaultCommaSeparator = ',';
    public const char QuoteChar = '"';
    public const char DefaultKeyValueSeparator = '=';

    public const int NoIndex = -1;

    public const string ObjectBegin = "<§- ";
    public const string ObjectEnd = " -§>";
    public const string ObjectEndBegin = "<§§- ";
    public const string ObjectEndEnd = " -§§>";
    public const string ExternalBegin = "{ *§* ";
    public const string ExternalEnd = " *§* }";

    public const string MarkDuplicatedKeys = "§DuplicatedKeys:";
    public const string MarkCaseSensitive = "§CaseSensitive:";
    public const string MarkPairSeparator = "§PairSeparator:";

    public const char ReservedChar = '§';
    public const char MarginChar = ' ';
    public const int MarginSize = 4;

    public const int NOLEVEL = -1;
    public const int INLEVEL = 0;

}
