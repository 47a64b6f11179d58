// Stand-in for the outside library Nuclex.Input, written from the game's calls to it.
namespace Nuclex.Input
{
    #region ExtendedPlayerIndex
    /// <summary>
    /// Names the eight pad slots: One to Four are XNA's players, FifthController to
    /// EightController the extra pads. The values 0 to 7 are the slot numbers.
    /// </summary>
    public enum ExtendedPlayerIndex
    {
        One,
        Two,
        Three,
        Four,
        FifthController,
        SixthController,
        SeventhController,
        EightController
    }
    #endregion
}
