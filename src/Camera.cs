/*
 * Builds a 2D view matrix from a position, rotation, zoom and viewport. Each property setter
 * rebuilds its own part matrix, so Transform only multiplies the four stored parts. The corner
 * properties give the visible world rectangle from position, zoom and viewport size.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace HalloweenGame
{
	// Simple camera class that lets us position, rotate and zoom
	public class Camera
	{
		protected float zoom;     // Camera Zoom
		public float Zoom
		{
			get { return zoom; }
			set
			{
				// Zero or negative zoom is ignored, and the previous scale is kept.
				if (value > 0f)
				{
					zoom = value;
					Matrix.CreateScale(zoom, zoom, 0, out scale);
				}
			}
		}

		protected float angle;    // Camera Rotation
		public float Angle
		{
			get { return angle; }
			set { angle = value; Matrix.CreateRotationZ(angle, out rotation); }
		}

		protected Vector2 position; // Camera Position
		public Vector2 Position
		{
			get { return position; }
			set
			{
				position.X = value.X;
				position.Y = value.Y;
				Matrix.CreateTranslation(-position.X, -position.Y, 0, out translation);
			}
		}

		protected Viewport viewport; // The viewport from SpriteBatch
		public Viewport Viewport
		{
			get { return viewport; }
			set
			{ viewport = value; Matrix.CreateTranslation(viewport.X + (viewport.Width / 2), viewport.Y + (viewport.Height / 2), 0,
														 out view); }
		}

		protected Matrix translation = new Matrix();
		protected Matrix rotation = new Matrix();
		protected Matrix scale = new Matrix();
		protected Matrix view = new Matrix();

		// Return the camera transformation matrix
		public Matrix Transform
		{
			get
			{
				// With XNA matrices the parts apply left to right: shift the camera position to
				// the origin, rotate, scale, then move the origin to the viewport centre.
				return translation * rotation * scale * view;
			}
		}
		public Vector2 TopLeft
		{
			get
			{
				// The corners ignore Angle. Width / 2 is integer division done before dividing by
				// zoom, so a 1280-wide viewport at zoom 2 puts the left edge 320 units left of
				// Position.
				return new Vector2(Position.X - Viewport.Width / 2 / Zoom,
					Position.Y - Viewport.Height / 2 / Zoom);
			}
		}
		public Vector2 TopRight
		{
			get
			{
				return new Vector2(Position.X + Viewport.Width / 2 / Zoom,
					Position.Y - Viewport.Height / 2 / Zoom);
			}
		}
		public Vector2 BottomLeft
		{
			get
			{
				return new Vector2(Position.X - Viewport.Width / 2 / Zoom,
					Position.Y + Viewport.Height / 2 / Zoom);
			}
		}
		public Vector2 BottomRight
		{
			get
			{
				return new Vector2(Position.X + Viewport.Width / 2 / Zoom,
					Position.Y + Viewport.Height / 2 / Zoom);
			}
		}

		public Camera()
		{
			Zoom = 1.0f;
			Angle = 0.0f;
			Position = new Vector2(0, 0);
		}
		/// <summary>
		/// The default constructor runs first, so zoom, angle and position matrices exist before
		/// the viewport sets the view part.
		/// </summary>
		public Camera(int width, int height)
			: this()
		{
			Viewport v = new Viewport();
			v.X = v.Y = 0;
			v.Width = width;
			v.Height = height;
			Viewport = v;
		}
		public Camera(Viewport v)
			: this()
		{
			Viewport = v;
		}
	}
}
