namespace Wellalor.Game
{
    /// <summary>
    /// How a weapon fires. Stored as a number in data (SInt32 "WeaponType").
    /// </summary>
    public enum EWeaponType
    {
        Projectile = 0,
        Laser = 1,
        Lightning = 2,
    }
}
