// Stand-in for the outside library Krypton, a 2D lighting renderer no package registry serves;
// written from the game's calls to it.
using System;
using Microsoft.Xna.Framework;

namespace Krypton
{
    #region ShadowHull
    /// <summary>
    /// A convex outline that would cast shadows, in pixels around Position, turned by Angle.
    /// </summary>
    public class ShadowHull
    {
        #region Fields
        /// <summary>
        /// The hull's position in world pixels. A field, so its X and Y can be set apart.
        /// </summary>
        public Vector2 Position;

        /// <summary>
        /// The hull's corners around Position, before Angle turns them.
        /// </summary>
        internal Vector2[] Points;
        #endregion

        #region Properties
        public float Angle { get; set; }
        public bool Visible { get; set; } = true;
        #endregion

        #region Creation
        ShadowHull(Vector2[] points)
        {
            Points = points;
        }

        /// <summary>
        /// A rectangle of the given size, centred on Position.
        /// </summary>
        public static ShadowHull CreateRectangle(Vector2 size)
        {
            Vector2 half = size / 2;
            return new ShadowHull(new Vector2[] { -half, new Vector2(half.X, -half.Y), half, new Vector2(-half.X, half.Y) });
        }

        /// <summary>
        /// A regular polygon of the given number of sides around Position.
        /// </summary>
        public static ShadowHull CreateCircle(float radius, int sides)
        {
            Vector2[] points = new Vector2[sides];
            for (int i = 0; i < sides; i++)
            {
                float angle = MathHelper.TwoPi * i / sides;
                points[i] = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * radius;
            }
            return new ShadowHull(points);
        }

        /// <summary>
        /// A hull with a copy of the given corners.
        /// </summary>
        public static ShadowHull CreateConvex(ref Vector2[] points)
        {
            return new ShadowHull((Vector2[])points.Clone());
        }
        #endregion
    }
    #endregion
}
