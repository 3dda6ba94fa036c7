/// <summary>
/// Turns game events into points: cleared rows give 40, 100, 300 or 1200 times the level, with
/// level 0 counted as 1; each soft-drop step gives 1 and each hard-drop step gives 2.
/// </summary>
public static class PlayerScore
{
    public static int FromRows(int rows, int currentLevel )
    {
        var clearMultiplier = currentLevel > 0 ? currentLevel : 1;
        return rows switch
        {
            1 => 40 * clearMultiplier,
            2 => 100 * clearMultiplier,
            3 => 300 * clearMultiplier,
            4 => 1200 * clearMultiplier,
            _ => 0
        };
    }
    
    public static int ForSoftDrop()
    {
        return 1;
    }
    
    public static int ForHardDrop(int rowCount)
    {
        return rowCount * 2;
    }
}
