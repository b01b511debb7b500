using Solbevio.SO;

namespace Solbevio.Interfaces
{
    /// <summary>
    /// Something whose attributes effects can change by key (fighters and trainers).
    /// </summary>
    public interface IHaveAttributes
    {
        ICard ICard { get; }

        void AddAttributesModifier(string p_key, Attributes p_modifier);
        void RemoveAttributesModifier(string p_key, bool p_setHealthPercentage = true);
        void AddAttributesMultiplier(string p_key, Attributes p_multiplier);
        void RemoveAttributesMultiplier(string p_key);
    }
}
