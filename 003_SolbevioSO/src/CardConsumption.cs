/*
 * Ways a card can be handled on use; Keep is the zero default.
 */
namespace Solbevio.SO
{
    public enum CardConsumption
    {
        Keep,
        Consume,
        Deplete,
        DestroyAll,
        ConsumeConfigOnly,
        DestroyConfigOnly,
    } 
}
