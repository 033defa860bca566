namespace Wellalor.Game
{
    /// <summary>
    /// What a game object is to collision tests; behaviours set it at Start.
    /// </summary>
    public enum ECollisionType
    {
        None,
        Character,
        Obstructor,
        Platform,
        Pickup,
    }
}
