namespace BallBlaster
{
    using System.Collections.Generic;

    /// <summary>
    /// Added to save on Garbage collection
    /// </summary>
    public class IndexRandomizer
    {
        private int[] _values;

        private System.Random _random;

        public IndexRandomizer() { }

        /// <summary>
        /// Populates _values array with the indexes 0 to total - 1
        /// </summary>
        /// <param name="total"></param>
        public void Init(int total)
        {
            _values = new int[total];

            for (int i = 0; i < total; i++)
            {
                _values[i] = i;
            }

            _random = new System.Random();
        }

        /// <summary>
        /// Use the values in _values to select a unique index
        /// then put that value on the end of the array so that its not reselectable
        /// </summary>
        public void GetListOfUniqueIndexes(int amount, ref List<int> list)
        {
            // Before Init this returns without clearing the list.
            if (_values == null || list == null)
            {
                return;
            }

            list.Clear();

            int max = _values.Length;

            // Asking for more than total leaves the list empty.
            if (amount > max)
            {
                return;
            }

            int index;
            int found;

            for (int i = 0; i < amount; i++)
            {
                // Each pick is swapped past max and max shrinks, so one call never repeats an
                // index. All indexes stay in the array for later calls.
                index = _random.Next(0, max);
                found = _values[index];
                list.Add(found);
                max--;

                _values[index] = _values[max];
                _values[max] = found;
            }
        }
    }
}
