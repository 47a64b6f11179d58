// Stand-in for the outside library FarseerPhysics, written from the game's calls to it.
using AFixture = nkast.Aether.Physics2D.Dynamics.Fixture;

namespace FarseerPhysics.Dynamics
{
    #region Fixture
    /// <summary>
    /// A shape attached to a body, standing for one Aether fixture for its whole life, so the
    /// same Fixture object reaches every handler.
    /// </summary>
    public class Fixture
    {
        #region Fields
        /// <summary>
        /// The Aether fixture this fixture stands for. Its Tag holds this fixture.
        /// </summary>
        internal readonly AFixture Aether;

        /// <summary>
        /// The body the fixture belongs to.
        /// </summary>
        public readonly Body Body;

        /// <summary>
        /// The game's own data for the fixture.
        /// </summary>
        public object UserData;
        #endregion

        #region Initialization
        /// <summary>
        /// Wraps a fixture just made on the body's Aether body and adds it to the body.
        /// </summary>
        internal Fixture(Body body, AFixture aether, object userData)
        {
            Aether = aether;
            Aether.Tag = this;
            Body = body;
            UserData = userData;
            body.Fixtures.Add(this);
        }
        #endregion

        #region Properties
        public bool IsSensor
        {
            get { return Aether.IsSensor; }
            set { Aether.IsSensor = value; }
        }

        public Category CollisionCategories
        {
            get { return (Category)Aether.CollisionCategories; }
        }
        #endregion
    }
    #endregion
}
