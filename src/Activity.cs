namespace Afterdeath
{
    /// <summary>
    /// What a character is doing, which decides how it moves and which frames it draws.
    /// </summary>
    public enum Activity
    {
        None,
        Idle,
        Walk,
        Run,
        Prejump,
        Jump,
        Fall,
        Slide,
        Death
    }
}
