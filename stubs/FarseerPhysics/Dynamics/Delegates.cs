// Stand-in for the outside library FarseerPhysics, written from the game's calls to it.
using FarseerPhysics.Dynamics.Contacts;

namespace FarseerPhysics.Dynamics
{
    #region Delegates
    /// <summary>
    /// Called when a fixture of the body starts touching another. The body's own fixture comes
    /// first. Returning false disables the contact.
    /// </summary>
    public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);

    /// <summary>
    /// Called when a fixture of the body stops touching another. The body's own fixture comes
    /// first.
    /// </summary>
    public delegate void OnSeparationEventHandler(Fixture fixtureA, Fixture fixtureB);
    #endregion
}
