/*
 * Implementers expose a ResetCold flag that any holder can read or set.
 */
namespace Solbevio.SO
{
    public interface IDecreaseCold
    {
        bool ResetCold { get; set; }
    }
    
}
