/*
 * Returns random opaque colours whose red, green and blue channels are each drawn from 0 to 255 by
 * one shared Random instance.
 */
using System;
using System.Drawing;

namespace Raylib.Multidrop.engine
{
    public static class DrawingColorExtension
    {
        public static void GetDistinctRandomColor(object WhoRequestedTheColor)
        {
        }

        public static Color GetRandomColour()
        {
            return Color.FromArgb(rand.Next(256), rand.Next(256), rand.Next(256));
        }

        static private Color[] goodColors = { Color.AliceBlue };

        static readonly System.Random rand = new System.Random();
    }
}
