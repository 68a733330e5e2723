namespace Brilara.DiskProfiler.Converters;

/// <summary>A folder shows the folder icon, a file the file icon.</summary>
public class BoolToFSIcon() : BoolToIcon("ImgFolder", "ImgFile");
