/*
 * Rotates a vector in place by a CocosSharp angle, with positive degrees turning clockwise.
 */
using CocosSharp;
using Microsoft.Xna.Framework;
using System;

namespace Fenvivel.Utils
{
	public static class VectorHelpers
	{
		//Negative Degrees is CounterClockwise

		public static void RotateVector(ref CCVector2 vector, float cocosSharpDegrees)
		{
			// Negating gives the counterclockwise radians a standard rotation uses; with 90
			// degrees, (0, 1) becomes (1, 0).
			var a = CCMathHelper.ToRadians(-cocosSharpDegrees);
			var vectorX = (float)Math.Cos(a);
			var vectorY = (float)Math.Sin(a);
			var up = (float)Math.Cos(a + MathHelper.PiOver2);
			var right = (float)Math.Sin(a + MathHelper.PiOver2);

			var x = vector.X;
			var y = vector.Y;

			vector.X = x * vectorX + y * up;
			vector.Y = x * vectorY + y * right;
		}
	}
}
