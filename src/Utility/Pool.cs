using System;

namespace Utility
{
    /// <summary>
    /// A pool of reusable items: the valid items are kept at the front, the free ones behind them
    /// </summary>
    /// <typeparam name="T">The type of the pooled items</typeparam>
    public sealed class Pool<T> where T : class, new()
    {
        private readonly Predicate<T> isValid;
        private T[] items;

        public int ValidCount { get; private set; }

        public Pool(int initialSize, Predicate<T> isValid)
        {
            this.isValid = isValid;
            this.items = new T[initialSize];
            for (int i = 0; i < initialSize; i++)
            {
                this.items[i] = new T();
            }
        }

        /// <summary>
        /// The valid item at the index
        /// </summary>
        public T this[int index]
        {
            get { return this.items[index]; }
        }

        /// <summary>
        /// Takes an item from the free part of the pool, making more when all are in use
        /// </summary>
        public T New()
        {
            if (this.ValidCount == this.items.Length)
            {
                int oldLength = this.items.Length;
                // Doubling keeps growth rare; the Max gives a pool made with size 0 one slot,
                // since 0 * 2 stays 0, e.g. 0 -> 1 -> 2 -> 4.
                Array.Resize(ref this.items, Math.Max(oldLength * 2, 1));
                for (int i = oldLength; i < this.items.Length; i++)
                {
                    this.items[i] = new T();
                }
            }
            // The item comes back as it was left when freed; the pool never resets it.
            return this.items[this.ValidCount++];
        }

        /// <summary>
        /// Returns the items that are no longer valid to the free part of the pool
        /// </summary>
        public void CleanUp()
        {
            int i = 0;
            while (i < this.ValidCount)
            {
                if (this.isValid(this.items[i]))
                {
                    i++;
                    continue;
                }
                // Swaps the invalid item with the last valid one and leaves i in place, so the
                // item moved in is tested next; valid items do not keep their order.
                this.ValidCount--;
                T free = this.items[i];
                this.items[i] = this.items[this.ValidCount];
                this.items[this.ValidCount] = free;
            }
        }
    }
}
