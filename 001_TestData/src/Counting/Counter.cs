/*
 * Holds a count that anyone can read but only this class or subclasses can set.
 */
namespace TestData.Counting {
    public class Counter {
        private int count;

        public int Value {
            get { return count; }
            protected set { count = value; }
        }
    }
}
