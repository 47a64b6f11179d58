// Stand-in for the outside library FarseerPhysics, written from the game's calls to it.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics.Contacts;
using ABody = nkast.Aether.Physics2D.Dynamics.Body;
using ABodyType = nkast.Aether.Physics2D.Dynamics.BodyType;
using ACategory = nkast.Aether.Physics2D.Dynamics.Category;

namespace FarseerPhysics.Dynamics
{
    #region Body
    /// <summary>
    /// A rigid body, standing for one Aether body for its whole life. Settings made on the body
    /// apply to every fixture it has. Enabled, Position, Rotation and BodyType set while the
    /// world steps are read back at once and reach Aether when Step returns.
    /// </summary>
    public class Body
    {
        #region Fields
        /// <summary>
        /// The Aether body this body stands for. Its Tag holds this body.
        /// </summary>
        internal readonly ABody Aether;

        /// <summary>
        /// The world the body lives in.
        /// </summary>
        internal readonly World World;

        /// <summary>
        /// The fixtures of the body, in the order they were attached.
        /// </summary>
        internal readonly List<Fixture> Fixtures = new List<Fixture>();

        /// <summary>
        /// Bodies this body never collides with.
        /// </summary>
        private HashSet<Body> ignored;

        // Values set while the world was locked, not yet handed on.
        private bool? pendingEnabled;
        private Vector2? pendingPosition;
        private float? pendingRotation;
        private BodyType? pendingBodyType;

        /// <summary>
        /// The game's own data for the body.
        /// </summary>
        public object UserData;

        /// <summary>
        /// Called when a fixture of the body starts touching another, the body's fixture first.
        /// </summary>
        public event OnCollisionEventHandler OnCollision;

        /// <summary>
        /// Called when a fixture of the body stops touching another, the body's fixture first.
        /// </summary>
        public event OnSeparationEventHandler OnSeparation;
        #endregion

        #region Initialization
        /// <summary>
        /// Makes a static body without fixtures at the given position.
        /// </summary>
        internal Body(World world, Vector2 position, object userData)
        {
            World = world;
            UserData = userData;
            Aether = world.Aether.CreateBody(position);
            Aether.Tag = this;
            Aether.OnCollision += (own, other, contact) =>
                OnCollision == null || OnCollision((Fixture)own.Tag, (Fixture)other.Tag, new Contact(contact));
            Aether.OnSeparation += (own, other, contact) =>
            {
                if (OnSeparation != null)
                    OnSeparation((Fixture)own.Tag, (Fixture)other.Tag);
            };
        }
        #endregion

        #region Properties
        public bool Enabled
        {
            get { return pendingEnabled ?? Aether.Enabled; }
            set
            {
                pendingEnabled = value;
                World.Change(() => { Aether.Enabled = value; pendingEnabled = null; });
            }
        }

        public Vector2 Position
        {
            get { return pendingPosition ?? Aether.Position; }
            set
            {
                pendingPosition = value;
                World.Change(() => { Aether.Position = value; pendingPosition = null; });
            }
        }

        public float Rotation
        {
            get { return pendingRotation ?? Aether.Rotation; }
            set
            {
                pendingRotation = value;
                World.Change(() => { Aether.Rotation = value; pendingRotation = null; });
            }
        }

        public BodyType BodyType
        {
            get { return pendingBodyType ?? (BodyType)Aether.BodyType; }
            set
            {
                pendingBodyType = value;
                World.Change(() => { Aether.BodyType = (ABodyType)value; pendingBodyType = null; });
            }
        }

        public Vector2 LinearVelocity
        {
            get { return Aether.LinearVelocity; }
            set { Aether.LinearVelocity = value; }
        }

        public float AngularVelocity
        {
            set { Aether.AngularVelocity = value; }
        }

        public float LinearDamping
        {
            set { Aether.LinearDamping = value; }
        }

        public float AngularDamping
        {
            set { Aether.AngularDamping = value; }
        }

        public bool FixedRotation
        {
            set { Aether.FixedRotation = value; }
        }

        public bool IsBullet
        {
            set { Aether.IsBullet = value; }
        }

        public bool SleepingAllowed
        {
            set { Aether.SleepingAllowed = value; }
        }

        public float Mass
        {
            get { return Aether.Mass; }
        }

        /// <summary>
        /// Sets every fixture of the body to be a sensor or not.
        /// </summary>
        public bool IsSensor
        {
            set
            {
                foreach (Fixture fixture in Fixtures)
                    fixture.Aether.IsSensor = value;
            }
        }

        /// <summary>
        /// Sets the friction of every fixture of the body.
        /// </summary>
        public float Friction
        {
            set
            {
                foreach (Fixture fixture in Fixtures)
                    fixture.Aether.Friction = value;
            }
        }

        /// <summary>
        /// Sets the restitution of every fixture of the body.
        /// </summary>
        public float Restitution
        {
            set
            {
                foreach (Fixture fixture in Fixtures)
                    fixture.Aether.Restitution = value;
            }
        }

        /// <summary>
        /// Sets the collision categories of every fixture of the body.
        /// </summary>
        public Category CollisionCategories
        {
            set
            {
                foreach (Fixture fixture in Fixtures)
                    fixture.Aether.CollisionCategories = (ACategory)value;
            }
        }

        /// <summary>
        /// Sets the categories every fixture of the body collides with.
        /// </summary>
        public Category CollidesWith
        {
            set
            {
                foreach (Fixture fixture in Fixtures)
                    fixture.Aether.CollidesWith = (ACategory)value;
            }
        }

        /// <summary>
        /// Sets the collision group of every fixture of the body.
        /// </summary>
        public short CollisionGroup
        {
            set
            {
                foreach (Fixture fixture in Fixtures)
                    fixture.Aether.CollisionGroup = value;
            }
        }
        #endregion

        #region Methods
        public void ApplyForce(Vector2 force)
        {
            Aether.ApplyForce(force);
        }

        public void ApplyForce(Vector2 force, Vector2 point)
        {
            Aether.ApplyForce(force, point);
        }

        public void ApplyLinearImpulse(Vector2 impulse)
        {
            Aether.ApplyLinearImpulse(impulse);
        }

        public void ApplyLinearImpulse(Vector2 impulse, Vector2 point)
        {
            Aether.ApplyLinearImpulse(impulse, point);
        }

        public void ResetDynamics()
        {
            Aether.ResetDynamics();
        }

        public Vector2 GetLocalPoint(Vector2 worldPoint)
        {
            return Aether.GetLocalPoint(worldPoint);
        }

        /// <summary>
        /// Keeps this body from colliding with the other.
        /// </summary>
        public void IgnoreCollisionWith(Body other)
        {
            if (ignored == null)
                ignored = new HashSet<Body>();
            ignored.Add(other);
        }

        /// <summary>
        /// Whether this body was told to ignore the other.
        /// </summary>
        internal bool Ignores(Body other)
        {
            return ignored != null && ignored.Contains(other);
        }
        #endregion
    }
    #endregion
}
