/*
 * Builds, in its static constructor, a fixed ordering of the Colour enum's values and then either
 * hands colours out by position with wrap-around or converts an enum value directly; both indexers
 * just forward to Nr and Named.
 */
using System;
using System.Drawing;

namespace Jaltavan.GLib
{
    /// <summary>
    /// Just a handy collection of colours
    /// </summary>
    public struct ColorChain
    {
        static readonly int[] cs; static readonly Color[] cls; public static readonly int Count;
        static ColorChain()
        {
            cs = (int[])Enum.GetValues(typeof(Colour));
            int[] keys = { 1, 4, 0, 9, 7, 8, 6, 2, 3, 5, 10 };
            // Sorts cs in step with keys, so each enum value ends up at the position its paired
            // key takes in ascending key order.
            Array.Sort(keys, cs);
            cls = new Color[cs.Length];
            for (int i = 0; i < cs.Length; i++)
            {
                cls[i] = Color.FromArgb(cs[i]);
            }
            Count = cs.Length;
        }
        public static Color Named(Colour name)
        {
            return Color.FromArgb((int)name);
        }
        public static Color Nr(int i)
        {
            // The index wraps around: if Count is 11, Nr(13) returns entry 2.
            return cls[i % Count];
        }
        public static int NrAsInt(int i)
        {
            return cs[i % Count];
        }
        public Color this[int i]
        {
            get
            {
                return ColorChain.Nr(i);
            }

        }
        public Color this[Colour name]
        {
            get
            {
                return ColorChain.Named(name);
            }

        }
    }
}
