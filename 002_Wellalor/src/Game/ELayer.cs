namespace Wellalor.Game
{
    /// <summary>
    /// Which save layer of a room a game object is in; CScene.Save and Load pick the game-object
    /// (Default) and level (Level) layers separately.
    /// </summary>
    public enum ELayer
    {
        Default = 0,
        Level = 1,
    }
}
