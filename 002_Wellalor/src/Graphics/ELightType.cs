namespace Wellalor.Graphics
{
    /// <summary>
    /// Kind of FXLight. Stored as a number in data (SInt32 "Type").
    /// </summary>
    public enum ELightType
    {
        Point = 0,
        Spot = 1,
    }
}
