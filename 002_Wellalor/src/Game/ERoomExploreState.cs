namespace Wellalor.Game
{
    /// <summary>
    /// How much of a room the player knows. Unknown rooms are Invisible (also called Unexplored by
    /// the map). Stored as a number in saves (SInt32 "RoomExploreState").
    /// </summary>
    public enum ERoomExploreState
    {
        Invisible = 0,
        Discovered = 1,
        Explored = 2,

        Unexplored = Invisible,
    }
}
