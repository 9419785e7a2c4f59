// Array helpers usable from any namespace.
public static class ArrayExtensions
{
    /// <summary>
    /// The element at index, clamped to the array: an index past the end gives the last element, so a
    /// shorter array still answers. Default when the array is null or empty.
    /// </summary>
    public static T GetFromLengthSafeIndex<T>(this T[] array, int index)
    {
        if (array == null || array.Length == 0)
        {
            return default;
        }

        if (index < 0)
        {
            index = 0;
        }

        return array[index < array.Length ? index : array.Length - 1];
    }
}
