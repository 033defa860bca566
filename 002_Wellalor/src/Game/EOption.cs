namespace Wellalor.Game
{
    /// <summary>
    /// The player options, in the order CPlayerState._InitializeOptionArray adds them: GetOption
    /// indexes the option array by casting to int.
    /// </summary>
    public enum EOption
    {
        SoftAimMod,
        OptionB,
    }
}
