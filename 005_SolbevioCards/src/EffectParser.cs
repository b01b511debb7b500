/*
 * Runs the effects of a card's abilities on behalf of either a combat fighter or a trainer.
 * TriggerEffect dispatches each effect config by its runtime type to a handler. UntriggerEffect
 * reverses the effects that last while triggered, using the target cards TriggerEffect returned
 * or, when none are given, targets found again at that moment. Attribute bonuses are recorded in
 * m_currentlyAppliedAttributeBonuses, so a day/night change can re-add them and Update can rebuild
 * in-range bonuses from current positions. CanDoEffect checks beforehand whether any effect of an
 * ability has something to act on. GetTargets resolves every target kind into one shared list that
 * its next call overwrites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LZTween;
using Solbevio.Combat;
using Solbevio.GameMechanics;
using Solbevio.Interfaces;
using Solbevio.SO;
using Solbevio.Utilities;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Solbevio.Cards
{
  public class EffectParser
  {
    /// <summary>
    /// Pairs an in-range attribute bonus with the name it was applied under. RefreshRangeBonus uses
    /// the name to find and replace that bonus on each refresh, and UntriggerEffect drops the entry
    /// by matching the effect.
    /// </summary>
    private class TriggeredCompanionsInRangeAttributeBonusByAbility
    {
      public AttributeBonusEffectConfig effect;
      public string name;

      public TriggeredCompanionsInRangeAttributeBonusByAbility(AttributeBonusEffectConfig p_effect, string p_name)
      {
        effect = p_effect;
        name = p_name;
      }
    }

    /// <summary>
    /// Records one modifier or multiplier placed on one target, keyed by the ability name passed to
    /// TriggerEffect. Several records can share a key when one bonus reaches several targets.
    /// </summary>
    private struct AppliedAttributeBonus
    {
      public string key;
      public AttributeBonusEffectConfig effect;
      public IHaveAttributes target;
    }

    /// <summary>
    /// Null when the parser was built for a trainer; GetTargets(SELF) then falls back to m_trainer.
    /// </summary>
    private Fighter m_fighter;
    private Card m_card;
    private Trainer m_trainer;

    /// <summary>
    /// The scratch fields below keep their contents only until the handler that fills them runs
    /// again.
    /// </summary>
    private (CardDataConfig, bool) l_randomizedCard;
    private List<IHaveAttributes> l_targets = new List<IHaveAttributes>();
    private List<Card> l_parameterBonusTargetCards = new List<Card>();
    private List<TriggeredCompanionsInRangeAttributeBonusByAbility> l_currentlyTriggeredCompanionsInRangeAttributeBonus = new List<TriggeredCompanionsInRangeAttributeBonusByAbility>();
    private List<IHaveAttributes> l_tempFighters = new List<IHaveAttributes>();
    /// <summary>
    /// Holds every attribute bonus this parser has placed and not yet removed. UpdateAttributeBonus
    /// re-adds each one on a day/night change, and RefreshRangeBonus replaces the in-range ones.
    /// </summary>
    List<AppliedAttributeBonus> m_currentlyAppliedAttributeBonuses = new List<AppliedAttributeBonus>();
    /// <summary>
    /// Scratch values shared by the static status-bonus helpers; each call resets l_bonus before
    /// using it.
    /// </summary>
    private static float l_bonus = 0;
    private static StatusEffectBonusEffectConfig l_bonusConfig;

    /// <summary>
    /// Set by triggering an extra-drop effect and cleared by untriggering it. TryDoExtraDrop does
    /// nothing while this is false.
    /// </summary>
    private bool m_canDoExtraDrop;
    private RandomRewardBase l_reward;
    /// <summary>
    /// GetTargets returns this list itself, so a caller holding the result sees it cleared and
    /// refilled by the next GetTargets call.
    /// </summary>
    private List<IHaveAttributes> l_tempTargets = new List<IHaveAttributes>();

    /// <summary>
    /// Each parser subscribes to day/night changes when it is created; ResetInstance unsubscribes
    /// it once its ability is dropped.
    /// </summary>
    public EffectParser(Card p_card, Trainer p_trainer)
    {
      m_card = p_card;
      m_trainer = p_trainer;

      Singleton<DayNightCycle>.Instance.OnDayNightCycleChanged += UpdateAttributeBonus;
    }

    public EffectParser(Card p_card, Fighter p_fighter)
    {
      m_card = p_card;
      m_fighter = p_fighter;

      Singleton<DayNightCycle>.Instance.OnDayNightCycleChanged += UpdateAttributeBonus;
    }

    /// <summary>
    /// Forgets the applied bonuses and stops following day/night changes. Targets keep whatever
    /// modifiers they already have.
    /// </summary>
    public void ResetInstance()
    {
      m_currentlyAppliedAttributeBonuses.Clear();
      // The cycle can be destroyed first on teardown.
      if (Singleton<DayNightCycle>.Instance != null)
      {
        Singleton<DayNightCycle>.Instance.OnDayNightCycleChanged -= UpdateAttributeBonus;
      }
    }

    /// <summary>
    /// Picks the handler from the runtime type of the effect; a type with no case here does
    /// nothing. Pass the returned list back to UntriggerEffect with the same name so the same cards
    /// lose the bonus.
    /// </summary>
    public void TriggerEffect(EffectConfig p_effect, string p_name, out List<Card> p_targets)
    {
      // Set before the switch; attribute bonuses replace it with their targets.
      p_targets = null;

      // Each case matches on type first, so the following `as` cast cannot yield null.
      switch (p_effect)
      {
        case HealEffectConfig:
          DoHealEffect(p_effect as HealEffectConfig);
          break;
        case RemoveSootEffectConfig:
          RemoveSootEffect(p_effect as RemoveSootEffectConfig);
          break;
        case DropCardEffectConfig:
          DoDropCardEffect(p_effect as DropCardEffectConfig);
          break;
        case AttributeBonusEffectConfig:
          DoParameterBonusEffect(p_effect as AttributeBonusEffectConfig,
            p_name, out p_targets);
          break;
        case DealDamageEffectConfig:
          DoDamageEffect(p_effect as DealDamageEffectConfig);
          break;
        case ApplyStatusEffectEffectConfig:
          DoApplyStatusEffect(p_effect as ApplyStatusEffectEffectConfig);
          break;
        case StatusEffectBonusEffectConfig:
          DoApplyBonusToStatusEffect(p_effect as StatusEffectBonusEffectConfig);
          break;
        case GetPermanentAttributeEffectConfig:
          DoPermanentAttribute(p_effect as GetPermanentAttributeEffectConfig);
          break;
        case DoTaskEffectConfig:
          DoDoTask(p_effect as DoTaskEffectConfig);
          break;
        case IncreaseCriticalEffectConfig:
          IncreaseCritical(p_effect as IncreaseCriticalEffectConfig);
          break;
        case ExtraDropChanceEffectConfig:
          // Only arms the flag. The drop itself happens later, when TryDoExtraDrop is called with
          // a recipe.
          m_canDoExtraDrop = true;
          break;
        case ReducePurificationTimeEffectConfig:
          DoReducePurificationTime(p_effect as ReducePurificationTimeEffectConfig);
          break;
        case ReduceActiveAbilityCooldownEffectConfig:
          DoReduceActiveAbilityCooldown(p_effect as ReduceActiveAbilityCooldownEffectConfig);
          break;
        case IncreaseDamageAgainstSootEffectConfig:
          DoIncreaseDamageAgainstSoot(p_effect as IncreaseDamageAgainstSootEffectConfig);
          break;
        case ReduceSootDebuffEffectConfig:
          DoReduceSootDebuffEffect(p_effect as ReduceSootDebuffEffectConfig);
          break;
      }

    }

    /// <summary>
    /// Reverses an effect that TriggerEffect applied, matching it by type. When no targets are
    /// given, an in-range bonus looks up the companions in range now, and every other effect falls
    /// back to this card alone.
    /// </summary>
    public void UntriggerEffect(EffectConfig p_effect, string p_name = "", List<Card> p_targets = null)
    {
      if (p_targets == null || p_targets.Count == 0)
      {
        var l_effect = p_effect as AttributeBonusEffectConfig;

        if (l_effect != null && l_effect.target == EffectTarget.COMPANIONS_IN_RANGE)
        {
          // If a card left range and Update ran afterwards, RefreshRangeBonus has already taken
          // the bonus off it, so it does not need to be in this list.
          p_targets = GetTargets(EffectTarget.COMPANIONS_IN_RANGE, l_effect).ConvertAll(p_input => p_input.ICard as Card);
        }
        else
        {
          p_targets = new List<Card> { m_card };
        }
      }

      // Only bonuses lasting while triggered are removed here. Other attribute bonuses match none
      // of the later checks and are left as they are; SECONDS bonuses are removed by their own
      // timer.
      if (p_effect is AttributeBonusEffectConfig { durationType: DurationType.WHILE_TRIGGERED } l_attributeBonus)
      {
        for (int i = 0; i < p_targets.Count; i++)
        {
          // A card with neither a fighter nor a trainer component has no attributes to remove
          // from.
          if (p_targets[i].Fighter == null && p_targets[i].TrainerComponent == null)
          {
            continue;
          }

          // A fighter takes precedence over a trainer component when a card has both, matching the
          // choice made in DoParameterBonusEffect.
          IHaveAttributes attributeTarget = p_targets[i].Fighter != null
            ? p_targets[i].Fighter as IHaveAttributes
            : p_targets[i].TrainerComponent;
          RemoveAttributeBonusFromTarget(attributeTarget, p_name, l_attributeBonus);
        }

        // Drops every in-range entry for this effect so Update stops re-applying it. The i-- keeps
        // the next entry from being skipped after RemoveAt shifts the list. With entries [A, B, A]
        // for effect A, both A entries go and B remains.
        for (int i = 0; i < l_currentlyTriggeredCompanionsInRangeAttributeBonus.Count; i++)
        {
          if (l_currentlyTriggeredCompanionsInRangeAttributeBonus[i].effect != l_attributeBonus)
          {
            continue;
          }

          l_currentlyTriggeredCompanionsInRangeAttributeBonus.RemoveAt(i);
          i--;
        }

        return;
      }

      if (p_effect is DoTaskEffectConfig l_doTaskEffect)
      {
        UndoDoTask(l_doTaskEffect);
        return;
      }

      if (p_effect is ExtraDropChanceEffectConfig)
      {
        m_canDoExtraDrop = false;
        return;
      }

      if (p_effect is IncreaseCriticalEffectConfig increaseCriticalEffectConfig)
      {
        RemoveCriticalIncrease(increaseCriticalEffectConfig);
        return;
      }

      if (p_effect is ApplyStatusEffectEffectConfig l_removeStatusEffectConfig)
      {
        RemoveStatusEffect(l_removeStatusEffectConfig);
        return;
      }

      if (p_effect is StatusEffectBonusEffectConfig l_removeStatusEffectBonusConfig)
      {
        DoRemoveBonusFromStatusEffect(l_removeStatusEffectBonusConfig);
        return;
      }

      if (p_effect is ReducePurificationTimeEffectConfig l_removeReducePurificationTimeEffectConfig)
      {
        RemoveReducePurificationTime(l_removeReducePurificationTimeEffectConfig);
        return;
      }

      if (p_effect is ReduceActiveAbilityCooldownEffectConfig l_removeReducedAbilityCooldownEffectConfig)
      {
        RemoveReduceActiveAbilityCooldown(l_removeReducedAbilityCooldownEffectConfig);
        return;
      }

      if (p_effect is IncreaseDamageAgainstSootEffectConfig l_removeIncreaseDamageAgainstSootEffectConfig)
      {
        RemoveIncreaseDamageAgainstSoot(l_removeIncreaseDamageAgainstSootEffectConfig);
        return;
      }

      if (p_effect is IncreaseShinySolbevioChanceEffectConfig removeIncreaseShinySolbevioChancePointsEffect)
      {
        RemoveIncreaseShinySolbevioChance(removeIncreaseShinySolbevioChancePointsEffect);
        return;
      }

      if (p_effect is ReduceSootDebuffEffectConfig removeReduceSootDebuffEffect)
      {
        RemoveReduceSootDebuffEffect(removeReduceSootDebuffEffect);
        return;
      }
    }

    /// <summary>
    /// Adds the critical modifier. Player-owned fighters that have graphics and don't skip ability
    /// feedback also get a level-up popup that lists only the critical chance gain.
    /// </summary>
    private void IncreaseCritical(IncreaseCriticalEffectConfig p_effect)
    {
      m_fighter.AddCriticalMod(p_effect.Amount);
      if (m_fighter.CombatGraphics != null && m_fighter.OwnedByPlayer && !m_fighter.SkipAbilityLearnFeedback)
      {
        Attributes increase = new Attributes();
        increase.criticalChance = p_effect.Amount;
        m_fighter.CombatGraphics.LevelUpPopUp(increase, false, true);
      }
    }

    private void RemoveCriticalIncrease(IncreaseCriticalEffectConfig p_effect)
    {
      // Adds the negative of the same amount, so a trigger and untrigger pair cancels out: +5 and
      // then -5 leaves the modifier where it started.
      m_fighter.AddCriticalMod(-p_effect.Amount);
    }

    /// <summary>
    /// Only the ability to purify other cards is handled here, and only for a fighter owner.
    /// </summary>
    private void DoReducePurificationTime(ReducePurificationTimeEffectConfig p_effect)
    {
      if (p_effect.CanPurifyOtherCards && m_fighter != null)
      {
        m_fighter.CanPurifyOtherSolbevio = true;
      }
    }

    private void RemoveReducePurificationTime(ReducePurificationTimeEffectConfig p_effect)
    {
      if (p_effect.CanPurifyOtherCards && m_fighter != null)
      {
        m_fighter.CanPurifyOtherSolbevio = false;
      }
    }

    private void DoReduceActiveAbilityCooldown(ReduceActiveAbilityCooldownEffectConfig p_effect)
    {
      // The reduction is set rather than added, so a later value replaces an earlier one, and
      // removal resets it to zero.
      m_fighter.SetAbilityCooldownReduction(p_effect.PercentageReduced);
    }

    private void RemoveReduceActiveAbilityCooldown(ReduceActiveAbilityCooldownEffectConfig p_effect)
    {
      m_fighter.SetAbilityCooldownReduction(0);
    }

    private void DoIncreaseDamageAgainstSoot(IncreaseDamageAgainstSootEffectConfig p_effect)
    {
      m_fighter.SetBonusDamageAgainstSoot(p_effect.DamageBonus);
    }

    private void RemoveIncreaseDamageAgainstSoot(IncreaseDamageAgainstSootEffectConfig p_effect)
    {
      m_fighter.SetBonusDamageAgainstSoot(-p_effect.DamageBonus);
    }

    private void RemoveIncreaseShinySolbevioChance(IncreaseShinySolbevioChanceEffectConfig p_effect)
    {
    }

    private void DoReduceSootDebuffEffect(ReduceSootDebuffEffectConfig p_effect)
    {
    }

    private void RemoveReduceSootDebuffEffect(ReduceSootDebuffEffectConfig p_effect)
    {
    }

    private void DoHealEffect(HealEffectConfig p_effect)
    {
      int l_healAmount = p_effect.amount;

      // Non-fighter targets, such as a trainer, are skipped below, and Heal skips unconscious
      // fighters.
      List<IHaveAttributes> l_targets = GetTargets(p_effect.target);

      for (int i = 0; i < l_targets.Count; i++)
      {
        Fighter l_fighter = l_targets[i] as Fighter;

        if (l_fighter == null)
        {
          continue;
        }

        // The third argument says whether passive healing may react to this heal, so the config's
        // "don't trigger" flag is inverted.
        Heal(l_fighter, l_healAmount, !p_effect.dontTriggerPassiveHealing);
      }
    }

    /// <summary>
    /// For a card stack, purifies only the first corrupted card found and stops. For other targets,
    /// it purifies every target GetTargets returns.
    /// </summary>
    private void RemoveSootEffect(RemoveSootEffectConfig p_effect)
    {
      // l_targets is cleared first; in the else branch it is then pointed at GetTargets' shared
      // list.
      l_targets.Clear();

      if (p_effect.target == EffectTarget.CARD_STACK)
      {
        List<Stackable> l_allInStack = m_card.Stackable?.GetAllInStack();

        if (l_allInStack != null)
        {
          for (int i = 0; i < l_allInStack.Count; i++)
          {
            if (l_allInStack[i].Card.Corrupted)
            {
              l_allInStack[i].Card.Purify(true);
              return;
            }
          }
        }
      }
      else
      {
        l_targets = GetTargets(p_effect.target);

        for (int i = 0; i < l_targets.Count; i++)
        {
          l_targets[i].ICard.Purify(true);
        }
      }
    }

    private void DoDropCardEffect(DropCardEffectConfig p_effect)
    {
      // Rolls one card from the configured drops. A null card from the roll means nothing is
      // created.
      l_randomizedCard = RandomCard.RandomizeAmongAcceptsEmpty(p_effect.drops.ToArray());

      if (l_randomizedCard.Item1 != null)
      {
        // The new card appears at this card's position.
        Singleton<CardCreator>.Instance.Create(l_randomizedCard.Item1, l_randomizedCard.Item2,
          m_card.transform.position);
      }
    }

    /// <summary>
    /// Applies the bonus under the key p_name to every target card that has a fighter or trainer
    /// component. In-range bonuses are also registered so that Update keeps their target set
    /// current.
    /// </summary>
    private void DoParameterBonusEffect(AttributeBonusEffectConfig p_effect, string p_name,
      out List<Card> p_paramBonusTargetCards)
    {
      // Cards are copied into a separate list right away, because l_tempFighters now refers to
      // GetTargets' shared list.
      l_tempFighters = GetTargets(p_effect.target, p_effect);

      l_parameterBonusTargetCards.Clear();

      for (int i = 0; i < l_tempFighters.Count; i++)
      {
        l_parameterBonusTargetCards.Add(l_tempFighters[i].ICard as Card);
      }

      for (int i = 0; i < l_parameterBonusTargetCards.Count; i++)
      {
        if (l_parameterBonusTargetCards[i].Fighter == null && l_parameterBonusTargetCards[i].TrainerComponent == null)
        {
          continue;
        }

        IHaveAttributes attributeTarget = l_parameterBonusTargetCards[i].Fighter != null
          ? l_parameterBonusTargetCards[i].Fighter as IHaveAttributes
          : l_parameterBonusTargetCards[i].TrainerComponent;

        ApplyAttributeBonusToTarget(attributeTarget, p_name, p_effect);
      }

      // Only in-range bonuses need later refreshing, since their targets change as companions
      // move.
      if (p_effect.target == EffectTarget.COMPANIONS_IN_RANGE)
      {
        l_currentlyTriggeredCompanionsInRangeAttributeBonus.Add(
          new TriggeredCompanionsInRangeAttributeBonusByAbility(p_effect, p_name));
      }

      // A copy is returned, as the field is cleared on the next trigger. Board-position bonuses
      // return none, so untriggering looks up the cards in range at that time.
      p_paramBonusTargetCards = p_effect.target == EffectTarget.COMPANIONS_IN_RANGE
        ? null
        : new List<Card>(l_parameterBonusTargetCards);
    }

    /// <summary>
    /// Unconscious fighters, and targets that are neither fighters nor trainers, receive nothing
    /// and are not recorded, so nothing is later removed from them.
    /// </summary>
    private void ApplyAttributeBonusToTarget(IHaveAttributes target, string p_key,
      AttributeBonusEffectConfig p_effect)
    {
      if (target is Fighter { Unconscious: false } || target is Trainer)
      {
        if (p_effect.m_hasAttributeBonus)
        {
          target.AddAttributesModifier(p_key, p_effect.GetAttributesBonus());
        }

        if (p_effect.m_hasAttributeMultiplier)
        {
          target.AddAttributesMultiplier(p_key, p_effect.GetAttributesMultipliers());
        }

        // Timed bonuses schedule their own removal. The timer's name joins the owner object's id,
        // the effect's id and the current level time, so each application gets its own name.
        if (p_effect.durationType == DurationType.SECONDS)
        {
          Timer timer = new Timer(p_effect.duration,
            String.Format("Ability-{0}-{1}-{2}",
              (m_fighter != null ? m_fighter.gameObject : m_card.gameObject).GetInstanceID(),
              p_effect.GetInstanceID(), Time.timeSinceLevelLoad), false,
            () =>
            {
              // The callback checks the target again because it can run long after the bonus was
              // applied.
              if (target as UnityEngine.Object != null)
              {
                RemoveAttributeBonusFromTarget(target, p_key, p_effect);
              }
            });
          // The timer is driven by GameTime.
          timer.CustomTime = Singleton<GameTime>.Instance;
        }

        // Recorded for every application, timed or not, so day/night changes re-add it until it is
        // removed.
        m_currentlyAppliedAttributeBonuses.Add(new AppliedAttributeBonus
        {
          effect = p_effect,
          target = target,
          key = p_key
        });
      }
    }

    /// <summary>
    /// Removes only the parts the effect has flags for, then drops one matching record from the
    /// applied list.
    /// </summary>
    private void RemoveAttributeBonusFromTarget(IHaveAttributes target, string p_key,
      AttributeBonusEffectConfig p_effect)
    {
      if (p_effect.m_hasAttributeBonus)
      {
        target.RemoveAttributesModifier(p_key);
      }

      if (p_effect.m_hasAttributeMultiplier)
      {
        target.RemoveAttributesMultiplier(p_key);
      }

      RemoveFromCurrentlyApplied(p_key);
    }

    /// <summary>
    /// Removes at most one record, the first whose key matches, even when several targets share
    /// that key.
    /// </summary>
    private void RemoveFromCurrentlyApplied(string p_key)
    {
      for (int i = 0; i < m_currentlyAppliedAttributeBonuses.Count; i++)
      {
        if (m_currentlyAppliedAttributeBonuses[i].key == p_key)
        {
          m_currentlyAppliedAttributeBonuses.RemoveAt(i);
          return;
        }
      }
    }

    /// <summary>
    /// DayNightCycle calls this on every state change. Each record's modifier and multiplier are
    /// read again from its effect, so whatever the effect returns now replaces what was added
    /// before, under the same key.
    /// </summary>
    private void UpdateAttributeBonus(DayNightCycleState p_state)
    {
      for (int i = 0; i < m_currentlyAppliedAttributeBonuses.Count; i++)
      {
        // Both the modifier and the multiplier are removed here, even for effects whose
        // m_hasAttributeBonus or m_hasAttributeMultiplier flag is false; only flagged ones are added again.
        m_currentlyAppliedAttributeBonuses[i].target.RemoveAttributesModifier(
          m_currentlyAppliedAttributeBonuses[i].key);
        m_currentlyAppliedAttributeBonuses[i].target.RemoveAttributesMultiplier(
          m_currentlyAppliedAttributeBonuses[i].key);

        if (m_currentlyAppliedAttributeBonuses[i].effect.m_hasAttributeBonus)
        {
          m_currentlyAppliedAttributeBonuses[i].target.AddAttributesModifier(
            m_currentlyAppliedAttributeBonuses[i].key, m_currentlyAppliedAttributeBonuses[i].effect.GetAttributesBonus());
        }

        if (m_currentlyAppliedAttributeBonuses[i].effect.m_hasAttributeMultiplier)
        {
          m_currentlyAppliedAttributeBonuses[i].target.AddAttributesMultiplier(
            m_currentlyAppliedAttributeBonuses[i].key,
            m_currentlyAppliedAttributeBonuses[i].effect.GetAttributesMultipliers());
        }
      }
    }

    public void DoDamageEffect(DealDamageEffectConfig p_effect)
    {
      // RIVAL goes through the fighter's own opponent damage, ALL_RIVALS hits every rival fighter
      // card on the board, and any other target does nothing.
      if (p_effect.target == EffectTarget.RIVAL)
      {
        m_fighter.DamageOpponent(p_effect.amount);
        return;
      }

      if (p_effect.target == EffectTarget.ALL_RIVALS)
      {
        List<Card> l_otherCards = Singleton<CardsInBoardManager>.Instance.GetRivalFighterCards();

        for (var i = 0; i < l_otherCards.Count; i++)
        {
          // Deals neutral-element damage carrying this fighter's critical damage modifier and its
          // bonus damage against soot; the two out values are discarded.
          l_otherCards[i].Fighter.TakeDamage(p_effect.amount, Element.Neutral, out _, out _,
            m_fighter.GetCriticalDamageMod(), m_fighter.BonusDamageAgainstSoot, true);
        }
      }
    }

    /// <summary>
    /// Rolls once for the whole effect, then applies the status to self, to the stack partner or to
    /// each opponent, depending on the target. Value and duration include bonuses from
    /// GetStatusBonusValue and GetStatusBonusTime.
    /// </summary>
    public void DoApplyStatusEffect(ApplyStatusEffectEffectConfig p_effect)
    {
      // Skips when the roll exceeds the chance. With a chance of 0.25, a roll of 0.3 skips and a
      // roll of 0.2 applies; a chance of 1 or more never skips.
      if (Random.Range(0.0f, 1.0f) > p_effect.chance)
      {
        return;
      }

      if (p_effect.target == EffectTarget.SELF)
      {
        if (m_card?.Fighter?.StatusEffectBehaviour == null)
        {
          return;
        }

        m_card.Fighter.StatusEffectBehaviour.AddStatusEffect(p_effect.statusEffect,
          GetStatusBonusValue(p_effect.statusEffect, m_card.Fighter),
          GetStatusBonusTime(p_effect.statusEffect, m_card.Fighter));
      }
      else if (p_effect.target == EffectTarget.STACKED_SOLBEVIO)
      {
        // Only a partner on the same side as this fighter, player-owned or not, receives the
        // status.
        Stackable otherSolbeVioInStack = m_card.Stackable.GetOtherSolbevioInStack();
        if (otherSolbeVioInStack == null || otherSolbeVioInStack.Card.Fighter?.OwnedByPlayer !=
            m_fighter?.OwnedByPlayer)
        {
          return;
        }

        if (otherSolbeVioInStack.Card.Fighter.StatusEffectBehaviour == null)
        {
          return;
        }

        otherSolbeVioInStack.Card.Fighter.StatusEffectBehaviour.AddStatusEffect(p_effect.statusEffect,
          GetStatusBonusValue(p_effect.statusEffect, otherSolbeVioInStack.Card.Fighter),
          GetStatusBonusTime(p_effect.statusEffect, otherSolbeVioInStack.Card.Fighter));
      }
      else
      {
        // Any other target means the opponents of this card's fighter. Their value and duration
        // bonuses come from this card's fighter, not from each opponent.
        if (m_card?.Fighter == null)
        {
          return;
        }

        if (m_card.Fighter.Opponents.Count == 0)
        {
          return;
        }

        for (int i = 0; i < m_card.Fighter.Opponents.Count; i++)
        {
          if (m_card.Fighter.Opponents[i].StatusEffectBehaviour == null)
          {
            continue;
          }

          m_card.Fighter.Opponents[i].StatusEffectBehaviour.AddStatusEffect(p_effect.statusEffect,
            GetStatusBonusValue(p_effect.statusEffect, m_card.Fighter),
            GetStatusBonusTime(p_effect.statusEffect, m_card.Fighter));
        }
      }
    }

    /// <summary>
    /// Follows the same target branches as DoApplyStatusEffect, without a chance roll, and removes
    /// by the status type of the config.
    /// </summary>
    private void RemoveStatusEffect(ApplyStatusEffectEffectConfig p_effect)
    {
      if (p_effect.target == EffectTarget.SELF)
      {
        if (m_card?.Fighter?.StatusEffectBehaviour == null)
        {
          return;
        }

        m_card.Fighter.StatusEffectBehaviour.RemoveStatusEffect(p_effect.statusEffect.statusEffectType);
      }
      else if (p_effect.target == EffectTarget.STACKED_SOLBEVIO)
      {
        var solbevioInStack = m_card.Stackable.GetOtherSolbevioInStack();
        if (solbevioInStack == null || solbevioInStack.Card.Fighter?.OwnedByPlayer !=
            m_fighter?.OwnedByPlayer)
        {
          return;
        }

        if (solbevioInStack.Card.Fighter.StatusEffectBehaviour == null)
        {
          return;
        }

        solbevioInStack.Card.Fighter.StatusEffectBehaviour.RemoveStatusEffect(p_effect.statusEffect.statusEffectType);
      }
      else
      {
        if (m_card?.Fighter == null)
        {
          return;
        }

        if (m_card.Fighter.Opponents.Count == 0)
        {
          return;
        }

        for (int i = 0; i < m_card.Fighter.Opponents.Count; i++)
        {
          var hasStatusEffectBehaviour = m_card.Fighter.Opponents[i].StatusEffectBehaviour != null;
          if (!hasStatusEffectBehaviour)
          {
            continue;
          }

          m_card.Fighter.Opponents[i].StatusEffectBehaviour.RemoveStatusEffect(p_effect.statusEffect.statusEffectType);
        }
      }
    }

    /// <summary>
    /// Returns the status value plus a bonus from the fighter's VALUE bonuses for that status type.
    /// SUM uses the bonus's value, and MULTIPLY uses that fraction of the base: base 10 with a SUM
    /// bonus of 3 gives 13, and with a MULTIPLY bonus of 0.5 gives 10 + 5 = 15. A null fighter, or
    /// one without StatusEffectBehaviour, gets the base value.
    /// </summary>
    public static float GetStatusBonusValue(StatusEffectConfig p_effect, Fighter p_fighter)
    {
      l_bonus = 0;

      if (p_fighter?.StatusEffectBehaviour != null)
      {
        for (int i = 0; i < p_fighter.StatusEffectBehaviour.BonusEffects.Count; i++)
        {
          l_bonusConfig = p_fighter.StatusEffectBehaviour.BonusEffects[i];

          if (l_bonusConfig == null ||
              l_bonusConfig.bonusType != StatusEffectBonusEffectConfig.BonusType.VALUE ||
              l_bonusConfig.type != p_effect.statusEffectType)
          {
            continue;
          }

          switch (l_bonusConfig.operation)
          {
            case EffectBonusOperation.SUM:
              l_bonus = l_bonusConfig.value;
              break;
            case EffectBonusOperation.MULTIPLY:
              l_bonus = p_effect.value * l_bonusConfig.value;
              break;
          }
        }
      }

      return p_effect.value + l_bonus;
    }

    /// <summary>
    /// Works like GetStatusBonusValue, but on TIME bonuses and the effect's duration, then clamps
    /// the result at zero. A duration of 5 with a MULTIPLY bonus of -1.5 gives 5 - 7.5 = -2.5,
    /// which is returned as 0.
    /// </summary>
    public static float GetStatusBonusTime(StatusEffectConfig p_effect, Fighter p_fighter)
    {
      l_bonus = 0;

      if (p_fighter?.StatusEffectBehaviour != null)
      {
        for (int i = 0; i < p_fighter.StatusEffectBehaviour.BonusEffects.Count; i++)
        {
          l_bonusConfig = p_fighter.StatusEffectBehaviour.BonusEffects[i];

          if (l_bonusConfig == null ||
              l_bonusConfig.bonusType != StatusEffectBonusEffectConfig.BonusType.TIME ||
              l_bonusConfig.type != p_effect.statusEffectType)
          {
            continue;
          }

          switch (l_bonusConfig.operation)
          {
            case EffectBonusOperation.SUM:
              l_bonus = l_bonusConfig.value;
              break;
            case EffectBonusOperation.MULTIPLY:
              l_bonus = p_effect.effectDuration * l_bonusConfig.value;
              break;
          }
        }
      }

      return Mathf.Clamp(p_effect.effectDuration + l_bonus, 0, float.PositiveInfinity);
    }

    /// <summary>
    /// Adds the bonus to the BonusEffects list that GetStatusBonusValue and GetStatusBonusTime
    /// read, so it affects statuses applied after this.
    /// </summary>
    private void DoApplyBonusToStatusEffect(StatusEffectBonusEffectConfig p_effect)
    {
      if (m_card.Fighter?.StatusEffectBehaviour == null)
      {
        return;
      }

      m_card.Fighter.StatusEffectBehaviour.AddStatusEffectBonus(p_effect);
    }

    private void DoRemoveBonusFromStatusEffect(StatusEffectBonusEffectConfig p_effect)
    {
      if (m_card.Fighter?.StatusEffectBehaviour == null)
      {
        return;
      }

      m_card.Fighter.StatusEffectBehaviour.RemoveStatusEffectBonus(p_effect);
    }

    /// <summary>
    /// Adds a modifier whose key joins the effect name with the level time, so each grant gets its
    /// own key. It is not recorded in the applied list, so no untrigger, timer or day/night refresh
    /// touches it.
    /// </summary>
    private void DoPermanentAttribute(GetPermanentAttributeEffectConfig p_effect)
    {
      if (m_fighter == null)
      {
        return;
      }

      m_fighter.AddAttributesModifier(String.Format("{0}+{1}", p_effect.name, Time.timeSinceLevelLoad),
        p_effect.attribute);
    }

    /// <summary>
    /// Makes the recipe available to this fighter; UndoDoTask takes it away again on untrigger.
    /// </summary>
    private void DoDoTask(DoTaskEffectConfig p_effect)
    {
      if (m_fighter == null)
      {
        return;
      }

      m_fighter.AddAvailableAlternateRecipe(p_effect.recipe);
    }

    private void UndoDoTask(DoTaskEffectConfig p_effect)
    {
      m_fighter.RemoveAvailableAlternateRecipe(p_effect.recipe);
    }

    /// <summary>
    /// Drops a reward only while an extra-drop effect is triggered and the roll passes the chance.
    /// It picks one of the recipe's results and creates it at this card's position.
    /// </summary>
    public void TryDoExtraDrop(ExtraDropChanceEffectConfig p_effect, RecipeConfig p_recipeConfig)
    {
      if (m_canDoExtraDrop == false)
      {
        return;
      }

      if (Random.Range(0.0f, 1.0f) > p_effect.chance)
      {
        return;
      }

      l_reward = RandomRewardBase.RandomizeAmong(p_recipeConfig.Results);

      Singleton<CardCreator>.Instance.CreateReward(l_reward, m_card.transform.position);
    }

    private void Heal(Fighter p_fighter, int p_amount, bool p_shoudlTriggerPassiveHeal)
    {
      // Unconscious fighters are not healed.
      if (p_fighter.Unconscious)
      {
        return;
      }

      p_fighter.Heal(p_amount, PopUpType.HEAL_ABILITY, p_shoudlTriggerPassiveHeal);
    }

    /// <summary>
    /// Resolves a target kind into attribute holders in the shared l_tempTargets list. Kinds
    /// without a case here, such as CARD_STACK, give an empty list.
    /// </summary>
    private List<IHaveAttributes> GetTargets(EffectTarget p_target, AttributeBonusEffectConfig p_config = null)
    {
      l_tempTargets.Clear();

      switch (p_target)
      {
        case EffectTarget.SELF:

          if (m_fighter != null)
          {
            l_tempTargets.Add(m_fighter);
          }
          else
          {
            l_tempTargets.Add(m_trainer);
          }

          break;
        case EffectTarget.ALL_COMPANIONS:

          // Player-side fighters and trainers target conscious team members. Other fighters target
          // the conscious allies in their combat arena, or nothing when they are outside one.
          if (m_fighter == null || m_fighter.OwnedByPlayer)
          {
            for (int i = 0; i < Singleton<TeamManager>.Instance.Team.Count; i++)
            {
              if (!Singleton<TeamManager>.Instance.Team[i].Fighter.Unconscious)
              {
                l_tempTargets.Add(Singleton<TeamManager>.Instance.Team[i].Fighter);
              }
            }
          }
          else
          {
            if (m_fighter.CombatArena != null)
            {
              for (int i = 0; i < m_fighter.CombatArena.allies.Count; i++)
              {
                if (m_fighter.CombatArena.allies[i].Unconscious)
                {
                  continue;
                }

                l_tempTargets.Add(m_fighter.CombatArena.allies[i]);
              }
            }
          }

          break;
        case EffectTarget.NEAREST_COMPANION:
          // Adds the fighter of the companion card nearest to this fighter's position.
          l_tempTargets.Add(Singleton<CardsInBoardManager>.Instance.GetNearestCompanionCard(m_fighter.transform.position).Fighter);
          break;
        case EffectTarget.COMPANIONS_IN_RANGE:
          // The range comes from the config, so without one this case stays empty.
          if (p_config != null)
          {
            l_tempTargets.AddRange(Singleton<CardsInBoardManager>.Instance.GetCompanionsInBoardWithinRange(m_card.transform.position, p_config.range));
          }
          break;
        case EffectTarget.STACKED_SOLBEVIO:

          Stackable otherSolbeVioInStack = m_card.Stackable.GetOtherSolbevioInStack();

          // Applies the same side check as DoApplyStatusEffect.
          if (otherSolbeVioInStack != null && otherSolbeVioInStack.Card.Fighter?.OwnedByPlayer ==
              m_fighter?.OwnedByPlayer)
          {
            l_tempTargets.Add(otherSolbeVioInStack.Card.Fighter);
          }

          break;
        case EffectTarget.RIVAL:

          // Opponents are listed only while this fighter is fighting.
          if (m_fighter.IsFighting)
          {
            for (int i = 0; i < m_fighter.Opponents.Count; i++)
            {
              l_tempTargets.Add(m_fighter.Opponents[i]);
            }
          }

          break;
        case EffectTarget.ALL_RIVALS:

          // Adds every rival fighter card on the board, whether or not this fighter is fighting.
          l_tempTargets.AddRange(Singleton<CardsInBoardManager>.Instance.GetRivalFighterCards()
            .ConvertAll(p_input => p_input.Fighter));

          break;
      }

      return l_tempTargets;
    }

    /// <summary>
    /// Returns true as soon as one effect reports it can run: the loop breaks on its next pass, and
    /// a drop-card effect returns at once. Effect types without a case leave the result unchanged,
    /// and an ability with no effects gives false.
    /// </summary>
    public bool CanDoEffect(AbilityConfig p_ability)
    {
      bool l_canDoEffect = false;

      for (int i = 0; i < p_ability.effects.Count; i++)
      {
        if (l_canDoEffect)
        {
          break;
        }

        EffectConfig l_effect = p_ability.effects[i];

        switch (l_effect)
        {
          case HealEffectConfig:
            l_canDoEffect = CanDoHealEffect(l_effect as HealEffectConfig);
            break;
          case AttributeBonusEffectConfig:
            l_canDoEffect = CanDoAttributeBonus(l_effect as AttributeBonusEffectConfig);
            break;
          case DropCardEffectConfig:
            return true;
          case DealDamageEffectConfig:
            l_canDoEffect = CanDoDealDamage(l_effect as DealDamageEffectConfig);
            break;
          case ApplyStatusEffectEffectConfig:
            l_canDoEffect = CanDoApplyStatusEffect(l_effect as ApplyStatusEffectEffectConfig);
            break;
          case StatusEffectBonusEffectConfig:
            l_canDoEffect = CanDoBonusToStatusEffect(l_effect as StatusEffectBonusEffectConfig);
            break;
          case GetPermanentAttributeEffectConfig:
            l_canDoEffect = CanDoPermanentAttribute(l_effect as GetPermanentAttributeEffectConfig);
            break;
          case DoTaskEffectConfig:
            l_canDoEffect = CanDoDoTask(l_effect as DoTaskEffectConfig);
            break;
          case ExtraDropChanceEffectConfig:
            l_canDoEffect = CanDoExtraDropChance(l_effect as ExtraDropChanceEffectConfig);
            break;
          case RemoveSootEffectConfig:
            l_canDoEffect = CanRemoveSootEffect(l_effect as RemoveSootEffectConfig);
            break;
          case ReducePurificationTimeEffectConfig:
            l_canDoEffect = CanDoReducePurificationTimeEffect(l_effect as ReducePurificationTimeEffectConfig);
            break;
          case ReduceActiveAbilityCooldownEffectConfig:
            l_canDoEffect = CanDoReduceActiveAbilityCooldownEffect(l_effect as ReduceActiveAbilityCooldownEffectConfig);
            break;
          case IncreaseDamageAgainstSootEffectConfig:
            l_canDoEffect = CanDoIncreaseDamageAgainstSootEffect(l_effect as IncreaseDamageAgainstSootEffectConfig);
            break;
          case IncreaseShinySolbevioChanceEffectConfig:
            l_canDoEffect = CanDoIncreaseShinySolbevioChanceEffect(l_effect as IncreaseShinySolbevioChanceEffectConfig);
            break;
          case ReduceSootDebuffEffectConfig:
            l_canDoEffect = CanDoReduceSootDebuffEffect(l_effect as ReduceSootDebuffEffectConfig);
            break;
        }
      }

      return l_canDoEffect;
    }

    private bool CanDoHealEffect(HealEffectConfig p_effect)
    {
      // A stack with one Solbevio or fewer holds no companion, so this is rejected before looking
      // for targets.
      if (p_effect.target == EffectTarget.STACKED_SOLBEVIO && m_card.Stackable.GetSolbevioCount() <= 1)
      {
        return false;
      }

      // At least one conscious fighter among the targets is required.
      List<IHaveAttributes> l_targets = GetTargets(p_effect.target);

      for (int i = 0; i < l_targets.Count; i++)
      {
        Fighter l_fighter = l_targets[i] as Fighter;

        if (l_fighter != null && l_fighter.Unconscious == false)
        {
          return true;
        }
      }

      return false;
    }

    private bool CanDoAttributeBonus(AttributeBonusEffectConfig p_effect)
    {
      if (p_effect.target == EffectTarget.STACKED_SOLBEVIO && m_card.Stackable.GetSolbevioCount() <= 1)
      {
        return false;
      }

      // Uses the same test as CanDoHealEffect: a conscious fighter must be among the targets.
      List<IHaveAttributes> l_targets = GetTargets(p_effect.target);

      for (int i = 0; i < l_targets.Count; i++)
      {
        Fighter l_fighter = l_targets[i] as Fighter;

        if (l_fighter != null && l_fighter.Unconscious == false)
        {
          return true;
        }
      }

      return false;
    }

    private bool CanDoDealDamage(DealDamageEffectConfig p_effect)
    {
      // Needs a target fighter that is currently fighting.
      List<IHaveAttributes> l_targets = GetTargets(p_effect.target);

      for (int i = 0; i < l_targets.Count; i++)
      {
        Fighter l_fighter = l_targets[i] as Fighter;

        if (l_fighter != null && l_fighter.IsFighting)
        {
          return true;
        }
      }

      return false;
    }

    private bool CanDoReducePurificationTimeEffect(ReducePurificationTimeEffectConfig p_effect)
    {
      return true;
    }

    private bool CanDoReduceActiveAbilityCooldownEffect(ReduceActiveAbilityCooldownEffectConfig p_effect)
    {
      return true;
    }

    private bool CanDoIncreaseDamageAgainstSootEffect(IncreaseDamageAgainstSootEffectConfig p_effect)
    {
      return true;
    }

    private bool CanDoIncreaseShinySolbevioChanceEffect(IncreaseShinySolbevioChanceEffectConfig p_effect)
    {
      return true;
    }

    private bool CanDoReduceSootDebuffEffect(ReduceSootDebuffEffectConfig p_effect)
    {
      return true;
    }

    private bool CanDoApplyStatusEffect(ApplyStatusEffectEffectConfig p_effect)
    {
      // Only a stack target is checked; every other target is allowed.
      if (p_effect.target == EffectTarget.STACKED_SOLBEVIO && m_card.Stackable.GetSolbevioCount() <= 1)
      {
        return false;
      }

      return true;
    }

    private bool CanDoBonusToStatusEffect(StatusEffectBonusEffectConfig p_effect)
    {
      return true;
    }

    private bool CanDoPermanentAttribute(GetPermanentAttributeEffectConfig p_effect)
    {
      return true;
    }

    private bool CanDoDoTask(DoTaskEffectConfig p_effect)
    {
      // Defers to the stack on whether the recipe can run there.
      return m_card.Stackable.CanExecuteTask(p_effect.recipe);
    }

    private bool CanDoExtraDropChance(ExtraDropChanceEffectConfig p_effect)
    {
      return true;
    }

    private bool CanRemoveSootEffect(RemoveSootEffectConfig p_effect)
    {
      // Rival targets need this card to be fighting, and a card stack needs a corrupted card in
      // it. Every other target gives false.
      switch (p_effect.target)
      {
        case EffectTarget.ALL_RIVALS:
          return m_card.IsFighting;
        case EffectTarget.RIVAL:
          return m_card.IsFighting;
        case EffectTarget.CARD_STACK:
          Stackable l_stackable = m_card.Stackable;

          if (l_stackable != null)
          {
            List<Stackable> l_allInStack = l_stackable.GetAllInStack();

            for (int i = 0; i < l_allInStack.Count; i++)
            {
              if (l_allInStack[i].Card.Corrupted == true)
              {
                return true;
              }
            }
          }

          break;
      }

      return false;
    }

    /// <summary>
    /// Each call rebuilds every registered in-range bonus from current positions.
    /// </summary>
    public void Update()
    {
      RefreshAttributeBonusTargets();
    }

    private void RefreshAttributeBonusTargets()
    {
      for (int i = 0; i < l_currentlyTriggeredCompanionsInRangeAttributeBonus.Count; i++)
      {
        TriggeredCompanionsInRangeAttributeBonusByAbility l_companionsInRangeAttributeBonus =
          l_currentlyTriggeredCompanionsInRangeAttributeBonus[i];

        RefreshRangeBonus(l_companionsInRangeAttributeBonus);
      }
    }

    /// <summary>
    /// Removes every record under this bonus's name, then applies the bonus again to the companions
    /// in range now. A companion that walked out since the last call loses the bonus, and one that
    /// walked in gains it.
    /// </summary>
    private void RefreshRangeBonus(TriggeredCompanionsInRangeAttributeBonusByAbility p_bonus)
    {
      // The records are copied with ToList, because RemoveAttributeBonusFromTarget edits the list
      // being iterated.
      foreach (AppliedAttributeBonus appliedRangedBonus in m_currentlyAppliedAttributeBonuses.ToList())
      {
        if (appliedRangedBonus.key != p_bonus.name)
        {
          continue;
        }

        RemoveAttributeBonusFromTarget(appliedRangedBonus.target, appliedRangedBonus.key, appliedRangedBonus.effect);
      }

      var targetFighters = GetTargets(EffectTarget.COMPANIONS_IN_RANGE, p_bonus.effect);

      for (int i = 0; i < targetFighters.Count; i++)
      {
        IHaveAttributes haveAttributes = targetFighters[i];

        ApplyAttributeBonusToTarget(haveAttributes, p_bonus.name, p_bonus.effect);
      }
    }
  }
}
