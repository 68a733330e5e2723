namespace Brilara.DiskProfiler.Converters;

/// <summary>Paused shows the play icon, running shows the pause icon.</summary>
public class BoolToPauseIcon() : BoolToIcon("ImgPlay", "ImgPause");
