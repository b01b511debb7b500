/*
 * Tracks the buffs, debuffs and soot stacks on one fighter and turns each into attribute
 * modifiers, damage or healing on that fighter. The behavior owns the list. AddStatusEffect either
 * resets a matching entry, evicts an entry of the same buff type when the cap is reached, or
 * appends a new StatusEffect whose onRemove calls back into RemoveStatusEffect. Each StatusEffect
 * applies its change once, on hits, or on a repeating coroutine, and its timing and coroutines run
 * on the StatusEffectCooldownManager singleton. Save snapshots cooldown progress before persisting
 * both lists; Load rebinds entries at once and defers restarting coroutines and cooldowns to a
 * later load order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Solbevio.Adaptors;
using Solbevio.Audio;
using Solbevio.Combat;
using Solbevio.GameMechanics;
using Solbevio.Save;
using Solbevio.SO;
using Solbevio.Utilities;
using LZTween;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace Solbevio.Cards
{
    /// <summary>
    /// Lives on a fighter's object and needs m_fighter assigned before any effect is added, since
    /// new effects take it as their target and the buff sound plays at its position.
    /// </summary>
    public class StatusEffectBehavior : MonoBehaviour
    {
        #region VARIABLES DECLARATION

        /// <summary>
        /// Prefix for every modifier key; each entry registers and removes its modifiers under this
        /// prefix plus its own id, such as "status_effect_" followed by a GUID.
        /// </summary>
        public const string STATUS_EFFECT_ID = "status_effect_";
        
        #region INSPECTOR PROPERTIES

        /// <summary>
        /// How many entries sharing one buff type may coexist before adding another evicts the
        /// oldest of that buff type; with the default 1, adding a second positive effect replaces
        /// the first.
        /// </summary>
        [SerializeField]
        private int m_sameTypeBuffQuantity = 1;
        
        [SerializeField]
        [ReadOnly]
        private List<StatusEffect> m_statusEffects = new();
        /// <summary>
        /// Bonus configs are only stored, listed and saved here; nothing in this class reads their
        /// values.
        /// </summary>
        [SerializeField]
        [ReadOnly]
        private List<StatusEffectBonusEffectConfig> m_bonusEffects = new();

        #endregion

        public Fighter m_fighter;

        /// <summary>
        /// Raised with the full list after adds, removals and enable; only the post-load resume
        /// passes true as the flag.
        /// </summary>
        public Action<List<StatusEffect>, bool> onUpdateStatusEffect;
        public Action<List<StatusEffect>> onAddStatusEffect;

        /// <summary>
        /// Scratch state shared across calls to AddStatusEffect and RemoveAllEffectsOfType, reset
        /// at the start of each call.
        /// </summary>
        private bool l_found;
        private int l_buffCount;
        private bool l_update;
        private bool l_setHealthPercentage;

        /// <summary>
        /// Reused buffer for the StatusEffects property, so every read returns this same list
        /// instance.
        /// </summary>
        private List<(StatusEffectConfig, float)> l_effects = new();

        #endregion

        public List<(StatusEffectConfig, float)> StatusEffects
        {
            get
            {
                // Rebuilt on each read, so a list a caller kept from an earlier read changes under
                // it on the next read.
                l_effects.Clear(); 
                for (int i = 0; i < m_statusEffects.Count; i++)
                {
                    // Progress is read live from the cooldown manager, not from the saved
                    // m_progress snapshot.
                    l_effects.Add((m_statusEffects[i].Config, m_statusEffects[i].Progress));
                }

                return l_effects;
            }
        }

        public List<StatusEffectBonusEffectConfig> BonusEffects => m_bonusEffects;

        public List<StatusEffect> GetStatusEffects
        {
            get => m_statusEffects;
            private set => m_statusEffects = value;
        }

        #region EVENTS

        /// <summary>
        /// Re-announces the current list when the component is re-enabled so listeners can redraw.
        /// </summary>
        private void OnEnable()
        {
            onUpdateStatusEffect?.Invoke(m_statusEffects, false);
        }

        #endregion

        #region PUBLIC CALLABLE FUNCTIONS

        /// <summary>
        /// p_duration is not used here; the timing comes from the config's effectDuration. Returns
        /// early without raising any event when a non-replaceable entry blocks the add.
        /// </summary>
        public void AddStatusEffect(StatusEffectConfig p_effect, float p_value, float p_duration)
        {
            bool l_addSE = true;
            
            l_found = false;
            l_buffCount = 0;

            // Soot is the one type that stacks; every other type goes through the replace-or-evict
            // rules below.
            if (p_effect.statusEffectType != StatusEffectConfig.StatusEffectType.SOOT)
            {
                for (int i = 0; i < m_statusEffects.Count; i++)
                {
                    // Only entries with the same buff type matter, both for replacing in place and
                    // for counting against the cap.
                    if (m_statusEffects[i].Config.buffType == p_effect.buffType)
                    {
                        if (m_statusEffects[i].Config.statusEffectType == p_effect.statusEffectType)
                        {
                            // An existing non-replaceable entry of the same type rejects the new
                            // one outright.
                            if (m_statusEffects[i].Config.non_replaceable)
                            {
                                return;
                            }
                            
                            l_found = true;
                            // Same type already present: reuse that entry with the new config and
                            // value instead of adding a second one, which keeps its id and
                            // modifier key.
                            m_statusEffects[i].Reset(p_effect, p_value);
                        }
                        // Counts every entry of this buff type, including one just reset, but the
                        // count is only checked when nothing was reset.
                        l_buffCount++;
                    }
                }

                // Example with a cap of 2 and two negative entries of other types: a third
                // negative type gives a count of 2, so the first negative entry in list order is
                // evicted before the new one is appended.
                if (!l_found && l_buffCount >= m_sameTypeBuffQuantity)
                {
                    for (int i = 0; i < m_statusEffects.Count; i++)
                    {
                        if (m_statusEffects[i].Config.buffType == p_effect.buffType)
                        {
                            // Only the first entry of this buff type is a candidate; if it is
                            // non-replaceable, the new effect is dropped instead of evicting
                            // another.
                            if (m_statusEffects[i].Config.non_replaceable)
                            {
                                return;
                            }
                            
                            // Removal goes by type, which drops the first entry of that type, and
                            // for soot clears all soot stacks.
                            RemoveStatusEffect(m_statusEffects[i].Config.statusEffectType);
                            break;
                        }
                    }
                }
            }
            else
            {
                // For soot, finding an existing soot entry only silences the sound; the new stack
                // is still appended below.
                for (int i = 0; i < m_statusEffects.Count; i++)
                {
                    if (m_statusEffects[i].Config.buffType == StatusEffectConfig.StatusEffectBuffType.SOOT)
                    {
                        l_addSE = false;
                        break;
                    }
                }
            }
            
            // Either no same-type entry existed or this is a soot stack; a reset entry needs no
            // new object.
            if (!l_found)
            {
                if (l_addSE)
                {
                    AudioManager.Instance.Play(p_effect.buffType == StatusEffectConfig.StatusEffectBuffType.POSITIVE ? SFX.Buff : SFX.Debuff, m_fighter.transform.position);
                }
                // The id forms the modifier key on the fighter, so it is unique: a count could repeat
                // the id of an effect still in the list after an earlier one was removed.
                m_statusEffects.Add(new StatusEffect(Guid.NewGuid().ToString(), p_effect, p_value, p_duration, m_fighter, this));
                // Lets an entry remove itself from this list when its own removal raises onRemove,
                // such as when its cooldown ends.
                m_statusEffects[^1].onRemove += RemoveStatusEffect;
            }

            // Raised even when an existing entry was only reset.
            onAddStatusEffect?.Invoke(m_statusEffects);
            onUpdateStatusEffect?.Invoke(m_statusEffects, false);
        }

        /// <summary>
        /// Removes the first entry of the given type; soot is routed to the bulk removal so every
        /// stack is purified together.
        /// </summary>
        public void RemoveStatusEffect(StatusEffectConfig.StatusEffectType p_effect)
        {
            if (p_effect == StatusEffectConfig.StatusEffectType.SOOT)
            {
                RemoveAllEffectsOfType(p_effect);
                return;
            }

            for (int i = 0; i < m_statusEffects.Count; i++)
            {
                
                if (m_statusEffects[i].Config.statusEffectType == p_effect)
                {
                    // p_callAction is false so the entry does not raise onRemove and re-enter this
                    // method while it is being removed.
                    m_statusEffects[i].StopCoroutine();
                    m_statusEffects[i].RemoveEffect(p_callAction: false, p_setHealthPercentage: true);
                    m_statusEffects.RemoveAt(i);

                    onUpdateStatusEffect?.Invoke(m_statusEffects, false);
                    return;
                }
            }
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift an unvisited entry into the current index.
        /// </summary>
        public void RemoveAllEffectsOfType(StatusEffectConfig.StatusEffectType p_effect)
        {
            l_update = false;
            l_setHealthPercentage = true;
            
            for (int i = m_statusEffects.Count - 1; i >= 0; i--)
            {
                if (m_statusEffects[i].Config.statusEffectType == p_effect)
                {
                    // Soot removal purifies once per stack removed and asks the modifier removal
                    // not to set the health percentage; the flag then stays false for the rest of
                    // the call.
                    if (p_effect == StatusEffectConfig.StatusEffectType.SOOT)
                    {
                        l_setHealthPercentage = false;
                        m_fighter.ICard.PurifyStatusEffect();
                    }
                    
                    m_statusEffects[i].StopCoroutine();
                    m_statusEffects[i].RemoveEffect(p_callAction: false, p_setHealthPercentage: l_setHealthPercentage);
                    m_statusEffects.RemoveAt(i);
                    l_update = true;
                }
            }

            // Listeners are notified only when at least one entry matched.
            if (l_update)
            {
                onUpdateStatusEffect?.Invoke(m_statusEffects, false);
            }
        }

        /// <summary>
        /// By default soot stacks survive a full clear; pass true to drop them as well. Soot
        /// removed here does not call PurifyStatusEffect.
        /// </summary>
        public void RemoveAllEffects(bool p_sootIncluded = false)
        {
            for (int i = m_statusEffects.Count - 1; i >= 0; i--)
            {
                if (p_sootIncluded || m_statusEffects[i].Config.statusEffectType != StatusEffectConfig.StatusEffectType.SOOT)
                {
                    m_statusEffects[i].StopCoroutine();
                    m_statusEffects[i].RemoveEffect(p_callAction: false, p_setHealthPercentage: true);
                    m_statusEffects.RemoveAt(i);
                }
            }

            // Raised even when nothing was removed.
            onUpdateStatusEffect?.Invoke(m_statusEffects, false);
        }

        public void AddStatusEffectBonus(StatusEffectBonusEffectConfig p_effect)
        {
            m_bonusEffects.Add(p_effect);
        }

        /// <summary>
        /// Matches on operation, type and value rather than on reference, so an equal config from
        /// another source also counts; null entries met along the way are dropped too.
        /// </summary>
        public void RemoveStatusEffectBonus(StatusEffectBonusEffectConfig p_effect)
        {
            for (int i = 0; i < m_bonusEffects.Count; i++)
            {
                if (m_bonusEffects[i] == null)
                {
                    m_bonusEffects.RemoveAt(i);
                }
                else if (m_bonusEffects[i].operation == p_effect.operation && 
                    m_bonusEffects[i].type == p_effect.type && 
                    m_bonusEffects[i].value == p_effect.value)
                {
                    m_bonusEffects.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Stops at the first null entry and reports false, even if a soot entry follows it.
        /// </summary>
        public bool HasSootEffect()
        {
            for (int i = 0; i < m_statusEffects.Count; i++)
            {
                if (m_statusEffects[i] is null)
                {
                    return false;
                }

                if (m_statusEffects[i].Config.statusEffectType == StatusEffectConfig.StatusEffectType.SOOT)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first NEGATIVE in list order, or null if there is none or a null entry comes
        /// first.
        /// </summary>
        public StatusEffectConfig.StatusEffectType? GetNegativeEffectType()
        {
            for (int i = 0; i < m_statusEffects.Count; i++)
            {
                if (m_statusEffects[i] is null)
                {
                    return null;
                }
                
                if (m_statusEffects[i].Config.buffType == StatusEffectConfig.StatusEffectBuffType.NEGATIVE)
                {
                    return m_statusEffects[i].Config.statusEffectType;
                }
            }
            
            return null;
        }

        /// <summary>
        /// The fighter string only forms the save keys, for example a fighter named "Knight" saves
        /// under "Knight_STATUS_EFFECT" and "Knight_BONUS_EFFECT".
        /// </summary>
        public void Save(string p_fighter)
        {
            for (var i = 0; i < m_statusEffects.Count; i++)
            {
                // Copies live cooldown progress into each entry's serialized field, since the
                // cooldown manager's state is not part of what is saved.
                m_statusEffects[i].SetProgress();
            }
            
            SaveHandlerManager.Instance.Save(p_fighter + "_STATUS_EFFECT", m_statusEffects);
            SaveHandlerManager.Instance.Save(p_fighter + "_BONUS_EFFECT", m_bonusEffects);
        }

        /// <summary>
        /// Must use the same fighter string as Save so the keys match.
        /// </summary>
        public void Load(string p_fighterName, Fighter p_fighter)
        {
            SaveHandlerManager.Instance.Load(p_fighterName + "_STATUS_EFFECT", ref m_statusEffects);
            SaveHandlerManager.Instance.Load(p_fighterName + "_BONUS_EFFECT", ref m_bonusEffects);
            for (int i = 0; i < m_statusEffects.Count; i++)
            {
                // Passing true rebinds the fighter and hit handlers but skips re-triggering ONCE
                // effects, starting coroutines and registering cooldowns; those are left to
                // ResumeAfterLoad.
                m_statusEffects[i].Init(p_fighter, m_statusEffects[i].RawProgress, true);
                // onRemove is not a saved field, so it is cleared and set to exactly one callback
                // to this behavior.
                m_statusEffects[i].onRemove = null;
                m_statusEffects[i].onRemove += RemoveStatusEffect;
            }

            // Coroutines and cooldowns resume from RawProgress only when the save handler reaches
            // load order 5, not during Load itself.
            SaveHandlerManager.Instance.AddActionBetweenLoadOrders(5, () =>
            {
                for (int i = 0; i < m_statusEffects.Count; i++)
                {
                    m_statusEffects[i].ResumeAfterLoad();
                }
                onUpdateStatusEffect?.Invoke(m_statusEffects, true);
            });
        }
        
        #endregion

        #region DEBUG

        /// <summary>
        /// NaughtyAttributes shows this as an inspector button that applies the m_debug config with
        /// its own value and duration.
        /// </summary>
        [Button()]
        private void AddDebug()
        {
            AddStatusEffect(m_debug.statusEffect, m_debug.statusEffect.value, m_debug.statusEffect.effectDuration);
        }
        
        public ApplyStatusEffectEffectConfig m_debug;

        #endregion

        /// <summary>
        /// Serializable so the save system can persist the fields marked SaveSerializable; the
        /// fighter, coroutine and onRemove callback are not saved and are restored by Init and
        /// Load.
        /// </summary>
        [Serializable]
        public class StatusEffect
        {
            #region VARIABLES DECLARATION

            #region INSPECTOR PROPERTIES

            [SaveSerializable, SerializeField]
            private StatusEffectConfig m_config;
            [SaveSerializable, SerializeField]
            private float m_value;

            /// <summary>
            /// Target of every modifier, particle, damage and heal call, set by Init.
            /// </summary>
            private Fighter m_fighter;
            [SaveSerializable, SerializeField]
            private string m_id;
            [SaveSerializable, SerializeField]
            private int m_iteration;
            [SaveSerializable, SerializeField]
            private float m_interval;
            [SaveSerializable, SerializeField]
            private float m_progress;

            /// <summary>
            /// Handle for the EVERY_X_TIME loop; null means no loop is running, which
            /// StartCoroutine and StopCoroutine both check.
            /// </summary>
            private Coroutine m_coroutine;

            /// <summary>
            /// Carries the effect type, not the instance, so the owner removes by type.
            /// </summary>
            public Action<StatusEffectConfig.StatusEffectType> onRemove;

            private bool l_takeDamage;

            #endregion

            public string GetID
            {
                get => m_id;
                private set => m_id = value;
            }

            /// <summary>
            /// Progress is the live value from the cooldown manager; RawProgress is the snapshot
            /// taken by SetProgress or read back from a save.
            /// </summary>
            public float Progress => Singleton<StatusEffectCooldownManager>.Instance.GetCooldownProgress(this);
            public float RawProgress => m_progress;

            public StatusEffectConfig Config => m_config;

            private Attributes l_attributes = new();

            #endregion
            
            /// <summary>
            /// Applies the effect immediately through Init, so a ONCE effect has already taken hold
            /// when the constructor returns.
            /// </summary>
            public StatusEffect(string p_id, StatusEffectConfig p_config, float p_value, float p_duration, Fighter p_fighter, StatusEffectBehavior p_behavior)
            {
                m_id = p_id;
                m_config = p_config;
                m_value = p_value;
                Init(p_fighter);
            }
            
            #region INIT

            /// <summary>
            /// p_progress is only used when not loading, as the start point of the cooldown.
            /// </summary>
            public void Init(Fighter p_fighter, float p_progress = 0f, bool p_load = false)
            {
                m_fighter = p_fighter;

                // On load a ONCE effect is not triggered again, and an EVERY_X_TIME coroutine is
                // not started here.
                if (m_config.occurrence == StatusEffectConfig.StatusEffectOccurrence.ONCE)
                {
                    if (!p_load)
                    {
                        TriggerEffect();
                    }
                }
                else if (m_config.occurrence == StatusEffectConfig.StatusEffectOccurrence.ON_HIT)
                {
                    // LEECH reacts when this fighter damages an opponent; every other ON_HIT effect
                    // reacts when this fighter takes damage. Both subscribe and unsubscribe paths
                    // must follow the same rule.
                    if (m_config.statusEffectType == StatusEffectConfig.StatusEffectType.LEECH)
                    {
                        p_fighter.OnDamageOpponent += OnHit;
                    }
                    else
                    {
                        p_fighter.OnDamageTaken += OnHit;
                    }
                }
                else
                {
                    if (!p_load)
                    {
                        StartCoroutine();
                    }
                }

                // An effectDuration of zero or less registers no cooldown with the manager.
                if (m_config.effectDuration > 0 && !p_load)
                {
                    Singleton<StatusEffectCooldownManager>.Instance.AddStatusEffectCooldown(this, p_progress);
                }
            }

            /// <summary>
            /// Second half of loading: restarts the interval loop and re-registers the cooldown
            /// from the saved progress. ONCE and ON_HIT effects need nothing here.
            /// </summary>
            public void ResumeAfterLoad()
            {
                if (m_config.occurrence == StatusEffectConfig.StatusEffectOccurrence.EVERY_X_TIME)
                {
                    StartCoroutine();
                }
                
                if (m_config.effectDuration > 0)
                {
                    Singleton<StatusEffectCooldownManager>.Instance.AddStatusEffectCooldown(this, RawProgress);
                }
            }

            /// <summary>
            /// Must run before saving, since m_progress is otherwise only changed by Reset.
            /// </summary>
            public void SetProgress()
            {
                m_progress = Singleton<StatusEffectCooldownManager>.Instance.GetCooldownProgress(this);
            }

            #endregion

            #region TRIGGER EFFECT

            /// <summary>
            /// Receives the damage amount from the fighter's damage events.
            /// </summary>
            private void OnHit(float p_damage)
            {
                // A single-hit effect unsubscribes before applying, so it reacts to exactly one
                // hit.
                if (m_config.singleHit)
                {
                    if (m_config.statusEffectType == StatusEffectConfig.StatusEffectType.LEECH)
                    {
                        m_fighter.OnDamageOpponent -= OnHit;
                    }
                    else
                    {
                        m_fighter.OnDamageTaken -= OnHit;
                    }
                }

                // Example: 40 damage with m_value 0.25 gives 10; if the config targets
                // Current_Health, that heals 10 through SetModifier.
                if (m_config.operation == StatusEffectConfig.StatusEffectOperation.HIT_PERCENTAGE)
                {
                    TriggerEffect(p_damage * m_value);
                }
                else
                {
                    TriggerEffect();
                }
            }

            /// <summary>
            /// Runs until stopped, firing the effect every p_interval seconds of game time.
            /// </summary>
            private IEnumerator VerifyInterval(float p_interval)
            {
                m_interval = 0;
                while (true)
                {
                    // The timer does not advance while game time is stopped or the fighter's
                    // object is inactive.
                    if (Mathf.Approximately(GameTime.TimeScale, 0) || 
                        !m_fighter.gameObject.activeInHierarchy)
                    {
                        yield return null;
                    }
                    else
                    {
                        // Example: with an interval of 2 and frames of 0.5 game seconds, the
                        // effect fires on the fourth frame; any time over the interval is dropped
                        // when the timer resets.
                        m_interval += GameTime.DeltaTime;
                        
                        if (m_interval >= p_interval)
                        {
                            m_interval = 0;
                            TriggerEffect();
                        }
                        
                        yield return null;
                    }
                    
                }
            }

            /// <summary>
            /// The loop runs on the cooldown manager, so it is stopped there too.
            /// </summary>
            public void StopCoroutine()
            {
                if (m_coroutine != null)
                {
                    Singleton<StatusEffectCooldownManager>.Instance.StopCoroutine(m_coroutine);
                    m_coroutine = null;
                }
            }

            /// <summary>
            /// Calling this while a loop is running does nothing, so there is never more than one
            /// loop per entry.
            /// </summary>
            public void StartCoroutine()
            {
                if (m_coroutine == null)
                {
                    // StatusEffect is not a MonoBehaviour, so the singleton hosts the coroutine.
                    m_coroutine = Singleton<StatusEffectCooldownManager>.Instance.StartCoroutine(VerifyInterval(m_config.interval));
                }
            }
            
            /// <summary>
            /// Int32.MinValue is a sentinel for "no value passed", so the stored m_value is used;
            /// only the hit path with HIT_PERCENTAGE passes a real value.
            /// </summary>
            private void TriggerEffect(float p_value = Int32.MinValue)
            {
                // Called for every application, so repeating and hit effects replay the particle
                // each time.
                m_fighter.CombatGraphics.PlayStatusEffectParticle(m_config);
                l_attributes ??= new Attributes();

                // The attributes are first filled with the neutral value of the operation
                // (int.MinValue for SET_VALUE, 0 for ADD_VALUE, 1 for MULTIPLY_VALUE), so only the attribute
                // chosen below differs from neutral when the modifier is applied.
                switch (m_config.operation)
                {
                    case StatusEffectConfig.StatusEffectOperation.SET_VALUE : l_attributes.SetValues(int.MinValue); break;
                    case StatusEffectConfig.StatusEffectOperation.ADD_VALUE or StatusEffectConfig.StatusEffectOperation.HIT_PERCENTAGE : l_attributes.SetValues(0); break;
                    case StatusEffectConfig.StatusEffectOperation.MULTIPLY_VALUE : l_attributes.SetValues(1); break;
                }
                
                #region ATTRIBUTES
                switch (m_config.attribute)
                {
                    case Solbevio.SO.Attribute.Health : l_attributes.health = p_value > Int32.MinValue ? p_value : m_value;
                        // Soot scales the value down by the card's decrease percentage: a value of
                        // -20 with 0.25 becomes -15.
                        if (m_config.statusEffectType == StatusEffectConfig.StatusEffectType.SOOT) { l_attributes.health -= l_attributes.health * m_fighter.ICard.GetSootDebuffDecreasePercentage(); }
                        break;
                    case Solbevio.SO.Attribute.Defense : l_attributes.defense = p_value > Int32.MinValue ? p_value : m_value;
                        if (m_config.statusEffectType == StatusEffectConfig.StatusEffectType.SOOT) { l_attributes.defense -= l_attributes.defense * m_fighter.ICard.GetSootDebuffDecreasePercentage(); }
                        break;
                    case Solbevio.SO.Attribute.Attack : l_attributes.attack = p_value > Int32.MinValue ? p_value : m_value;
                        if (m_config.statusEffectType == StatusEffectConfig.StatusEffectType.SOOT) { l_attributes.attack -= l_attributes.attack * m_fighter.ICard.GetSootDebuffDecreasePercentage(); }
                        break;
                    case Solbevio.SO.Attribute.CombatSpeed : l_attributes.combatSpeed = p_value > Int32.MinValue ? p_value : m_value;
                        if (m_config.statusEffectType == StatusEffectConfig.StatusEffectType.SOOT) { l_attributes.combatSpeed -= l_attributes.combatSpeed * m_fighter.ICard.GetSootDebuffDecreasePercentage(); }
                        break;
                    // Current_Health writes into health on purpose; SetModifier reads health for Current_Health
                    // to decide between damage and heal.
                    case Solbevio.SO.Attribute.Current_Health : l_attributes.health = p_value > Int32.MinValue ? p_value : m_value;
                        if (m_config.statusEffectType == StatusEffectConfig.StatusEffectType.SOOT) { l_attributes.health -= l_attributes.health * m_fighter.ICard.GetSootDebuffDecreasePercentage(); }
                        break;
                    case Solbevio.SO.Attribute.Critical_Chance : l_attributes.criticalChance = p_value > Int32.MinValue ? p_value : m_value;
                        if (m_config.statusEffectType == StatusEffectConfig.StatusEffectType.SOOT) { l_attributes.criticalChance -= l_attributes.criticalChance * m_fighter.ICard.GetSootDebuffDecreasePercentage(); }
                        break;
                }
                #endregion

                // Every trigger uses the same key, this entry's prefixed id, which RemoveEffect
                // later removes.
                SetModifier(m_fighter, STATUS_EFFECT_ID);
            }

            /// <summary>
            /// A null fighter makes this a no-op.
            /// </summary>
            private void SetModifier(Fighter p_fighter, string p_id)
            {
                if (p_fighter == null)
                {
                    return;
                }
                switch (m_config.operation)
                {
                    case StatusEffectConfig.StatusEffectOperation.SET_VALUE : p_fighter.AddAttributesSetModifier(p_id + m_id, l_attributes); break;
                    case StatusEffectConfig.StatusEffectOperation.ADD_VALUE or StatusEffectConfig.StatusEffectOperation.HIT_PERCENTAGE :
                        // Current_Health under ADD_VALUE or HIT_PERCENTAGE applies directly as damage or
                        // healing instead of registering a modifier, so RemoveEffect has nothing
                        // to undo for it.
                        if (m_config.attribute == Solbevio.SO.Attribute.Current_Health)
                        {
                            // No damage or healing is applied while the fighter is unconscious.
                            if (!p_fighter.Unconscious)
                            {
                                // The sign of the value picks the path: -7.6 deals 7 damage after
                                // the cast truncates, and 0 or more heals.
                                if (l_attributes.health < 0)
                                {
                                    p_fighter.TakeDamage((int)Mathf.Abs(l_attributes.health), Element.None, out var l_unconscious, out var l_attackStrength, 0, 0, false);
                                }
                                else
                                {
                                    p_fighter.Heal((int)l_attributes.health, PopUpType.HEAL_STATUS_EFFECT);
                                }
                            }
                        }
                        else
                        {
                            p_fighter.AddAttributesModifier(p_id + m_id, l_attributes); 
                        }
                        break;
                    case StatusEffectConfig.StatusEffectOperation.MULTIPLY_VALUE : p_fighter.AddAttributesMultiplier(p_id + m_id, l_attributes); break;
                }
            }
            
            /// <summary>
            /// Called by AddStatusEffect when the same type is added again; the id stays the same,
            /// so modifier keys and the list position are kept.
            /// </summary>
            public void Reset(StatusEffectConfig p_config, float p_value)
            {
                m_config = p_config;
                m_value = p_value;
                
                // Clears modifiers, particle, loop and hit handlers first, without raising
                // onRemove, so the entry stays in the owner's list.
                RemoveEffect(p_callAction: false);
                
                // Re-applies by occurrence as Init does, except that any occurrence other than
                // ONCE and EVERY_X_TIME subscribes a hit handler here.
                if (m_config.occurrence == StatusEffectConfig.StatusEffectOccurrence.ONCE)
                {
                    TriggerEffect();
                }
                else if (m_config.occurrence == StatusEffectConfig.StatusEffectOccurrence.EVERY_X_TIME)
                {
                    StartCoroutine();
                }
                else if (m_config.statusEffectType == StatusEffectConfig.StatusEffectType.LEECH)
                {
                    m_fighter.OnDamageOpponent += OnHit;
                }
                else
                {
                    m_fighter.OnDamageTaken += OnHit;
                }

                // The effect restarts from zero progress, and the cooldown manager restarts its
                // timer when there is a duration.
                m_progress = 0;
                if (m_config.effectDuration > 0)
                {
                    Singleton<StatusEffectCooldownManager>.Instance.ResetCooldown(this);
                }
            }

            #endregion

            #region END EFFECT

            /// <summary>
            /// Removal with onRemove raised, so the owner drops the entry by type; for soot that
            /// clears every soot stack.
            /// </summary>
            public void EndCooldown()
            {
                RemoveEffect();
                m_coroutine = null;
            }

            /// <summary>
            /// Undoes this entry's modifier under its prefixed key, stops its particle and loop,
            /// and unsubscribes hit handlers using the same LEECH rule as Init.
            /// </summary>
            public void RemoveEffect(bool p_callAction = true, bool p_setHealthPercentage = true)
            {
                m_fighter.CombatGraphics.StopStatusEffectParticle(m_config);
                
                switch (m_config.operation)
                {
                    case StatusEffectConfig.StatusEffectOperation.SET_VALUE:
                        m_fighter.RemoveAttributesSetModifier(STATUS_EFFECT_ID + m_id);
                        break;
                    case StatusEffectConfig.StatusEffectOperation.ADD_VALUE :
                    case StatusEffectConfig.StatusEffectOperation.HIT_PERCENTAGE:
                        // Only the add and hit-percentage modifiers take the health-percentage
                        // flag; soot removal passes false.
                        m_fighter.RemoveAttributesModifier(STATUS_EFFECT_ID + m_id, p_setHealthPercentage : p_setHealthPercentage);
                        break;
                    case StatusEffectConfig.StatusEffectOperation.MULTIPLY_VALUE:
                        m_fighter.RemoveAttributesMultiplier(STATUS_EFFECT_ID + m_id);
                        break;
                }
                
                if (m_coroutine != null)
                {
                    StopCoroutine();
                }

                if (m_config.occurrence == StatusEffectConfig.StatusEffectOccurrence.ON_HIT)
                {
                    if (m_config.statusEffectType == StatusEffectConfig.StatusEffectType.LEECH)
                    {
                        m_fighter.OnDamageOpponent -= OnHit;
                    }
                    else
                    {
                        m_fighter.OnDamageTaken -= OnHit;
                    }
                }

                // Owners pass false when they already remove the entry themselves, so the callback
                // does not remove it a second time.
                if (p_callAction)
                {
                    onRemove?.Invoke(m_config.statusEffectType);
                }
            }
            
            #endregion
        }
    }
}
