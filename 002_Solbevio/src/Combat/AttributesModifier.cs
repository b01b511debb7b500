using UnityEngine;
using System.Collections.Generic;
using System;
using Solbevio.Adaptors;
using Solbevio.SO;
using Attribute = Solbevio.SO.Attribute;

namespace Solbevio.Combat
{
    /// <summary>
    /// Class that store <see cref="Solbevio.SO.Attributes">Attibutes</see> Modifiers, Multipliers and Setters.
    /// </summary>
    [System.Serializable]
    public class AttributesModifier
    {
        /// <summary>
        /// Value that marks a setter attribute as not set.
        /// </summary>
        private const float NEUTRAL_ATTRIBUTE_VALUE = int.MinValue;

        [SaveSerializable]
        private Dictionary<string, Attributes> m_attributesModifiers = new Dictionary<string, Attributes>();

        [SaveSerializable]
        private Dictionary<string, Attributes> m_attributesMultipliers = new Dictionary<string, Attributes>();

        [SaveSerializable]
        private Dictionary<string, Attributes> m_attributesSetters = new Dictionary<string, Attributes>();

        [SerializeField, SaveSerializable]
        private Attributes m_attributesModifier = new Attributes();            

        [SerializeField, SaveSerializable]
        private Attributes m_attributesMultiplier = new Attributes(1f);

        [SerializeField, SaveSerializable]
        private Attributes m_attributesSetter = new Attributes(NEUTRAL_ATTRIBUTE_VALUE);
            
        /// <summary>
        /// OnChange called when a value changes, the parameter returns true if it is an addition, or false if it is a subtraction.
        /// </summary>
        public Action<bool> onChange;

        /// <summary>
        /// Internal enumerator to avoid unnecessary heap allocations.
        /// </summary>
        IEnumerator<KeyValuePair<string, Attributes>> l_enumerator;

        /// <value>
        /// Property <c>GetAttributesModifiers</c> represents a dictionary containing the keys and the respective attributes modifiers for buff sources.
        /// </value>
        public Dictionary<string, Attributes> GetAttributesModifiers { get => m_attributesModifiers; private set => m_attributesModifiers = value; }

        /// <value>
        /// Property <c>Modifier</c> represents a <see cref="Solbevio.SO.Attributes">attributes modifiers</see> that are applied to the base attributes.
        /// </value>
        public Attributes Modifier { get => m_attributesModifier; }

        /// <value>
        /// Property <c>Multiplier</c> represents a <see cref="Solbevio.SO.Attributes">attributes multipliers</see> that are applied to the base attributes.
        /// </value>
        public Attributes Multiplier { get => m_attributesMultiplier; }

        /// <value>
        /// Property <c>Setter</c> represents a <see cref="Solbevio.SO.Attributes">attributes that replaces the base attributes</see>.
        /// </value>
        public Attributes Setter { get => m_attributesSetter; }

        /// <summary>
        /// Adds a modifier to the attribute
        /// </summary>
        /// <param name="p_key">Key to access the modifier</param>
        /// <param name="p_modifier">Amount to modify the attribute</param>
        public void AddAttributesModifier(string p_key, Attributes p_modifier)
        {
            // Stacking the same key adds onto the stored entry, so two adds of +5 attack under one
            // key leave +10 until that key is removed as a whole.
            if (!m_attributesModifiers.TryAdd(p_key, p_modifier))
            {
                // The += result is stored back under the key, so the caller's own Attributes
                // instance is no longer the one held in the dictionary after a repeat add.
                m_attributesModifiers[p_key] += p_modifier;
            }                

            // The total is rebuilt from every entry rather than adjusted by the delta, so removals
            // and repeats always land on the same sum.
            CalculateAttributesModifier();
            onChange?.Invoke(true);
        }

        /// <summary>
        /// Removes a modifier to the attribute
        /// </summary>
        /// <param name="p_key">Key to access the modifier that will be removed.</param>
        /// <param name="p_setHealtPercentage"><see cref="Combat.Fighter.SetHealtPercentage()">SetHealtPercentage</see> in the <see cref="Combat.Fighter.OnAttributesModifierChange(bool)">OnAttributesModifierChange</see> function. Will only work if there's only one buff in the solbevio, else it won't calculate the percentage.</param>
        public void RemoveAttributesModifier(string p_key, bool p_setHealtPercentage = true)
        {
            // Removing a missing key is a no-op, but the total is still recomputed and onChange
            // still fires.
            m_attributesModifiers.Remove(p_key);
            CalculateAttributesModifier();
            // The flag is passed through as the change direction, so a caller can stop listeners
            // from treating this removal as a health-percentage update.
            onChange?.Invoke(p_setHealtPercentage);
        }

        /// <summary>
        /// Internal function to sum all modifiers stored within the <see cref="m_attributesModifiers"/>.
        /// </summary>
        void CalculateAttributesModifier()
        {
            // The sum must restart from zero, since the loop adds every stored entry again.
            m_attributesModifier.SetValues(0);
            // The enumerator is kept in a field and reused, so this method must not be re-entered
            // from inside the loop.
            l_enumerator = m_attributesModifiers.GetEnumerator();
            while (l_enumerator.MoveNext())
            {
                m_attributesModifier += l_enumerator.Current.Value;
            }
        }

        /// <summary>
        /// Adds a multiplier to the attribute
        /// </summary>
        /// <param name="p_key">Key to access the modifier</param>
        /// <param name="p_multiplier">Amount to modify the attribute</param>
        public void AddAttributesMultiplier(string p_key, Attributes p_multiplier)
        {
            // Repeating a key compounds the multiplier: adding x1.5 twice under one key gives
            // x2.25.
            if (!m_attributesMultipliers.TryAdd(p_key, p_multiplier))
            {
                m_attributesMultipliers[p_key] *= p_multiplier;
            }
                
            CalculateAttributesMultiplier();
            onChange?.Invoke(true);
        }

        /// <summary>
        /// Removes a multiplier to the attribute
        /// </summary>
        /// <param name="p_key">Key to access the modifier that will be removed.</param>
        public void RemoveAttributesMultiplier(string p_key)
        {
            m_attributesMultipliers.Remove(p_key);
            CalculateAttributesMultiplier();
            onChange?.Invoke(true);
        }

        /// <summary>
        /// Internal function to multiply all modifiers stored within the <see cref="m_attributesMultipliers"/>.
        /// </summary>
        void CalculateAttributesMultiplier()
        {
            // The product starts at one, so an empty dictionary leaves base stats unchanged.
            m_attributesMultiplier.SetValues(1);
            l_enumerator = m_attributesMultipliers.GetEnumerator();
            while (l_enumerator.MoveNext())
            {
                m_attributesMultiplier *= l_enumerator.Current.Value;
            }
        }

        /// <summary>
        /// Adds a setter to the attribute
        /// </summary>
        /// <param name="p_key">Key to access the setter</param>
        /// <param name="p_setter">Amount to set the attribute</param>
        public void AddAttributesSetter(string p_key, Attributes p_setter)
        {
            // The setter is copied on both paths, so later edits to the caller's object do not
            // change the stored override.
            if (!m_attributesSetters.TryAdd(p_key, new Attributes(p_setter)))
            {
                // Unlike modifiers and multipliers, a repeated setter key replaces the old value
                // instead of combining with it.
                m_attributesSetters[p_key] = new Attributes(p_setter);
            }

            CalculateAttributesSetter();
            onChange?.Invoke(true);
        }

        /// <summary>
        /// Removes a setter from the attribute.
        /// </summary>
        /// <param name="p_key">Key to access the setter that will be removed.</param>
        public void RemoveAttributesSetter(string p_key)
        {
            m_attributesSetters.Remove(p_key);
            CalculateAttributesSetter();
            onChange?.Invoke(true);
        }

        /// <summary>
        /// Internal function to set the values for <see cref="m_attributesSetter"/> for all the values stored within the <see cref="m_attributesSetters"/>.
        /// </summary>
        void CalculateAttributesSetter()
        {
            // int.MinValue is the same marker as NEUTRAL_ATTRIBUTE_VALUE, so with no setters every
            // stat counts as not overridden.
            m_attributesSetter.SetValues(int.MinValue);
            l_enumerator = m_attributesSetters.GetEnumerator();
            while (l_enumerator.MoveNext())
            {
                // Each entry overwrites the previous one, so with several setters only the last
                // one enumerated wins, and dictionary order decides which. A copy is kept, so the
                // reset above does not wipe the stored setter.
                m_attributesSetter = new Attributes(l_enumerator.Current.Value);
            }
        }

        /// <summary>
        /// Returns a <see cref="float"/> value of the base value with all the modifiers and multipliers applied..
        /// </summary>
        public float AppliedToBase(float p_baseValue, Attribute p_attribute)
        {
            switch (p_attribute)
            {
                case Attribute.Health:
                    // An active setter skips both the modifier and the multiplier. Otherwise the
                    // result is (base + mod) * mult, floored; for example (10 + 3) * 1.5 = 19.5
                    // gives 19.
                    if (m_attributesSetter.health > NEUTRAL_ATTRIBUTE_VALUE)
                        return Mathf.FloorToInt(m_attributesSetter.health);
                    else
                        return Mathf.FloorToInt((p_baseValue + m_attributesModifier.health) * m_attributesMultiplier.health);
                case Attribute.Attack:
                    if (m_attributesSetter.attack > NEUTRAL_ATTRIBUTE_VALUE)
                        return Mathf.FloorToInt(m_attributesSetter.attack);
                    else
                        return Mathf.FloorToInt((p_baseValue + m_attributesModifier.attack) * m_attributesMultiplier.attack);
                case Attribute.CombatSpeed:
                    if (m_attributesSetter.combatSpeed > NEUTRAL_ATTRIBUTE_VALUE)
                        return Mathf.FloorToInt(m_attributesSetter.combatSpeed);
                    else
                        return Mathf.FloorToInt((p_baseValue + m_attributesModifier.combatSpeed) * m_attributesMultiplier.combatSpeed);
                case Attribute.TaskSpeed:
                    if (m_attributesSetter.taskSpeed > NEUTRAL_ATTRIBUTE_VALUE)
                        return Mathf.FloorToInt(m_attributesSetter.taskSpeed);
                    else
                        return Mathf.FloorToInt((p_baseValue + m_attributesModifier.taskSpeed) * m_attributesMultiplier.taskSpeed);
                case Attribute.Defense:
                    // Defense and critical chance are not floored, so fractional values such as
                    // 0.15 survive.
                    if (m_attributesSetter.defense > NEUTRAL_ATTRIBUTE_VALUE)
                        return m_attributesSetter.defense;
                    else
                        return (p_baseValue + m_attributesModifier.defense) * m_attributesMultiplier.defense;
                case Attribute.Critical_Chance:
                    if (m_attributesSetter.criticalChance > NEUTRAL_ATTRIBUTE_VALUE)
                        return m_attributesSetter.criticalChance;
                    else
                        return (p_baseValue + m_attributesModifier.criticalChance) * m_attributesMultiplier.criticalChance;
                default:
                    return Mathf.FloorToInt(p_baseValue);
            }
        }

        /// <summary>
        /// Function to check if the key is used for the modifiers or multipliers.
        /// </summary>
        /// <param name="p_key">Key to check</param>
        public bool HasKey(string p_key)
        {
            // Setters are not checked, so a key used only by AddAttributesSetter reports false.
            return m_attributesModifiers.ContainsKey(p_key) || m_attributesMultipliers.ContainsKey(p_key);
        }

        /// <summary>
        /// Cleans all modifiers. Resetting it to the initial values.
        /// </summary>
        public void Clear()
        {
            m_attributesModifiers.Clear();
            m_attributesMultipliers.Clear();
            m_attributesSetters.Clear();

            // New instances are created here rather than reset in place, so any Modifier,
            // Multiplier or Setter reference taken earlier keeps its old values. No onChange event
            // is raised.
            m_attributesModifier = new Attributes();
            m_attributesMultiplier = new Attributes(1f);
            m_attributesSetter = new Attributes(NEUTRAL_ATTRIBUTE_VALUE);
        }
    }
}
