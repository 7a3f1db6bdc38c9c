/*
 * Declares an empty, sealed type visible only within its assembly.
 */
namespace TestData
{
    internal sealed class OtherEntity
    {
    }
}
