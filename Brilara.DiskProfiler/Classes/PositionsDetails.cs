namespace Brilara.DiskProfiler.Classes;

/// <summary>The size of the details window.</summary>
public class PositionsDetails(int screenWidth, int screenHeight) : Positions(screenWidth, screenHeight);
