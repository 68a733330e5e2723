using System.IO;
using Brilara.Common.Core.Elementals;

namespace Brilara.DiskProfiler
{
    // This class is the extension of the base ElementalsTool
    public static class ElementalToolsEx
    {
        // Execution path
        public static string PathApplication
        {
            // Static initializers run once, on first use of the type. Every path here is then
            // fixed for the process, and later environment changes are not seen.
            get;
        } = ElementalTool.PathApplication;

        // Local settings application storage
        public static string PathLocalSettings
        {
            get;
        } = Path.Combine(ElementalTool.PathRootLocalSettings, Constants.AuthorShort, Constants.AppName);

        // Local history settings application storage
        public static string PathLocalHistory
        {
            // History and its Data folder nest under the local settings folder: local, then
            // History, then Data.
            get;
        } = Path.Combine(ElementalTool.PathRootLocalSettings, Constants.AuthorShort, Constants.AppName, Constants.DirHistory);

        // Local history settings data application storage
        public static string PathLocalHistoryData
        {
            get;
        } = Path.Combine(ElementalTool.PathRootLocalSettings, Constants.AuthorShort, Constants.AppName, Constants.DirHistory, Constants.DirData);

        // Roaming settings application storage
        public static string PathRoamingSettings
        {
            // The same vendor and product folders, but under the roaming root instead of the local
            // one.
            get;
        } = Path.Combine(ElementalTool.PathRootLocalSettingsRoaming, Constants.AuthorShort, Constants.AppName);

        // Tools directory
        public static string PathTools
        {
            get;
        } = Path.Combine(ElementalTool.PathApplication, Constants.DirTools);

        // Language directory
        public static string PathLanguages
        {
            get;
        } = ElementalTool.PathLanguages;

        // Local temporal directory
        public static string PathTemp
        {
            // Path.GetTempPath ends with a directory separator; Path.Combine accepts that.
            get;
        } = Path.GetTempPath();
    }
}
