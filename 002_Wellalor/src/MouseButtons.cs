namespace Wellalor
{
    /// <summary>
    /// A mouse button a control can be bound to. Stored as a number in ControlMap.prop (UInt32
    /// "MouseButton"), with the Windows Forms values; None is 0, so a missing field means unbound.
    /// </summary>
    public enum MouseButtons
    {
        None = 0,
        Left = 0x00100000,
        Right = 0x00200000,
        Middle = 0x00400000,
    }
}
