/*
 * Stores one integer, which the property reads and writes without any checks.
 */
namespace TestData {
    public class NumberHolder {
        private int number;
        public int Number {
            get { return number; }
            set { number = value; }
        }
    }
}
