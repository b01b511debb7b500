/*
 * Evolution kinds: None at zero, by Level, or by Item.
 */
namespace Solbevio.SO
{
    public enum EvolutionType
    {
        None,
        Level,
        Item
    }
}
