/*
 * Wraps one configured ability attached to a card and decides when its effects fire or are
 * reversed. Both constructors build an effect parser tied to the card's fighter or trainer and
 * hook OnTrigger and OnUntrigger so that firing runs every configured effect and untriggering
 * reverses them on the targets recorded at firing. Passive abilities fire from equipping,
 * day/night state at equip time or health thresholds. Active abilities fire through Use, which
 * also marks the cooldown. The cooldown flag is only set and cleared here; the cooldown length is
 * exposed through CooldownTime.
 */
using NaughtyAttributes;
using System;
using System.Collections.Generic;
using UnityEngine;
using Solbevio.SO;
using Solbevio.Combat;
using Solbevio.GameMechanics;
using Solbevio.Utilities;

namespace Solbevio.Cards
{
    [Serializable]
    public class Ability
    {
        public AbilityConfig ability;
        /// <summary>
        /// Card the ability belongs to; its Fighter and TrainerComponent decide which parser is
        /// built.
        /// </summary>
        private Card m_card;
        private Fighter m_fighter;
        private Trainer m_trainer;

        public AbilitySlot currentSlot;

        [field:SerializeField, ReadOnly, AllowNesting, ShowIf("isActiveAbility")]
        public bool IsInCooldown { get; set; } = false;
        /// <summary>
        /// Zero when no config is set or the config is passive; otherwise the active config's
        /// cooldownTime.
        /// </summary>
        public float CooldownTime
        {
            get
            {
                if (ability == null)
                    return 0;

                if (ability is ActiveAbilityConfig a)
                    return a.cooldownTime;

                return 0;
            }
        }

        [field: SerializeField, ReadOnly, AllowNesting] public bool IsEquipped { get; set; } = false;
        public Equipment equipmentAbility;

        public Action OnEquip;
        public Action OnUnequip;
        public Action<Sprite> OnTriggerActiveVFX;

        public Action OnTrigger;
        public Action OnUntrigger;

        private bool m_isCurrentlyTriggered = false;
        /// <summary>
        /// True only while a passive ability with triggers that need untriggering has been fired
        /// and not yet untriggered; an active ability always reports false.
        /// </summary>
        public bool IsCurrentlyTriggered
        {
            get
            {
                if (m_isCurrentlyTriggered)
                {
                    if(ability is PassiveAbilityConfig passiveAbility)
                        return passiveAbility.HasTriggersThatNeedToBeUntriggered;
                }

                return false;
            }
        }

        private bool isActiveAbility => ability is ActiveAbilityConfig;

        private EffectParser m_effectParser;

        /// <summary>
        /// One entry per effect fired, kept so Untrigger can reverse each effect on the same
        /// targets it first hit.
        /// </summary>
        private List<TargetByEffect> m_lastTargetsByEffect = new List<TargetByEffect>();
        private bool m_canDoExtraDrop = false;

        public Ability(PassiveAbilityConfig p_ability, Card p_card)
        {
            Initialize(p_ability, p_card);
            ManageEffect();

            // An always-on passive fires whenever Equip raises OnEquip.
            if (p_ability.HasTrigger(TriggerID.ALWAYS_ON))
                OnEquip += Trigger;
            // Only these abilities are reversed on unequip.
            if (p_ability.HasTriggersThatNeedToBeUntriggered)
                OnUnequip += Untrigger;

            if (p_ability.HasTrigger(TriggerID.HP_AMOUNT))
                m_fighter.OnChangeHealth += OnChangeHealth;
        }

        public Ability(ActiveAbilityConfig p_ability, Card p_card)
        {
            Initialize(p_ability, p_card);
            ManageEffect();
        }

        /// <summary>
        /// Prefers the fighter over the trainer when building the parser.
        /// </summary>
        private void Initialize(AbilityConfig p_ability, Card p_card)
        {
            ability = p_ability;
            m_card = p_card;
            m_fighter = m_card?.Fighter;
            m_trainer = m_card?.TrainerComponent;

            if(m_fighter != null)
            {
                m_effectParser = new EffectParser(m_card, m_fighter);
            }
            else if(m_trainer != null)
            {
                m_effectParser = new EffectParser(m_card, m_trainer);
            }
        }

        #region Triggers

        /// <summary>
        /// Example: health 30 of 100 gives 0.3; with a threshold of (0, 0.5) it is in range, so the
        /// ability fires unless already triggered. Leaving the range reverses it only if it reports
        /// as triggered.
        /// </summary>
        private void OnChangeHealth(int p_currentHealth, int p_maxHealth)
        {
            float healthPercentage = (float)p_currentHealth / p_maxHealth;

            var trigger = ((PassiveAbilityConfig)ability).GetTrigger(TriggerID.HP_AMOUNT);
            float pctMin = trigger.healthPercentageThreshold.x;
            float pctMax = trigger.healthPercentageThreshold.y;

            if (healthPercentage >= pctMin && healthPercentage <= pctMax)
            {
                if(!IsCurrentlyTriggered)
                    Trigger();
            }
            else if(IsCurrentlyTriggered)
            {
                Untrigger();
            }
        }
        #endregion

        private void ManageEffect()
        {
            // Firing runs the effects in config order and appends their targets. A second firing
            // before an untrigger adds a second set of entries.
            OnTrigger += () =>
            {
                for (int i = 0; i < ability.effects.Count; i++)
                {
                    m_effectParser.TriggerEffect(ability.effects[i], ability.name, out var lastTargets);
                    m_lastTargetsByEffect.Add(new TargetByEffect { targets = lastTargets, effect = ability.effects[i] });
                }
            };

            // Reverses every recorded effect, then clears the list so a later untrigger does not
            // reverse the same effects again.
            OnUntrigger += () =>
            {
                for (int i = 0; i < m_lastTargetsByEffect.Count; i++)
                {
                    m_effectParser.UntriggerEffect(m_lastTargetsByEffect[i].effect, ability.name, m_lastTargetsByEffect[i].targets);
                }
                m_lastTargetsByEffect.Clear();
            };
        }

        /// <summary>
        /// Only extra-drop-chance effects take part, each handed to the parser with the recipe.
        /// </summary>
        public void TryDoExtraDrop(RecipeConfig p_recipeConfig)
        {
            for (int i = 0; i < ability.effects.Count; i++)
            {
                if (ability.effects[i] is ExtraDropChanceEffectConfig extraDrop)
                    m_effectParser.TryDoExtraDrop(extraDrop, p_recipeConfig);
            }
        }

        public void Equip()
        {
            IsEquipped = true;

            if(ability is PassiveAbilityConfig passiveAbility)
            {
                // Day and night are read once at equip time. Both checks fire before OnEquip, so
                // an always-on trigger can fire again after them.
                if (passiveAbility.HasTrigger(TriggerID.DURING_DAY) && DayNightCycle.Instance.CurrentDayNightCycle == DayNightCycleState.Day)
                    Trigger();
                if (passiveAbility.HasTrigger(TriggerID.DURING_NIGHT) && DayNightCycle.Instance.CurrentDayNightCycle == DayNightCycleState.Night)
                    Trigger();
            }

            OnEquip?.Invoke();
        }

        public void Unequip()
        {
            IsEquipped = false;
            OnUnequip?.Invoke();
        }

        /// <summary>
        /// Unlike Trigger, this does not mark the ability as triggered, so IsCurrentlyTriggered
        /// stays false after use.
        /// </summary>
        public void Use()
        {
            StartCooldown();
            OnTrigger?.Invoke();
            OnTriggerActiveVFX?.Invoke(ability.icon);
        }

        public void Trigger()
        {
            m_isCurrentlyTriggered = true;
            OnTrigger?.Invoke();
            OnTriggerActiveVFX?.Invoke(ability.icon);
        }

        public void Untrigger()
        {
            m_isCurrentlyTriggered = false;
            OnUntrigger?.Invoke();
        }

        /// <summary>
        /// The parser check runs first. CanDoAbility is evaluated only if that check passes.
        /// </summary>
        public bool CanUseAbility() => m_effectParser.CanDoEffect(ability) && CanDoAbility();

        private bool CanDoAbility()
        {
            if (m_fighter != null)
            {
                // Rival-owned fighters may use an ability only if its config allows it.
                if (!m_fighter.OwnedByPlayer && !ability.UsableByRival)
                    return false;
            }

            if (ability is ActiveAbilityConfig a && a.isUsableInCombatOnly)
            {
                // Without a fighter the combat-only restriction is not applied.
                if (m_fighter != null)
                {
                    if (!m_fighter.IsFighting)
                        return false;
                }
            }

            return true;
        }

        public void Update()
        {
            m_effectParser?.Update();
        }

        /// <summary>
        /// Called when the ability is dropped, so its parser no longer follows day/night changes.
        /// </summary>
        public void ResetInstance()
        {
            m_effectParser?.ResetInstance();
        }

        public void StartCooldown()
        {
            IsInCooldown = true;
        }

        public void EndCooldown()
        {
            IsInCooldown = false;
        }

        /// <summary>
        /// Pairs an effect with the cards it targeted when fired.
        /// </summary>
        private struct TargetByEffect
        {
            public List<Card> targets;
            public EffectConfig effect;
        }
    }
}
