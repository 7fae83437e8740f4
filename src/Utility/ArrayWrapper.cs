namespace Utility
{
    /// <summary>
    /// A read-only view of an array
    /// </summary>
    /// <typeparam name="T">The type of the items in the array</typeparam>
    public sealed class ArrayWrapper<T>
    {
        private readonly T[] array;

        public ArrayWrapper(T[] array)
        {
            // The array is not copied, so later changes to it show through the wrapper.
            this.array = array;
        }

        public T this[int index]
        {
            get { return this.array[index]; }
        }
    }
}
