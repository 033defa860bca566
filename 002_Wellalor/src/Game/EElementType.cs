namespace Wellalor.Game
{
    /// <summary>
    /// Element a hit carries besides its damage. Stored as a number in data (SInt32 "ElementType",
    /// "ShieldMimicEType").
    /// </summary>
    public enum EElementType
    {
        None = 0,
        Fire = 1,
        Eletrical = 2,
        Poison = 3,
    }
}
