/*
 * Static helpers that return one random element of an array, or a new array with its elements in
 * random order.
 */
using System;
using System.Linq;

public static class ArrayExtensions
{

    public static T RandomElement<T>(T[] source)
    {
        System.Random random = new System.Random();
        return source[random.Next(0, source.Length)];
    }


    public static T[] ShuffleArray<T>(T[] source)
    {
        Random rnd = new Random();
        return source.OrderBy<T, int>((item) => rnd.Next()).ToArray();
    }

}
