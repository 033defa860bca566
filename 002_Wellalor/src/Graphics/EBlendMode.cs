namespace Wellalor.Graphics
{
    /// <summary>
    /// How SceneDrawer blends a draw call. It draws Set, Mix, Add and Refract in their passes and
    /// Hud in its own list; the other names say what a caller draws and share one of those modes.
    /// Stored as a number in data (SInt32 "BlendMode").
    /// </summary>
    public enum EBlendMode
    {
        Set = 0,
        Mix = 1,
        Add = 2,
        Refract = 3,
        Hud = 4,
        Background = 5,

        Normal = Mix,
        Character = Mix,
        Cloak = Refract,
        Cloaking = Refract,
        Color = Refract,
    }
}
