/*
 * Holds six numeric stats and does arithmetic on them as one unit. The binary operators work field
 * by field and return a new instance, so bonuses can be added, removed or scaled without changing
 * either operand. Sum, Product, All0 and All1 fold the six fields into one value. AsDictionary and
 * SetValues reach a single stat through the Attribute enum.
 */
using System.Collections.Generic;

namespace Solbevio.SO
{
    [System.Serializable]
    public class Attributes
    {
        public float health;
        public float attack;
        public float combatSpeed;
        public float taskSpeed;
        public float defense;
        public float criticalChance;

        /// <summary>
        /// Cache for AsDictionary; it stays null until the first call.
        /// </summary>
        Dictionary<Attribute, float> m_asDictionary;

        public float Sum() => health + attack + combatSpeed + taskSpeed + defense + criticalChance;
        /// <summary>
        /// Zero whenever any stat is zero; for example, all ones with defense 0 gives 0.
        /// </summary>
        public float Product() => health * attack * combatSpeed * taskSpeed * defense * criticalChance;
        /// <summary>
        /// Uses exact float comparison, so a value such as 0.0001 counts as non-zero.
        /// </summary>
        public bool All0() => health == 0 && attack == 0 && combatSpeed == 0 && taskSpeed == 0 && defense == 0 && criticalChance == 0;
        public bool All1() => health == 1 && attack == 1 && combatSpeed == 1 && taskSpeed == 1 && defense == 1 && criticalChance == 1;

        public Attributes() { }
        /// <summary>
        /// Copies the six values, so later changes to either instance leave the other alone; a null
        /// p_new throws when its fields are read.
        /// </summary>
        public Attributes(Attributes p_new)
        {
            health = p_new.health;
            attack = p_new.attack;
            combatSpeed = p_new.combatSpeed;
            taskSpeed = p_new.taskSpeed;
            defense = p_new.defense;
            criticalChance = p_new.criticalChance;
        }
        /// <summary>
        /// Sets every stat to one value; for example, new Attributes(1) makes All1 true and acts as
        /// a neutral multiplier for the * operator.
        /// </summary>
        public Attributes(float p_value)
        {
            health = attack = combatSpeed = taskSpeed = defense = criticalChance = p_value;
        }

        /// <summary>
        /// The dictionary is filled on the first call and the same instance is returned afterwards.
        /// It keeps the values the fields had at that moment, and callers that edit it edit the
        /// cached copy.
        /// </summary>
        public Dictionary<Attribute, float> AsDictionary()
        {
            if (m_asDictionary == null)
                m_asDictionary = new Dictionary<Attribute, float>()
                {
                    { Attribute.Health, health },
                    { Attribute.Attack, attack },
                    { Attribute.CombatSpeed, combatSpeed },
                    { Attribute.TaskSpeed, taskSpeed },
                    { Attribute.Defense, defense },
                    { Attribute.Critical_Chance, criticalChance }
                };
            return m_asDictionary;
        }

        /// <summary>
        /// Negates each stat into a new instance; adding the result to a sum takes back an earlier
        /// addition.
        /// </summary>
        public static Attributes operator -(Attributes p_a) => new Attributes()
        {
            health = -p_a.health,
            attack = -p_a.attack,
            combatSpeed = -p_a.combatSpeed,
            taskSpeed = -p_a.taskSpeed,
            defense = -p_a.defense,
            criticalChance = -p_a.criticalChance
        };

        public static Attributes operator +(Attributes p_a, Attributes p_b) => new Attributes()
        {
            health = p_a.health + p_b.health,
            attack = p_a.attack + p_b.attack,
            combatSpeed = p_a.combatSpeed + p_b.combatSpeed,
            taskSpeed = p_a.taskSpeed + p_b.taskSpeed,
            defense = p_a.defense + p_b.defense,
            criticalChance = p_a.criticalChance + p_b.criticalChance
        };

        /// <summary>
        /// Gives the same values as p_a + (-p_b), field by field.
        /// </summary>
        public static Attributes operator -(Attributes p_a, Attributes p_b) => new Attributes()
        {
            health = p_a.health - p_b.health,
            attack = p_a.attack - p_b.attack,
            combatSpeed = p_a.combatSpeed - p_b.combatSpeed,
            taskSpeed = p_a.taskSpeed - p_b.taskSpeed,
            defense = p_a.defense - p_b.defense,
            criticalChance = p_a.criticalChance - p_b.criticalChance
        };

        /// <summary>
        /// Multiplies field by field rather than forming a dot product; for example, health 100
        /// times health 1.5 gives 150, and the same happens for each stat.
        /// </summary>
        public static Attributes operator *(Attributes p_a, Attributes p_b) => new Attributes()
        {
            health = p_a.health * p_b.health,
            attack = p_a.attack * p_b.attack,
            combatSpeed = p_a.combatSpeed * p_b.combatSpeed,
            taskSpeed = p_a.taskSpeed * p_b.taskSpeed,
            defense = p_a.defense * p_b.defense,
            criticalChance = p_a.criticalChance * p_b.criticalChance
        };

        /// <summary>
        /// The int argument is widened to float. With no argument every stat becomes 0, so All0
        /// then returns true.
        /// </summary>
        public void SetValues(int p_value = 0)
        {
            health = attack = combatSpeed = taskSpeed = defense = criticalChance = p_value;
        }
        /// <summary>
        /// Copies one stat from p_attributes and leaves the other five as they are; an Attribute
        /// value not listed below changes nothing.
        /// </summary>
        public void SetValues(Attributes p_attributes, Attribute p_attribute)
        {
            switch (p_attribute)
            {
                case Attribute.Health: health = p_attributes.health; break;
                case Attribute.Attack: attack = p_attributes.attack; break;
                case Attribute.CombatSpeed: combatSpeed = p_attributes.combatSpeed; break;
                case Attribute.TaskSpeed: taskSpeed = p_attributes.taskSpeed; break;
                case Attribute.Defense: defense = p_attributes.defense; break;
                case Attribute.Critical_Chance: criticalChance = p_attributes.criticalChance; break;
            }
        }

        /// <summary>
        /// Writes each stat to the Unity console as a separate log entry.
        /// </summary>
        public void Log()
        {
            UnityEngine.Debug.Log("health: " + health);
            UnityEngine.Debug.Log("attack: " + attack);
            UnityEngine.Debug.Log("combatSpeed: " + combatSpeed);
            UnityEngine.Debug.Log("taskSpeed: " + taskSpeed);
            UnityEngine.Debug.Log("defense: " + defense);
            UnityEngine.Debug.Log("criticalChance: " + criticalChance);
        }
    }
}
