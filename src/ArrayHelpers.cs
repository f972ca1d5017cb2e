using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal static class ArrayHelpers
{
    /// <summary>
    /// Returns the first element, or default when the array is empty
    /// </summary>
    internal static T? FirstOrDefault<T>(T[] array)
    {
        if (array == null) throw new ArgumentNullException();
        // For value types an empty array gives default, e.g. 0, indistinguishable from a stored 0.
        return array.Length > 0 ? array[0] : default(T);
    }

    /// <summary>
    /// Checks if array has elements
    /// </summary>
    internal static bool HasElements<T>(T[] array)
    {
        if (array == null) throw new ArgumentNullException();
        return array.Length > 0;
    }
}
