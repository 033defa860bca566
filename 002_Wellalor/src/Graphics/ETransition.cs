namespace Wellalor.Graphics
{
    /// <summary>
    /// Screen transition SceneDrawer plays between rooms. Stored as a number in data (SInt32
    /// "TransitionType").
    /// </summary>
    public enum ETransition
    {
        None = 0,
        CrossFade = 1,
        Fade = 2,
        WipeLtoR = 3,
        WipeRtoL = 4,
    }
}
