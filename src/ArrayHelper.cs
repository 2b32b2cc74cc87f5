using System;

public static class ArrayHelper
{
    /// <summary>
    /// Merge two arrays into one.
    /// </summary>
    public static T[] Merge<T>(T[] array1, T[] array2)
    {
        // array1's elements come first, followed by array2's; a null array throws.
        T[] mergedArray = new T[array1.Length + array2.Length];
        array1.CopyTo(mergedArray, 0);
        array2.CopyTo(mergedArray, array1.Length);
        return mergedArray;
    }
}
