/*
 * Holds an inclusive range and checks values with CompareTo: for Limit<int>(1, 10), both 1 and 10
 * pass, while 0 and 11 fail.
 */
using System;

namespace Obbelix.Helpers {
    /// <summary>
    /// Допустимый диапазон значений, границы включаются.
    /// </summary>
    public sealed class Limit<T> where T : IComparable<T> {
        public Limit(T min, T max) {
            Min = min;
            Max = max;
        }

        public T Min { get; private set; }
        public T Max { get; private set; }

        public bool IsPassed(T value) {
            return value.CompareTo(Min) >= 0 && value.CompareTo(Max) <= 0;
        }
    }
}
