/*
 * Wraps a float in a class so it can be shared and changed by reference.
 */
namespace Solbevio.Utilities
{
    public class FloatReference
    {
        public float value;
    }
}
