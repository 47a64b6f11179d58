/*
 * Builds a springboard from a polygon: a board body held by a spring joint to a small static
 * anchor post at its left or right end. The polygon's bounding points and centroid, in simulation
 * units, are converted to display units to size and place the parts. The board and anchor are set
 * to ignore each other, and Draw renders the board at its body's position and rotation.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Common;
using FarseerPhysics.Common.Decomposition;

namespace Afterdeath
{
    public class SpringBoard
    {
        Vector2 leftPoint;
        Vector2 rightPoint;
        Vector2 origin;
        float length;
        float height = 10;
        float restitution;
        float friction;
        string anchorDirection;
        Texture2D texture;

        PhysicsObject board;
        StaticPhysicsObject anchor;
        SpringPhysicsObject springJoint;

        public SpringBoard(World world, Vertices vertList, Texture2D texture, string anchorDirection, float restitution, float friction)
        {
            this.restitution = restitution;
            this.friction = friction;
            this.anchorDirection = anchorDirection;
            this.texture = texture;

            SetupSpringboard(world, vertList, texture);
        }

        protected void SetupSpringboard(World world, Vertices vertList, Texture2D texture)
        {
            // Both corners start at the first vertex; leftPoint keeps the smallest X and Y, and
            // rightPoint keeps the largest X and the smallest Y.
            leftPoint = vertList[0];
            rightPoint = vertList[0];

            foreach (Vector2 vert in vertList)
            {
                leftPoint.X = Math.Min(vert.X, leftPoint.X);
                leftPoint.Y = Math.Min(vert.Y, leftPoint.Y);

                rightPoint.X = Math.Max(vert.X, rightPoint.X);
                rightPoint.Y = Math.Min(vert.Y, rightPoint.Y);
            }

            leftPoint.X = ConvertUnits.ToDisplayUnits(leftPoint.X);
            leftPoint.Y = ConvertUnits.ToDisplayUnits(leftPoint.Y);

            rightPoint.X = ConvertUnits.ToDisplayUnits(rightPoint.X);
            rightPoint.Y = ConvertUnits.ToDisplayUnits(rightPoint.Y);

            // The board spans the polygon's width minus the 8-pixel anchor. A polygon 200 pixels
            // wide gives a 192-pixel board, and Draw adds the 8 back.
            length = rightPoint.X - leftPoint.X - 8;

            origin = ConvertUnits.ToDisplayUnits(vertList.GetCentroid());

            if (anchorDirection == "right")
            {
                board = new PhysicsObject(world, origin - Vector2.UnitY * 8 - Vector2.UnitY * 19, length, height, 10, texture, restitution, friction);
                // The 8 by 32 anchor is placed 4 pixels in from the chosen edge and 16 pixels
                // below the top.
                anchor = new StaticPhysicsObject(world, new Vector2(rightPoint.X - 4, rightPoint.Y + 16), 8, 32, texture);
                springJoint = new SpringPhysicsObject(world, anchor, board, Vector2.UnitX * length / 2, 0.3f, 3);
            }
            else
            {
                board = new PhysicsObject(world, origin + Vector2.UnitY * 8 - Vector2.UnitY * 19, length, height, 1, texture, restitution, friction);
                anchor = new StaticPhysicsObject(world, new Vector2(leftPoint.X + 4, leftPoint.Y + 16), 8, 32, texture);
                springJoint = new SpringPhysicsObject(world, anchor, board, -Vector2.UnitX * length / 2, 0.2f, 3);
            }

            // Collision is disabled in both directions so the board never pushes against its own
            // anchor.
            anchor.body.IgnoreCollisionWith(board.body);
            board.body.IgnoreCollisionWith(anchor.body);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // board.Position is in simulation units and is converted back to pixels. Because the
            // texture rotates about its centre, the rectangle's X and Y mark the board's centre.
            spriteBatch.Draw(texture, new Rectangle((int)ConvertUnits.ToDisplayUnits(board.Position.X),
                                                    (int)ConvertUnits.ToDisplayUnits(board.Position.Y), (int)length + 8, (int)height),
                                                    null, Color.White, board.body.Rotation, new Vector2(texture.Width / 2, texture.Height / 2), SpriteEffects.None, 0);
        }
    }
}
