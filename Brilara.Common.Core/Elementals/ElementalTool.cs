using System;
using System.IO;

namespace Brilara.Common.Core.Elementals
{
    /// <summary>
    /// The base folders every program builds its own paths on.
    /// </summary>
    public static class ElementalTool
    {
        /// <summary>
        /// The folder the program runs from.
        /// </summary>
        public static string PathApplication { get; } = AppContext.BaseDirectory;

        /// <summary>
        /// The per-user root for local settings.
        /// </summary>
        public static string PathRootLocalSettings { get; } = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);

        /// <summary>
        /// The per-user root for roaming settings.
        /// </summary>
        public static string PathRootLocalSettingsRoaming { get; } = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);

        /// <summary>
        /// The folder that holds the language files, beside the program.
        /// </summary>
        public static string PathLanguages { get; } = Path.Combine(AppContext.BaseDirectory, "Languages");
    }
}
