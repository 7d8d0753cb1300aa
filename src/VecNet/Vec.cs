/*
 * A two-dimensional vector with subtraction, Euclidean length and direction; GetAngle uses Atan2,
 * so it gives radians between -π and π, measured from the positive x axis.
 */
using System;

namespace VecNet
{
    public class Vec
    {
        public double x;
        public double y;

        public Vec(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vec operator -(Vec a, Vec b)
        {
            return new Vec(a.x - b.x, a.y - b.y);
        }

        public double Length()
        {
            return Math.Sqrt(x * x + y * y);
        }

        public double GetAngle()
        {
            return Math.Atan2(y, x);
        }
    }
}
