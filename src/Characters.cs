namespace Afterdeath
{
    /// <summary>
    /// The playable characters, in the order the character select screen lists them. The value is
    /// also the character's index into the level high scores.
    /// </summary>
    public enum Characters
    {
        Death,
        AllSeeingEye,
        UndeadIcarus,
        SinisterSquirrel,
        SaccharineSaviors,
        TheTraveler,
        CaptainBuzzkill
    }
}
