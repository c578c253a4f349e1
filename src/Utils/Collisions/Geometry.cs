using Microsoft.Xna.Framework;

namespace Fenvivel.Utils.Collisions
{
	public static class Geometry
	{
		/// <summary>
		/// True when the segment from a to b touches the rectangle, edges included, which also
		/// holds when either end lies inside it.
		/// </summary>
		public static bool LineIntersectsRect(Point a, Point b, Rectangle r)
		{
			// Liang-Barsky: the segment is a + t * (b - a) for t in [0, 1]; each side of the
			// rectangle cuts that range down, and the segment misses once nothing is left.
			float dx = b.X - a.X;
			float dy = b.Y - a.Y;
			float[] p = { -dx, dx, -dy, dy };
			float[] q = { a.X - r.Left, r.Right - a.X, a.Y - r.Top, r.Bottom - a.Y };
			float tEnter = 0;
			float tLeave = 1;

			for (int i = 0; i < 4; i++)
			{
				if (p[i] == 0)
				{
					// Parallel to this side: it misses if it runs outside of it.
					if (q[i] < 0)
						return false;
				}
				else
				{
					float t = q[i] / p[i];
					if (p[i] < 0)
					{
						if (t > tLeave)
							return false;
						if (t > tEnter)
							tEnter = t;
					}
					else
					{
						if (t < tEnter)
							return false;
						if (t < tLeave)
							tLeave = t;
					}
				}
			}

			return true;
		}
	}
}
