/*
 * Array slicing helper used to cut packet bodies out of received frames.
 */
using System;

namespace RenteVia
{
    public static class ExtensionsArray
    {
        public static T[] Slice<T>(this T[] source, int start, int end)
        {
            // Handles negative ends.
            if (end < 0)
            {
                end = source.Length + end;
            }
            // Copies [start, end); for example, Slice(2, -1) on 10 items copies items 2 to 8.
            int len = end - start;

            // Return new array.
            T[] res = new T[len];
            Array.Copy(source, start, res, 0, len);
            return res;
        }
    }
}
