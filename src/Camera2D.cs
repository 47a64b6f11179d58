/*
 * Follows a character with a dead-zone box and a velocity lead, and builds the view matrices used
 * for drawing in display units and in physics sim units. setCharBound has to run before the camera
 * is used, because it sets the half-screen offset that centres _pos on screen and limits clamping;
 * until then that offset is zero. adjustCamera takes the character's position and velocity each
 * call to move Pos, Zoom rescales the dead-zone box, and Reset clears the follow state.
 */
using System;
using Microsoft.Xna.Framework;
using FarseerPhysics;
using System.Diagnostics;

namespace Afterdeath
{
    // A simple 2d camera class
    public class Camera2D
    {
        // Camera default zoom;
        protected float _zoom;

        // transformation Matrix
        public Matrix _transform;
        public Matrix _simTransform;

        // Camera view position
        public Vector2 _pos;

        // Camera rotation
        protected float _rotation;

        public Vector2 defaultcameraBound = new Vector2(213, 120);
        /// <summary>
        /// Half-size of the dead-zone box around the followed point; the character can move this
        /// far from it on each axis before the camera follows.
        /// </summary>
        public Vector2 cameraBound = new Vector2(213, 120); // (screenWidth / 12, screenHeight / 12)
        public Vector2 cameraBoundMin;
        public Vector2 cameraBoundMax;
        private Vector2 _halfScreen;
        private Vector2 targetSpeedOffset;
        private Vector2 speedOffset;
        /// <summary>
        /// Followed point before the speed lead and level clamp are applied; it carries the
        /// dead-zone state from one adjustCamera call to the next.
        /// </summary>
        private Vector2 unadjustedPos;

        #region Initialization

        public Camera2D(Vector2 min, Vector2 max)
        {
            _zoom = 1.0f;
            _rotation = 0.0f;
            _pos = Vector2.Zero;
            cameraBoundMin = min;
            cameraBoundMax = max;
            Trace.WriteLine("min: " + cameraBoundMin.ToString());
            Trace.WriteLine("max: " + cameraBoundMax.ToString());
        }

        #endregion

        #region Accessors

        // Gets or sets the Zoom
        public float Zoom
        {
            get { return _zoom; }
            // Zoom is floored at 0.1 and the dead zone shrinks as zoom grows, e.g. zoom 2 with a
            // 213 by 120 default gives a 106.5 by 60 box.
            set { _zoom = value; if (_zoom < 0.1f) _zoom = 0.1f;
            cameraBound = defaultcameraBound / _zoom;
            }
        }

        public void resetZoom()
        {
            _zoom = 1.0f;
            cameraBound = defaultcameraBound;
        }

        public float Rotation
        {
            get { return _rotation; }
            set { _rotation = value; }
        }

        // Method to move the camera in x and y
        public void Move(Vector2 amount)
        {
            _pos += amount;
        }

        // Properties
        public Vector2 Pos
        {
            get { return _pos; }
            set { _pos = value;}
        }

        public Vector2 minBound
        {
            get { return cameraBoundMin; }
            set { cameraBoundMin = value; }
        }

        public Vector2 maxBound
        {
            get { return cameraBoundMax; }
            set { cameraBoundMax = value; }
        }

        public void setCharBound(ScreenManager ScreenManager)
        {
            // Integer division of the viewport size, so a 1280 wide viewport gives 106, not
            // 106.67; this also resets cameraBound to the zoom-1 size whatever the current zoom
            // is.
            defaultcameraBound = new Vector2(ScreenManager.GraphicsDevice.Viewport.Width / 12, ScreenManager.GraphicsDevice.Viewport.Height / 12);
            cameraBound = defaultcameraBound;
            _halfScreen = new Vector2(ScreenManager.GraphicsDevice.Viewport.Width / 2, ScreenManager.GraphicsDevice.Viewport.Height / 2);
            Trace.WriteLine("cameraBound: " + cameraBound.ToString());
            Trace.WriteLine("halfScreen: " + _halfScreen.ToString());
        }

        #endregion

        // Gets the matrix transform
        public Matrix getTransform(ScreenManager ScreenManager)
        {
            // Translating by -_pos, then rotating and scaling, then adding half the screen puts
            // _pos at the screen centre, with rotation and zoom pivoting around it.
            _transform = Matrix.CreateTranslation(new Vector3(-_pos.X, -_pos.Y, 0)) *
                Matrix.CreateRotationZ(_rotation) *
                Matrix.CreateScale(new Vector3(Zoom, Zoom, 1)) *
                Matrix.CreateTranslation(new Vector3(_halfScreen, 0));
            return _transform;
        }

        public Matrix getSimTransform(ScreenManager ScreenManager)
        {
            // Same order as getTransform, but both translations are converted to sim units first
            // so the matrix applies to physics-space coordinates; rotation and scale need no
            // conversion.
            _simTransform = Matrix.CreateTranslation(ConvertUnits.ToSimUnits(new Vector3(-_pos.X, -_pos.Y, 0))) *
                Matrix.CreateRotationZ(_rotation) *
                Matrix.CreateScale(new Vector3(Zoom, Zoom, 1)) *
                Matrix.CreateTranslation(ConvertUnits.ToSimUnits(new Vector3(_halfScreen, 0)));
            return _simTransform;
        }

        public void adjustCamera(ScreenManager ScreenManager, Vector2 charPosition, Vector2 charVelocity)
        {
            if (Math.Abs(charVelocity.X) > 11)
            {
                // Lead target only applies past a speed of 11, then grows with velocity: e.g. X
                // velocity 75 with bound 213 gives 4 * 213 = 852 ahead.
                targetSpeedOffset.X = charVelocity.X / 75f * 4f * cameraBound.X;
            }
            else
            {
                targetSpeedOffset.X = 0;
            }

            if (Math.Abs(charVelocity.Y) > 5)
            {
                targetSpeedOffset.Y = charVelocity.Y / 75f * 3f * cameraBound.Y;
            }
            else
            {
                targetSpeedOffset.Y = 0;
            }

            // Eases the lead toward its target by a fixed fraction per call, 1/25 on X and 1/20 on
            // Y, so the view drifts instead of jumping when speed changes.
            speedOffset.X += (targetSpeedOffset.X - speedOffset.X) / 25f;
            speedOffset.Y += (targetSpeedOffset.Y - speedOffset.Y) / 20f;

            // The followed point only moves when the character leaves the box, and then just far
            // enough that the character sits on its edge; e.g. point at 0, bound 213, character at
            // 300 gives 87.
            if (charPosition.X < unadjustedPos.X - cameraBound.X)
            {
                unadjustedPos = (Vector2.UnitX * (charPosition.X + cameraBound.X) + Vector2.UnitY * unadjustedPos.Y);
            }
            else if (charPosition.X > unadjustedPos.X + cameraBound.X)
            {
                unadjustedPos = (Vector2.UnitX * (charPosition.X - cameraBound.X) + Vector2.UnitY * unadjustedPos.Y);
            }

            if (charPosition.Y < unadjustedPos.Y - cameraBound.Y)
            {
                unadjustedPos = (Vector2.UnitX * unadjustedPos.X + Vector2.UnitY * (charPosition.Y + cameraBound.Y));
            }
            else if (charPosition.Y > unadjustedPos.Y + cameraBound.Y)
            {
                unadjustedPos = (Vector2.UnitX * unadjustedPos.X + Vector2.UnitY * (charPosition.Y - cameraBound.Y));
            }

            // Keeps the centre at least half an unzoomed screen inside cameraBoundMin and
            // cameraBoundMax on each axis.
            Pos =
                Vector2.UnitX * MathHelper.Clamp(unadjustedPos.X + speedOffset.X, cameraBoundMin.X + _halfScreen.X, cameraBoundMax.X - _halfScreen.X) +
                Vector2.UnitY * MathHelper.Clamp(unadjustedPos.Y + speedOffset.Y, cameraBoundMin.Y + _halfScreen.Y, cameraBoundMax.Y - _halfScreen.Y);
        }

        public void Reset()
        {
            // Clears the follow state but not _pos; the next adjustCamera call rebuilds Pos from
            // the zeroed values.
            unadjustedPos =  Vector2.Zero;
            targetSpeedOffset = Vector2.Zero;
            speedOffset = Vector2.Zero;
        }
    }
}
