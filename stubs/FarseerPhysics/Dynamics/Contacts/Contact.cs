// Stand-in for the outside library FarseerPhysics, written from the game's calls to it.
using Microsoft.Xna.Framework;
using FarseerPhysics.Common;
using AContact = nkast.Aether.Physics2D.Dynamics.Contacts.Contact;

namespace FarseerPhysics.Dynamics.Contacts
{
    #region Contact
    /// <summary>
    /// A contact between two fixtures, as handed to a collision handler.
    /// </summary>
    public class Contact
    {
        #region Fields
        /// <summary>
        /// The Aether contact this contact stands for.
        /// </summary>
        private readonly AContact aether;
        #endregion

        #region Initialization
        internal Contact(AContact aether)
        {
            this.aether = aether;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Gets the contact normal in world coordinates. The points are not kept.
        /// </summary>
        public void GetWorldManifold(out Vector2 normal, out FixedArray2<Vector2> points)
        {
            nkast.Aether.Physics2D.Common.FixedArray2<Vector2> aetherPoints;
            aether.GetWorldManifold(out normal, out aetherPoints);
            points = new FixedArray2<Vector2>();
        }
        #endregion
    }
    #endregion
}
