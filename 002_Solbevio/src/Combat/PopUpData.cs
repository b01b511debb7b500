/*
 * Describes one popup request: its type, its payload (attribute, amount, message, ability or
 * damage details) and the motion and timing settings that PopUp and PopUpBehavior read. Each
 * constructor calls one Set method, and each Set method begins with ResetValues, so reusing an
 * instance for another kind drops the previous payload.
 */
using UnityEngine;
using Solbevio.Utilities;
using Solbevio.SO;

namespace Solbevio.Combat
{
	[System.Serializable]
	public class PopUpData
	{
		public PopUpType Type { get; private set; }
		public Attribute Attribute { get; private set; }
		public float Amount { get; private set; } = float.MinValue;
		public string Message { get; private set; } = string.Empty;
        public bool Critical { get; private set; }
        public AttackStrength Strength { get; private set; }
		public bool OwnedByPlayer { get; private set; }

        public AbilityConfig Ability { get; private set; }

		/// <summary>
		/// ResetValues leaves this field and Critical untouched, so both carry over into a later
		/// Set call.
		/// </summary>
		public bool IgnoreGameTimeScale;

        public bool RandomDirection { get; private set; } = false;
		public bool OverridePriority { get; private set; } = false;

        public Vector2 MovementDirection { get; private set; } = Vector2.up;

        public float Distance { get; private set; } = 2.5f;
		public float AnimationTime { get; private set; } = 1.5f;
        public float DelayBeforeNextPopUp { get; private set; } = 1.3f;


        public PopUpData() { }

        public PopUpData(PopUpType p_type, AbilityConfig p_ability)
        {
            SetAbility(p_type, p_ability);
        }
        public PopUpData(PopUpType p_type, string p_message)
        {
			SetMessage(p_type, p_message);
        }
		public PopUpData(PopUpType p_type, Attribute p_attribute, float p_amount)
		{
			SetAttribute(p_type, p_attribute, p_amount, 1.3f);
		}
		public PopUpData(PopUpType p_type, float p_amount, AttackStrength p_strength,  bool p_ownedByPlayer)
		{
            // This constructor takes no critical argument, so Critical is false; call
            // SetHealOrDamage directly to set it.
            SetHealOrDamage(p_type, p_amount, p_strength, p_ownedByPlayer);
		}


		public void SetAbility(PopUpType p_type, AbilityConfig p_ability)
        {
            ResetValues();
            Type = p_type;
            // Ability popups animate for 2 seconds instead of the default 1.5.
            AnimationTime = 2f;
            Ability = p_ability;
        }
        public void SetMessage(PopUpType p_type, string p_message)
        {
            ResetValues();
            Type = p_type;
            Message = p_message;
        }
		public void SetAttribute(PopUpType p_type, Attribute p_attribute, float p_amount, float p_delayBeforeNextPopUp = 1.3f)
		{
			ResetValues();
			Type = p_type;
			Attribute = p_attribute;
			Amount = p_amount;
            DelayBeforeNextPopUp = p_delayBeforeNextPopUp;
		}
		public void SetHealOrDamage(PopUpType p_type, float p_amount, AttackStrength p_strength, bool p_ownedByPlayer, bool p_critical = false)
		{
			ResetValues();
			OverridePriority = false;
            // A random direction makes PopUp scatter the popup within Distance instead of raising
            // it straight up.
            RandomDirection = true;
			Type = p_type;
			Amount = p_amount;
            Strength = p_strength;
            OwnedByPlayer = p_ownedByPlayer;
            Critical = p_critical;
		}
		/// <summary>
		/// Call this after any Set method, because each of those resets the delay to 1.3 seconds or
		/// to the value passed.
		/// </summary>
		public void SetDelay(float p_delay)
		{
			DelayBeforeNextPopUp = p_delay;
		}
		private void ResetValues()
		{
            Type = PopUpType.NONE;
            Attribute = Attribute.None;
            // Amount goes back to float.MinValue, not to zero.
            Amount = float.MinValue;
            Message = string.Empty;
            Ability = null;
            OverridePriority = false;
            RandomDirection = false;
            MovementDirection = Vector2.up;
            Distance = 2.5f;
            AnimationTime = 1.5f;
            DelayBeforeNextPopUp = 1.3f;
            Strength = AttackStrength.NONE;
            OwnedByPlayer = false;
        }
        
	}
	
}
