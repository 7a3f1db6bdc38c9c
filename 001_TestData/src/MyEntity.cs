/*
 * Wraps one string value in a read-write property.
 */
namespace TestData
{
    public class MyEntity
    {
        private string state;
        public string State
        {
            get { return state; }
            // Stores any value unchecked, null included.
            set { state = value; }
        }
    }
}
