/*
 * Pairs two values of any types, each readable and settable. Create builds a pair with its type
 * arguments inferred from the arguments.
 */
using System;

namespace TorviTra
{
    public class Tuple<T, U>
    {
        public T Item1
        {
            get;
            set;
        }

        public U Item2
        {
            get;
            set;
        }

        public static Tuple<T, U> Create(T item1, U item2)
        {
            return new Tuple<T, U>
            {
                Item1 = item1,
                Item2 = item2,
            };
        }
    }
}
