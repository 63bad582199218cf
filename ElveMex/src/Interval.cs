/*
 * Stores a start and an end of a comparable struct type, tests whether a value falls between them,
 * and compares intervals by both bounds.
 */
using System;

namespace ElveMex
{
    public class Interval<T> where T : struct, System.IComparable
    {
        public T Start { get; set; }
        public T End { get; set; }
        public Interval(T start, T end)
        {
            Start = start;
            End = end;
        }

        /// <summary>
        /// Both bounds are exclusive: in Interval(1, 5), 3 is in range but 1 and 5 are not.
        /// </summary>
        public bool InRange(T value)
        {
            return value.CompareTo(this.Start) > 0 && this.End.CompareTo(value) > 0;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is Interval<T>))
            {
                return false;
            }

            var other = (Interval<T>)obj;
            return Start.Equals(other.Start) && End.Equals(other.End);
        }

        /// <summary>
        /// Hashes the same pair that Equals compares, so equal intervals get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return new ValueTuple<T, T>(Start, End).GetHashCode();
        }
    }
}
