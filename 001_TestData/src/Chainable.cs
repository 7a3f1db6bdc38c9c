/*
 * Stuff returns the same instance, so calls can chain without changing anything.
 */
namespace TestData
{
    internal class Chainable
    {
        public Chainable Stuff()
        {
            return this;
        }
    }
}
