/*
 * Holds two values as one mutable value, with equality and hashing based on both members, so a
 * pair can serve as a dictionary key or be compared with ==. Member comparison goes through
 * object.Equals, so null members are allowed and two null members match.
 */
using System;
using System.Text;

namespace Garnoza.Extras
{
    internal class Pair<T, U> : IEquatable<Pair<T, U>>
    {
        internal T First { get; set; }

        internal U Second { get; set; }

        internal Pair()
        {
        }

        internal Pair(T element1, U element2)
        {
            this.First = element1;
            this.Second = element2;
        }

        public bool Equals(Pair<T, U> other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // The static object.Equals returns true when both are null and otherwise calls the
            // member's own Equals, so no null check is needed here.
            return Equals(other.First, this.First) && Equals(other.Second, this.Second);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type must match, so an instance of a derived class never equals a base
            // Pair, even with the same members.
            if (obj.GetType() != typeof(Pair<T, U>)) return false;
            return Equals((Pair<T, U>)obj);
        }

        /// <summary>
        /// For example, Pair(1, "a") gives "First = 1;Second = a", and a null member prints as
        /// nothing.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("First = " + First + ";");
            stringBuilder.Append("Second = " + Second);
            return stringBuilder.ToString();
        }

        public override int GetHashCode()
        {
            // A null member hashes as 0, as Equals accepts nulls. Multiplying by 397 keeps (a, b)
            // and (b, a) from usually hashing alike.
            return (this.First == null ? 0 : this.First.GetHashCode()) * 397 ^ (this.Second == null ? 0 : this.Second.GetHashCode());
        }

        /// <summary>
        /// object.Equals handles null on either side and then calls the Equals(object) override, so
        /// null == null is true.
        /// </summary>
        public static bool operator ==(Pair<T, U> left, Pair<T, U> right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Pair<T, U> left, Pair<T, U> right)
        {
            return !Equals(left, right);
        }
    }
}
