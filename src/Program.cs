#region Using Statements
#endregion

namespace Afterdeath
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            using (AfterdeathGame game = new AfterdeathGame())
            {
                game.Run();
            }
        }
    }
#endif
}
