// Stand-in for the Unity engine's value types (UnityEngine): vectors, rotations, colours and
// rectangles, with the members the mod calls. Rotations follow the engine's conventions: Euler
// turns about z, then x, then y, and LookRotation keeps the world's up.
using System;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero => new Vector2(0, 0);
		public void Set(float newX, float newY) { x = newX; y = newY; }
		public static float Distance(Vector2 a, Vector2 b) => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 up => new Vector3(0, 1, 0);
		public static Vector3 down => new Vector3(0, -1, 0);
		internal float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

		/// <summary>Makes the vector one long, or zero when it is too short to have a direction.</summary>
		public void Normalize() => this = magnitude > 1e-5f ? this * (1 / magnitude) : zero;

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
	}

	public struct Quaternion
	{
		const double Rad2Deg = 180 / Math.PI;
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity => new Quaternion(0, 0, 0, 1);

		static Quaternion AngleAxis(float degrees, float axisX, float axisY, float axisZ)
		{
			var sin = (float)Math.Sin(degrees / Rad2Deg / 2);
			return new Quaternion(axisX * sin, axisY * sin, axisZ * sin, (float)Math.Cos(degrees / Rad2Deg / 2));
		}

		public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, 0, 1, 0) * AngleAxis(x, 1, 0, 0) * AngleAxis(z, 0, 0, 1);

		/// <summary>Turns (0, 0, 1) to the forward, keeping the world's up; identity for a zero vector.</summary>
		public static Quaternion LookRotation(Vector3 forward)
		{
			var length = forward.magnitude;
			if (length < 1e-5f) return identity;
			return Euler((float)(-Math.Asin(forward.y / length) * Rad2Deg), (float)(Math.Atan2(forward.x, forward.z) * Rad2Deg), 0);
		}

		internal static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
			a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			var turned = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
			return new Vector3(turned.x, turned.y, turned.z);
		}

		/// <summary>The angles in degrees, 0 to 360, that Euler turns back into this rotation.</summary>
		public Vector3 eulerAngles
		{
			get
			{
				double sinX = Math.Max(-1, Math.Min(1, -2 * (y * z - w * x)));
				// Straight up or down, y and z turn about the same axis: all of it goes to y.
				bool locked = Math.Abs(sinX) > 0.9999;
				double angleY = locked
					? Math.Atan2(-2 * (x * z - w * y), 1 - 2 * (y * y + z * z))
					: Math.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y));
				double angleZ = locked ? 0 : Math.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z));
				Func<double, float> degrees = radians => (float)((radians * Rad2Deg % 360 + 360) % 360);
				return new Vector3(degrees(Math.Asin(sinX)), degrees(angleY), degrees(angleZ));
			}
		}
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color clear => new Color(0, 0, 0, 0);
		public override string ToString() => $"RGBA({r:0.00}, {g:0.00}, {b:0.00}, {a:0.00})";
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}
}
