namespace Wellalor.Game
{
    /// <summary>
    /// Compass direction a room runs in (the map and compass). Stored as a number in room files
    /// (SInt32 "LevelDirection").
    /// </summary>
    public enum EDirection
    {
        North = 0,
        South = 1,
        East = 2,
        West = 3,
    }
}
