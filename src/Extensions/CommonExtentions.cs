/*
 * Array helpers that return new arrays: SubArray copies a slice of the given length starting at
 * index, and Add copies the array into one a slot longer with the value placed last.
 */
using System;

namespace ValtaRo.Extensions
{
    public static class CommonExtenstions
    {
        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            var result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        public static T[] Add<T>(this T[] array, T newValue)
        {
            var newLength = array.Length + 1;
            var result = new T[newLength];
            Array.Copy(array, 0, result, 0, array.Length);
            result[newLength - 1] = newValue;
            return result;
        }
    }
}
