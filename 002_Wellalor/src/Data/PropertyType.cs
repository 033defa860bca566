namespace Wellalor.Data
{
    /// <summary>
    /// The type byte of a CPropertyStream record. The numbers are stored in every data file, so
    /// they must never change. None (0) is the terminator written by Save_Done.
    /// </summary>
    public enum PropertyType : byte
    {
        None = 0,
        UInt32 = 1,
        UInt32x2 = 2,
        UInt32x3 = 3,
        UInt32x4 = 4,
        SInt32 = 5,
        SInt32x2 = 6,
        SInt32x3 = 7,
        SInt32x4 = 8,
        Float32 = 9,
        Float32x2 = 10,
        Float32x3 = 11,
        Float32x4 = 12,
        String = 13,
        List = 14,
    }
}
