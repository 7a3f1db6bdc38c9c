/*
 * Level always reads 3; any value assigned to it is discarded.
 */
namespace TestData {
    public struct ConstantValue {
        public int Level {
            get { return 3; }
            set { }
        }
    }
}
