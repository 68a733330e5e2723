namespace Brilara.DiskProfiler.Classes;

/// <summary>The size of the history window.</summary>
public class PositionsHistory : Positions
{
	public PositionsHistory() : base(0, 0)
	{
		Width = Constants.DefaultWidthHistory;
		Height = Constants.DefaultHeightHistory;
	}
}
