namespace Wellalor.Game
{
    /// <summary>
    /// Kind of damage a hit does. Stored as a number in data (SInt32 "DamageType").
    /// </summary>
    public enum EDamageType
    {
        Ballistic = 0,
        Energetic = 1,
        Explosive = 2,
        Melee = 3,
    }
}
