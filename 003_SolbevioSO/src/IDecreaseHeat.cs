/*
 * Implementers expose a ResetHeat flag and a float HeatDecreaseAmount, both settable.
 */
namespace Solbevio.SO
{
    public interface IDecreaseHeat
    {
        bool ResetHeat { get; set; }
        float HeatDecreaseAmount { get; set; }
    }
    
}
