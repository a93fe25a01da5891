/*
 * Holds two or three values in settable properties and compares them by value with each type's
 * default equality comparer, combining the value hashes with a multiplier of 397. The hash follows
 * the current values, so a pair must not be changed while it is a key in a dictionary or hash set.
 */
using System;
using System.Collections.Generic;

namespace SupportLibrary.SupportLib
{
    /// <summary>
    /// Two values kept together. Pairs with equal values are equal, so a list finds and removes a
    /// pair by its values.
    /// </summary>
    [Serializable]
    public class Pair<TFirst, TSecond>
    {
        public Pair()
        {
        }

        public Pair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }

        public TFirst First { get; set; }

        public TSecond Second { get; set; }

        public override bool Equals(object obj)
        {
            // Only an object of this exact Pair type or a subclass can be equal; null gives false,
            // and a Pair<int, string> never equals a Pair<object, object>, even with the same
            // values.
            return obj is Pair<TFirst, TSecond> other
                && EqualityComparer<TFirst>.Default.Equals(First, other.First)
                && EqualityComparer<TSecond>.Default.Equals(Second, other.Second);
        }

        public override int GetHashCode()
        {
            // Null values hash to 0. E.g. hashes 2 and 5 give 2 * 397 ^ 5 = 799, while swapped
            // they give 1987, so the order of the values counts.
            return (EqualityComparer<TFirst>.Default.GetHashCode(First) * 397) ^ EqualityComparer<TSecond>.Default.GetHashCode(Second);
        }

        public override string ToString()
        {
            // Null values print as empty, e.g. "(, 5)".
            return "(" + First + ", " + Second + ")";
        }
    }

    /// <summary>
    /// Three values kept together, equal when all three values are equal.
    /// </summary>
    [Serializable]
    public class Triple<TFirst, TSecond, TThird>
    {
        public Triple()
        {
        }

        public Triple(TFirst first, TSecond second, TThird third)
        {
            First = first;
            Second = second;
            Third = third;
        }

        public TFirst First { get; set; }

        public TSecond Second { get; set; }

        public TThird Third { get; set; }

        public override bool Equals(object obj)
        {
            return obj is Triple<TFirst, TSecond, TThird> other
                && EqualityComparer<TFirst>.Default.Equals(First, other.First)
                && EqualityComparer<TSecond>.Default.Equals(Second, other.Second)
                && EqualityComparer<TThird>.Default.Equals(Third, other.Third);
        }

        public override int GetHashCode()
        {
            int hash = EqualityComparer<TFirst>.Default.GetHashCode(First);
            hash = (hash * 397) ^ EqualityComparer<TSecond>.Default.GetHashCode(Second);
            return (hash * 397) ^ EqualityComparer<TThird>.Default.GetHashCode(Third);
        }

        public override string ToString()
        {
            return "(" + First + ", " + Second + ", " + Third + ")";
        }
    }
}
