/*
 * Wraps an int in a class so it can be shared and changed by reference.
 */
namespace Solbevio.Utilities
{
    public class IntReference
    {
        public int value;
    }
}
