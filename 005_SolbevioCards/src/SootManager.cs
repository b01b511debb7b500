/*
 * Tracks soot corruption in three parts: a corruption level, a route corruption tier and a pool of
 * soot rift cards. Once unlocked, a badge count at or above a threshold starts the level at 0.
 * Each start-of-day callback then counts days and moves the level up by one when the current
 * level's DaysToUpgrade is reached. The same badge counts pick the route tier and add its rift
 * cards to the pool. The active level supplies chances and guaranteed counts for card corruption
 * rolls, and inside a rift a coroutine applies a status effect to board fighters at a fixed
 * interval.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using Solbevio.Boards;
using Solbevio.Combat;
using Solbevio.GameMechanics;
using Solbevio.Save;
using Solbevio.SO;
using Solbevio.Utilities;
using UnityEngine;
using Environment = Solbevio.SO.Environment;

namespace Solbevio.Cards
{
    /// <summary>
    /// Acts both as a singleton and as a save participant. It hooks other managers' events in
    /// CheckManagerSpawned, so day and card-creation callbacks only arrive once those managers
    /// exist.
    /// </summary>
    public class SootManager : Singleton<SootManager>, ISaveAndLoad
    {
        [Header("Corruption Levels")]
        [SerializeField] float m_corruptionDistance = 0.1f;
        /// <summary>
        /// Badge count at which VerifyCorruptionStart moves the level from none (-1) to index 0.
        /// </summary>
        [SerializeField] int m_badgesToStartCorruption;
        /// <summary>
        /// Returned instead of a level from the list whenever m_defaultCorruption is set, whatever
        /// m_currentCorruptionLevel holds.
        /// </summary>
        [SerializeField] CorruptionLevelConfig m_normalRoutesCorruptionLevel;
        /// <summary>
        /// Ordered; m_currentCorruptionLevel indexes it and only ever moves up by one step at a
        /// time.
        /// </summary>
        [SerializeField] List<CorruptionLevelConfig> m_corruptionLevels = new List<CorruptionLevelConfig>();
        /// <summary>
        /// Scanned in full on each badge check; the last entry whose BadgeCount is within the badge
        /// amount becomes CorruptedRoutes.
        /// </summary>
        [SerializeField] List<CorruptedRoutesConfig> m_corruptionRoutesLevels = new List<CorruptedRoutesConfig>();

        [Header("Debug")]
        [InfoBox("This will make all routes infected. (Needs to be checked before the game start.)")]
        [SerializeField] bool m_disableSoot;
        /// <summary>
        /// Only read by ForceSoot, together with m_debugBadgeCount as the badge amount.
        /// </summary>
        [SerializeField] bool m_forceSoot;
        [SerializeField] int m_debugBadgeCount = 2;
        /// <summary>
        /// -1 means no corruption has started, which makes CurrentCorruptionLevelConfig null unless
        /// default corruption is on.
        /// </summary>
        int m_currentCorruptionLevel = -1;
        /// <summary>
        /// Saved so Load can restore CorruptedRoutes by index.
        /// </summary>
        int m_currentRouteCorruptionLevel = -1;

        bool m_greatOdemTotemCompleted;
        /// <summary>
        /// Days counted toward the next upgrade; set back to 0 after each upgrade.
        /// </summary>
        int m_daysPassed;
        /// <summary>
        /// Rift cards gathered from every matched route tier, kept without duplicates by
        /// VerifyCorruptedRoutes.
        /// </summary>
        [ReadOnly][SerializeField] List<CardDataConfig> m_sootRifts = new List<CardDataConfig>();
        /// <summary>
        /// Rifts already handed out by GetPossibleSootRift, so each pool entry is returned once
        /// before random repeats begin.
        /// </summary>
        [ReadOnly][SerializeField] List<CardDataConfig> m_alreadySpawnedSootRifts = new List<CardDataConfig>();
        int m_sootTotemCount;
        bool m_defaultCorruption;
        /// <summary>
        /// Set only by UnlockSoot; until then OnAddBadge has no effect.
        /// </summary>
        bool m_unlocked;

        public System.Nullable<CorruptionLevelConfig> CurrentCorruptionLevelConfig
        {
            // For example, with default corruption off and index 2 this returns
            // m_corruptionLevels[2]; with index -1 it returns null. With default corruption on it
            // always has a value, even at index -1.
            get { return !m_defaultCorruption ? (m_currentCorruptionLevel > -1 ? (CorruptionLevelConfig?)m_corruptionLevels[m_currentCorruptionLevel] : null) : m_normalRoutesCorruptionLevel; }
        }
        /// <summary>
        /// Holds the default struct until a tier matches or Load restores it.
        /// </summary>
        public CorruptedRoutesConfig CorruptedRoutes { get; private set; }

        public System.Action<System.Nullable<CorruptionLevelConfig>> OnChangeSootLevel;
        public System.Action<CorruptedRoutesConfig> OnChangeSootRoutes;

        public System.Action OnApplySootRiftPenalty;

        public float CorruptionDistance { get => m_corruptionDistance; }
        public bool GreatOdemTotemCompleted { get => m_greatOdemTotemCompleted; }
        public int SootTotemCount { get => m_sootTotemCount; }

        /// <summary>
        /// Raises OnChangeSootLevel a second time, after VerifyCorruptionStart may already have
        /// raised it with the same value.
        /// </summary>
        public void ForceSoot()
        {
            if (m_forceSoot && !m_disableSoot)
            {
                UnlockSoot(m_debugBadgeCount);
                OnChangeSootLevel?.Invoke(CurrentCorruptionLevelConfig);
            }
        }

        /// <summary>
        /// Ties CalculateCorruptionLevel to GameTime.onStartDay, so the level can rise at most once
        /// per day started.
        /// </summary>
        protected override void CheckManagerSpawned(System.Type p_managerType, Singleton p_class)
        {
            if (p_managerType == typeof(GameTime))
            {
                ((GameTime)p_class).onStartDay += CalculateCorruptionLevel;
            }
            if (p_managerType == typeof(CardCreator))
            {
                ((CardCreator)p_class).onCreateCard += VerifyAddTotem;
            }
        }

        /// <summary>
        /// The level check must run before the route check, because VerifyCorruptedRoutes returns
        /// early while there is no current level.
        /// </summary>
        public void UnlockSoot(int p_badgeAmount)
        {
            m_unlocked = true;
            VerifyCorruptionStart(p_badgeAmount);
            VerifyCorruptedRoutes(p_badgeAmount);
        }

        public void OnAddBadge(int p_badgeAmount)
        {
            VerifyCorruptionStart(p_badgeAmount);
            VerifyCorruptedRoutes(p_badgeAmount);
        }

        /// <summary>
        /// Counts an OdemTotem card only while IsSaveLoading.IS_GAME_LOADED is true, so cards
        /// created while it is false do not add to the count.
        /// </summary>
        void VerifyAddTotem(Card p_card)
        {
            if (p_card.CardBehavior.Tag.HasFlag(CardTag.OdemTotem) && IsSaveLoading.IS_GAME_LOADED)
            {
                AddSootTotem(1);
            }
        }

        /// <summary>
        /// Clamps at zero: a count of 1 given -3 becomes -2, then 0.
        /// </summary>
        public void AddSootTotem(int p_value)
        {
            m_sootTotemCount += p_value;
            if (m_sootTotemCount <= 0)
            {
                m_sootTotemCount = 0;
            }
        }

        public void ResetSootTotemCount()
        {
            m_sootTotemCount = 0;
        }

        /// <summary>
        /// Only moves from "no level" to level 0. If the badges are below the threshold (for
        /// example 2 against 3), the level stays -1 and listeners still receive null.
        /// </summary>
        void VerifyCorruptionStart(int p_badgeAmount)
        {
            if (m_disableSoot || !m_unlocked)
            {
                return;
            }
            if (m_corruptionLevels.Count == 0)
            {
                return;
            }
            if (CurrentCorruptionLevelConfig.HasValue)
            {
                return;
            }
            if (p_badgeAmount >= m_badgesToStartCorruption)
            {
                m_currentCorruptionLevel = 0;
                SootValues.SOOT_LEVEL = m_currentCorruptionLevel;
            }
            OnChangeSootLevel?.Invoke(CurrentCorruptionLevelConfig);
        }

        /// <summary>
        /// Needs a current level. With BadgeCounts 1, 3, 5 and 4 badges, tiers 0 and 1 both match,
        /// CorruptedRoutes ends as tier 1, and the rifts of both tiers join the pool.
        /// </summary>
        void VerifyCorruptedRoutes(int p_badgeAmount)
        {
            if (m_disableSoot || !m_unlocked)
            {
                return;
            }
            if (m_corruptionRoutesLevels.Count == 0)
            {
                return;
            }
            if (!CurrentCorruptionLevelConfig.HasValue)
            {
                return;
            }
            for (int i = 0; i < m_corruptionRoutesLevels.Count; i++)
            {
                if (m_corruptionRoutesLevels[i].BadgeCount <= p_badgeAmount)
                {
                    CorruptedRoutes = m_corruptionRoutesLevels[i];
                    m_currentRouteCorruptionLevel = i;
                    for (int j = 0; j < CorruptedRoutes.PossibleSootRifts.Count; j++)
                    {
                        if (!m_sootRifts.Contains(CorruptedRoutes.PossibleSootRifts[j]))
                        {
                            m_sootRifts.Add(CorruptedRoutes.PossibleSootRifts[j]);
                        }
                    }
                }
            }
            // Raised even when no tier matched, carrying whatever CorruptedRoutes already held.
            OnChangeSootRoutes?.Invoke(CorruptedRoutes);
        }

        /// <summary>
        /// The bool argument is ignored. With DaysToUpgrade 3, the third day started raises the
        /// level and resets the counter.
        /// </summary>
        void CalculateCorruptionLevel(bool a)
        {
            if (m_disableSoot || !m_unlocked)
            {
                return;
            }
            if (!CurrentCorruptionLevelConfig.HasValue)
            {
                return;
            }
            if (m_currentCorruptionLevel == m_corruptionLevels.Count - 1) //El ultimo nivel
            {
                return;
            }

            m_daysPassed++;
            // Compares against the DaysToUpgrade of the level being left, not the next one.
            if (m_daysPassed >= CurrentCorruptionLevelConfig.Value.DaysToUpgrade)
            {
                m_currentCorruptionLevel++;
                m_daysPassed = 0;
                SootValues.SOOT_LEVEL = m_currentCorruptionLevel;
                OnChangeSootLevel?.Invoke(CurrentCorruptionLevelConfig);
            }
        }

        /// <summary>
        /// Refills the guaranteed counters from the active config, or zeroes them when there is
        /// none.
        /// </summary>
        void ResetGuaranteed()
        {
            if (!CurrentCorruptionLevelConfig.HasValue)
            {
                m_guaranteedCards = 0;
                m_guaranteedTallGrass = 0;
                return;
            }
            m_guaranteedCards = CurrentCorruptionLevelConfig.Value.CardsCorruptedGuaranteed;
            m_guaranteedTallGrass = CurrentCorruptionLevelConfig.Value.TallGrassesCorruptedGuaranteed;
        }

        /// <summary>
        /// Guaranteed counters are consumed here, so every call for a tall grass or plain card that
        /// passes the early checks uses up a guarantee before any roll is compared.
        /// </summary>
        public bool GetIsCardCorrupted(CardDataConfig p_config)
        {
            if (!CurrentCorruptionLevelConfig.HasValue)
            {
                return false;
            }
            if (!IsExploring.CORRUPTED)
            {
                return false;
            }
            // The card's whole Tag must lie inside the level's mask; a card with any bit outside
            // it is never corrupted, while a Tag of zero always passes HasFlag.
            if (!CurrentCorruptionLevelConfig.Value.CardsTagToCorrupt.HasFlag(p_config.Tag))
            {
                return false;
            }
            // One roll in [0, 1] is drawn for every card that passes the checks; with a chance of
            // 0.25, a roll of 0.2 corrupts the card and 0.3 does not.
            float range = Random.Range(0f, 1f);

            // Tall grass is checked first, so a tall grass card that also carries the Trainer tag
            // follows the tall grass rules.
            if (p_config.IsTallGrass)
            {
                if (m_guaranteedTallGrass > 0)
                {
                    m_guaranteedTallGrass--;
                    return true;
                }
                return CurrentCorruptionLevelConfig.Value.TallGrassesCorruptionChance >= range;
            }
            else if (p_config.Tag.HasFlag(CardTag.Trainer))
            {
                return CurrentCorruptionLevelConfig.Value.TrainersCorruptionChance >= range;
            }
            else
            {
                if (m_guaranteedCards > 0)
                {
                    m_guaranteedCards--;
                    return true;
                }
                return CurrentCorruptionLevelConfig.Value.CardsCorruptionChance >= range;
            }
        }

        /// <summary>
        /// Flags are set before ResetGuaranteed so the refill reads the config that matches the new
        /// rift state. StopAllCoroutines ends any running penalty loop, so leaving a rift just
        /// stops it.
        /// </summary>
        public void SetSootRift(bool p_isInsideSootRift, RouteDataConfig p_sootRift = null)
        {
            m_defaultCorruption = p_isInsideSootRift && p_sootRift != null && p_sootRift.m_useDefaultRoutesCorruptionLevel;
            IsExploring.SOOT_RIFT = p_isInsideSootRift;
            IsExploring.SOOT_RIFT_DEFAULT = m_defaultCorruption;
            ResetGuaranteed();
            StopAllCoroutines();
            if (p_isInsideSootRift)
            {
                IsPauseEnabled.FORCE_RETURN_TO_HUB = false;
                StartCoroutine(ApplySootRiftPenalty(p_sootRift));
            }
        }

        /// <summary>
        /// Fields shared by the penalty coroutine; l_time is not cleared by StopAllCoroutines, so
        /// elapsed time carries into the next loop.
        /// </summary>
        List<Fighter> l_tempFighters = new List<Fighter>();
        List<Fighter> l_tempFightersCache = new List<Fighter>();
        float l_time;
        IEnumerator ApplySootRiftPenalty(RouteDataConfig p_sootRift)
        {
            while (true)
            {
                // Checked each cycle; a route without a rift effect ends the coroutine.
                if (p_sootRift?.m_sootRiftEffect == null)
                {
                    yield break;
                }
                // Adds GameTime.DeltaTime once per frame; with an interval of 2, the effect
                // applies on the frame the total first reaches 2.
                while (l_time < p_sootRift.m_sootRiftEffect.statusEffect.interval)
                {
                    l_time += GameTime.DeltaTime;
                    yield return null;
                }
                l_time = 0f;

                l_tempFighters = CardsInBoardManager.Instance.GetTeamFightersInBoard(true);
                // Copies the fighters first, so the loop walks a snapshot even if the returned
                // list changes while effects are applied.
                l_tempFightersCache.Clear();

                for (int i = 0; i < l_tempFighters.Count; i++)
                {
                    l_tempFightersCache.Add(l_tempFighters[i]);
                }
                for (int i = 0; i < l_tempFightersCache.Count; i++)
                {
                    // Every fighter gets the effect with its configured value and duration, but
                    // only fighters currently fighting play the VFX.
                    l_tempFightersCache[i].StatusEffectBehaviour.AddStatusEffect(p_sootRift.m_sootRiftEffect.statusEffect, p_sootRift.m_sootRiftEffect.statusEffect.value, p_sootRift.m_sootRiftEffect.statusEffect.effectDuration);
                    if (l_tempFightersCache[i].IsFighting)
                    {
                        l_tempFightersCache[i].CombatGraphics.PlaySootRiftVFX();
                    }
                }
                // Raised once per application pass, after all fighters are handled.
                OnApplySootRiftPenalty?.Invoke();
            }
        }

        List<Card> l_cards;
        int l_count;

        /// <summary>
        /// Counts board cards from the Solbevio tag query whose config Element includes the Soot
        /// flag.
        /// </summary>
        public int PureSootCreaturesOnBoard()
        {
            l_count = 0;
            l_cards = CardsInBoardManager.Instance.GetCards(CardTag.Solbevio, true);

            for (int i = 0; i < l_cards.Count; i++)
            {
                if (l_cards[i].CardBehavior.Config.Element.HasFlag(Element.Soot))
                {
                    l_count++;
                }
            }

            return l_count;
        }

        public void SetOdemTotemCompleted()
        {
            m_greatOdemTotemCompleted = true;
        }

        /// <summary>
        /// With pool A, B it returns A, then B, then random picks with repeats; the integer
        /// Random.Range excludes Count, so the index stays in bounds.
        /// </summary>
        public CardDataConfig GetPossibleSootRift()
        {
            if (!CurrentCorruptionLevelConfig.HasValue)
            {
                return null;
            }
            if (m_sootRifts == null || m_sootRifts.Count == 0)
            {
                return null;
            }

            for (int i = 0; i < m_sootRifts.Count; i++)
            {
                if (!m_alreadySpawnedSootRifts.Contains(m_sootRifts[i]))
                {
                    m_alreadySpawnedSootRifts.Add(m_sootRifts[i]);
                    return m_sootRifts[i];
                }
            }
            return m_sootRifts[Random.Range(0, m_sootRifts.Count)];
        }

        int m_guaranteedTallGrass = 0;
        int m_guaranteedCards = 0;

        public int LoadOrder => 0;

        /// <summary>
        /// Keys here must match those read in Load; the IsExploring static flags are persisted
        /// alongside this manager's fields.
        /// </summary>
        public void Save()
        {
            Singleton<SaveHandlerManager>.Instance.Save("UNLOCKED", m_unlocked);
            Singleton<SaveHandlerManager>.Instance.Save("GREAT_ODEM_TOTEM_COMPLETED", m_greatOdemTotemCompleted);
            Singleton<SaveHandlerManager>.Instance.Save("SOOT_DAYS_PASSED", m_daysPassed);
            Singleton<SaveHandlerManager>.Instance.Save("CURRENT_CORRUPTION_LEVEL", m_currentCorruptionLevel);
            Singleton<SaveHandlerManager>.Instance.Save("CURRENT_ROUTE_CORRUPTION_LEVEL", m_currentRouteCorruptionLevel);
            Singleton<SaveHandlerManager>.Instance.Save("PURIFICATION_STARTED", IsExploring.PURIFICATION_STARTED);
            Singleton<SaveHandlerManager>.Instance.Save("SOOT_RIFT", IsExploring.SOOT_RIFT);
            Singleton<SaveHandlerManager>.Instance.Save("SOOT_RIFT_DEFAULT", IsExploring.SOOT_RIFT_DEFAULT);
            Singleton<SaveHandlerManager>.Instance.Save("CORRUPTED", IsExploring.CORRUPTED);
            Singleton<SaveHandlerManager>.Instance.Save("GUARANTEED_TALL_GRASS", m_guaranteedTallGrass);
            Singleton<SaveHandlerManager>.Instance.Save("GUARANTEED_CARDS", m_guaranteedCards);
            Singleton<SaveHandlerManager>.Instance.Save("SOOT_TOTEM_COUNT", m_sootTotemCount);
            Singleton<SaveHandlerManager>.Instance.Save("ALL_RIFTS", m_sootRifts);
            Singleton<SaveHandlerManager>.Instance.Save("SPAWNED_RIFTS", m_alreadySpawnedSootRifts);
        }

        /// <summary>
        /// Loaded indices are used directly, so the saved route index must fit the current
        /// m_corruptionRoutesLevels.
        /// </summary>
        public IEnumerator Load()
        {
            Singleton<SaveHandlerManager>.Instance.Load("UNLOCKED", ref m_unlocked);
            Singleton<SaveHandlerManager>.Instance.Load("GREAT_ODEM_TOTEM_COMPLETED", ref m_greatOdemTotemCompleted);
            Singleton<SaveHandlerManager>.Instance.Load("SOOT_DAYS_PASSED", ref m_daysPassed);
            Singleton<SaveHandlerManager>.Instance.Load("CURRENT_CORRUPTION_LEVEL", ref m_currentCorruptionLevel);
            Singleton<SaveHandlerManager>.Instance.Load("CURRENT_ROUTE_CORRUPTION_LEVEL", ref m_currentRouteCorruptionLevel);
            Singleton<SaveHandlerManager>.Instance.Load("PURIFICATION_STARTED", ref IsExploring.PURIFICATION_STARTED);
            Singleton<SaveHandlerManager>.Instance.Load("SOOT_RIFT", ref IsExploring.SOOT_RIFT);
            Singleton<SaveHandlerManager>.Instance.Load("SOOT_RIFT_DEFAULT", ref IsExploring.SOOT_RIFT_DEFAULT);
            Singleton<SaveHandlerManager>.Instance.Load("CORRUPTED", ref IsExploring.CORRUPTED);
            Singleton<SaveHandlerManager>.Instance.Load("GUARANTEED_TALL_GRASS", ref m_guaranteedTallGrass);
            Singleton<SaveHandlerManager>.Instance.Load("GUARANTEED_CARDS", ref m_guaranteedCards);
            Singleton<SaveHandlerManager>.Instance.Load("SOOT_TOTEM_COUNT", ref m_sootTotemCount);
            Singleton<SaveHandlerManager>.Instance.Load("ALL_RIFTS", ref m_sootRifts);
            Singleton<SaveHandlerManager>.Instance.Load("SPAWNED_RIFTS", ref m_alreadySpawnedSootRifts);

            SootValues.SOOT_LEVEL = m_currentCorruptionLevel;
            if (m_currentRouteCorruptionLevel > -1)
            {
                CorruptedRoutes = m_corruptionRoutesLevels[m_currentRouteCorruptionLevel];
            }

            // Hands the penalty restart to SaveHandlerManager.AddActionBetweenLoadOrders instead
            // of starting the coroutine here.
            Singleton<SaveHandlerManager>.Instance.AddActionBetweenLoadOrders(4, StartPenaltyOnLoad);

            // Rebuilds an empty pool from tiers 0 through the current route index: index 1 adds
            // tiers 0 and 1, and index -1 adds nothing.
            if (m_sootRifts.Count == 0)
            {
                for (int i = 0; i < m_corruptionRoutesLevels.Count; i++)
                {
                    if (i > m_currentRouteCorruptionLevel)
                    {
                        break;
                    }

                    m_sootRifts.AddRange(m_corruptionRoutesLevels[i].PossibleSootRifts);
                }
            }

            yield return null;
        }

        /// <summary>
        /// Restarts the penalty only when the current board's route uses the Soot walls theme; that
        /// route is passed in as the rift.
        /// </summary>
        void StartPenaltyOnLoad()
        {
            if (Board.Current?.routeDataConfig != null && Board.Current.routeDataConfig.wallsTheme == Environment.Soot)
            {
                StartCoroutine(ApplySootRiftPenalty(Board.Current.routeDataConfig));
            }
        }

        /// <summary>
        /// Pairs a tag mask with a TimeToDestroy value; each corruption level lists these in
        /// CardsTagToDestroy.
        /// </summary>
        [System.Serializable]
        public struct CardsToDestroy
        {
            public CardTag CardsTag;
            public float TimeToDestroy;
        }

        /// <summary>
        /// Chances are compared against a roll in [0, 1]. The guaranteed counts are copied into the
        /// running counters each time SetSootRift is called.
        /// </summary>
        [System.Serializable]
        public struct CorruptionLevelConfig
        {
            public int DaysToUpgrade;
            public CardTag CardsTagToCorrupt;
            [Range(0f, 1f)]
            public float CardsCorruptionChance;
            public int CardsCorruptedGuaranteed;
            [Range(0f, 1f)]
            public float TallGrassesCorruptionChance;
            public int TallGrassesCorruptedGuaranteed;
            [Range(0f, 1f)]
            public float TrainersCorruptionChance;
            public List<CardsToDestroy> CardsTagToDestroy;
            public List<CardDataConfig> CardsToDestroyException;
        }

        /// <summary>
        /// BadgeCount is the tier's threshold, and PossibleSootRifts feeds the rift pool once the
        /// tier matches.
        /// </summary>
        [System.Serializable]
        public struct CorruptedRoutesConfig
        {
            public int BadgeCount;
            public int RouteCountToCorrupt;
            public int DayIntervalToCorrupt;
            public List<RouteDataConfig> PossibleRoutesToCorrupt;
            public List<CardDataConfig> PossibleSootRifts;
        }
    }
}
