/*
 * Drives the soot state of one card. SetConfig or Load records the corrupted and purified flags,
 * and SetCorruption applies them, deferring to OnEnable when the object is inactive or the card
 * has no graphics. A clean card tagged SootSpawner runs a coroutine that keeps creating results of
 * its first matching recipe. A corrupted card either counts down its tall-grass uses or registers
 * a destruction timer with SootDestructionCooldownManager, which feeds progress back through
 * UpdateProgress and finishes with EndCooldown. Corrupted cards with a fighter also spread
 * corruption to nearby draggable cards.
 */
using FMODUnity;
using Solbevio.GameMechanics;
using Solbevio.Save;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.Cards
{
    public class CardSootBehavior : MonoBehaviour
    {
        private Card m_card;
        private bool m_corrupted; public bool Corrupted { get { return m_corrupted; } }
        private bool m_purified; public bool Purified { get { return m_purified; } }

        private LayerMask m_layerMask;
        /// <summary>
        /// Remaining tall-grass actions, seeded from the config's Uses in SetConfig and decremented
        /// once per completed interval by TallGrassTimer.
        /// </summary>
        private int m_actionsCount;

        private Coroutine m_sootSpawner;
        private Coroutine m_tallGrass;

        [Header("Components")]
        [SerializeField] private GameObject m_sootTimerGO;
        [SerializeField] private SpriteRenderer m_sootTimerFill;

        private bool m_setOnEnable; //If we call SetCorruption while this gameobject is disabled, we need to reset its visuals OnEnable
        /// <summary>
        /// Written by UpdateProgress as total time minus progress; e.g. a total of 30 and progress
        /// of 12 gives 18.
        /// </summary>
        public FloatReference RemainingSootTime = new FloatReference();
        /// <summary>
        /// Length of the current countdown: the tag's TimeToDestroy for destruction, or
        /// taskInterval times uses for tall grass; UpdateProgress divides by it to get the fill.
        /// </summary>
        private float m_totalTime;
        /// <summary>
        /// Elapsed time shared by whichever coroutine runs; it is saved and loaded as _TIME and
        /// handed to the cooldown manager as starting progress, so a restored destruction timer
        /// resumes where it was.
        /// </summary>
        private float m_coroutinesTimer;

        /// <summary>
        /// Scratch fields used in place of locals; SootSpawner, TallGrassTimer and
        /// DoTallGrassActions all write l_recipe and the tuples, so a value only holds until the
        /// next write.
        /// </summary>
        private Collider2D[] l_colliders;
        private Draggable l_draggable;
        private Card l_card;
        private RecipeConfig l_recipe;
        private (CardDataConfig, bool, int) l_cardConfig;
        private (CardDataConfig, bool, int) l_cardConfig1;
        private (CardDataConfig, bool, int) l_reward;

        private void Start()
        {
            // Only colliders on the CardDrag layer are considered when searching for cards to
            // infect.
            m_layerMask = LayerMask.GetMask("CardDrag");
        }

        private void OnEnable()
        {
            if (m_setOnEnable)
            {
                // The flag is cleared before the call so it stays set only if SetCorruption has to
                // defer again.
                m_setOnEnable = false;
                SetCorruption(m_corrupted, m_purified);
            }
        }

        public void SetConfig(Card p_card, bool p_corrupted, bool p_purified)
        {
            m_card = p_card;
            // Tall grass later spends these uses, one per recipe interval.
            m_actionsCount = m_card.CardBehavior.Config.Uses;

            SetCorruption(p_corrupted, p_purified);
        }

        private void SetCorruption(bool p_corrupted, bool p_purified)
        {
            m_corrupted = p_corrupted;
            m_purified = p_purified;

            // Coroutines need an active object and the visuals need the card's graphics, so the
            // flags are kept and replayed from OnEnable.
            if (!gameObject.activeInHierarchy || m_card?.Graphics == null)
            {
                m_setOnEnable = true;
                return;
            }

            m_card.Graphics.SetSoot(m_corrupted, m_card.Element);
            // The timer display starts hidden and is shown again below only for cards that get a
            // countdown.
            m_sootTimerGO.SetActive(false);

            if (!m_corrupted)
            {
                // A card that is no longer corrupted loses any pending destruction timer.
                SootDestructionCooldownManager.Instance.RemoveCooldownByBehavior(this);
                if (!p_corrupted && m_card.CardBehavior.Tag.HasFlag(CardTag.SootSpawner))
                {
                    // The spawner is restarted rather than stacked, so each card runs one spawner
                    // coroutine.
                    if (m_sootSpawner != null)
                    {
                        StopCoroutine(m_sootSpawner);
                    }
                    m_sootSpawner = StartCoroutine(SootSpawner());
                }
                else
                {
                    // Clean cards that do not spawn soot stop every coroutine, including
                    // tall-grass and infection loops.
                    StopAllCoroutines();
                }
                return;
            }

            // Without an active corruption level no countdown starts.
            if (SootManager.Instance.CurrentCorruptionLevelConfig != null)
            {
                // Tall grass is checked before the tag-based destruction rule and bypasses it.
                if (m_card.CardBehavior.Config.IsTallGrass)
                {
                    m_sootTimerGO.SetActive(true);
                    if (m_tallGrass != null)
                    {
                        StopCoroutine(m_tallGrass);
                    }
                    m_tallGrass = StartCoroutine(TallGrassTimer());
                }
                else if (VerifyDestroyCard(m_card.CardBehavior, out float l_destroyTime))
                {
                    // Passing m_coroutinesTimer as the start progress lets a loaded timer
                    // continue; e.g. a TimeToDestroy of 30 with 12 saved leaves 18 seconds.
                    m_totalTime = l_destroyTime;
                    m_sootTimerGO.SetActive(true);
                    SootDestructionCooldownManager.Instance.AddDestructionCooldown(this, m_totalTime, m_coroutinesTimer);
                }
            }

            // Only cards with a fighter spread corruption; the loop ends once m_corrupted turns
            // false.
            if (m_card.Fighter != null)
            {
                StartCoroutine(TryToInfectOthers());
            }
        }

        /// <summary>
        /// Returns true and the time of the first CardsTagToDestroy entry whose flags contain all
        /// of the card's tags, unless the card's config is in the exception list; otherwise it
        /// returns false with a time of zero.
        /// </summary>
        public bool VerifyDestroyCard(CardBehavior p_card, out float p_time)
        {
            p_time = 0;

            if (p_card?.Config == null)
                return false;

            if (SootManager.Instance.CurrentCorruptionLevelConfig == null)
                return false;

            if (SootManager.Instance.CurrentCorruptionLevelConfig.Value.CardsToDestroyException.Contains(p_card.Config))
                return false;

            // Entry order decides the time when several entries match.
            for (int l_tagIndex = 0; l_tagIndex < SootManager.Instance.CurrentCorruptionLevelConfig.Value.CardsTagToDestroy.Count; l_tagIndex++)
            {
                if (SootManager.Instance.CurrentCorruptionLevelConfig.Value.CardsTagToDestroy[l_tagIndex].CardsTag.HasFlag(p_card.Tag))
                {
                    p_time = SootManager.Instance.CurrentCorruptionLevelConfig.Value.CardsTagToDestroy[l_tagIndex].TimeToDestroy;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Called every frame by the cooldown manager or TallGrassTimer; the shader's _Fill is
        /// progress over total, e.g. 12 of 30 gives 0.4.
        /// </summary>
        public void UpdateProgress(float p_progress)
        {
            m_coroutinesTimer = p_progress;
            RemainingSootTime.value = m_totalTime - m_coroutinesTimer;
            m_sootTimerFill.material.SetFloat("_Fill", m_coroutinesTimer / m_totalTime);
        }

        /// <summary>
        /// Run by the cooldown manager when the destruction timer elapses.
        /// </summary>
        public void EndCooldown()
        {
            m_card.Despawn(null, true);
        }

        /// <summary>
        /// Scans every backpack slot's card list for this card's GameObject; the cooldown manager
        /// pauses the timer while this is true.
        /// </summary>
        public bool IsInBackpack()
        {
            var l_gameObject = m_card.gameObject;
            for (int i = 0; i < UIManager.Instance.BackPackSlots.Count; i++)
            {
                for (int j = 0; j < UIManager.Instance.BackPackSlots[i].CardsGOs.Count; j++)
                {
                    if (UIManager.Instance.BackPackSlots[i].CardsGOs[j].Item2 == l_gameObject)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Runs one recipe interval per remaining use, grants a reward through DoTallGrassActions
        /// after each, and despawns the card when the uses run out. The reported progress is the
        /// time of finished uses plus the current interval, so the fill spans all uses: with an
        /// interval of 5 and 3 uses the total is 15, and 2 seconds into the second use it reports
        /// 7, a fill of 7/15.
        /// </summary>
        private IEnumerator TallGrassTimer()
        {
            l_recipe = CardTaskManager.Instance.FindFirstRecipeWithCard(m_card.CardBehavior.Config);
            m_totalTime = l_recipe.taskInterval * m_actionsCount;
            int l_uses = m_actionsCount;
            while (m_actionsCount > 0)
            {
                float l_doneTime = l_recipe.taskInterval * (l_uses - m_actionsCount);
                while (m_coroutinesTimer < l_recipe.taskInterval)
                {
                    m_coroutinesTimer += GameTime.DeltaTime;
                    UpdateProgress(l_doneTime + m_coroutinesTimer);
                    // UpdateProgress overwrites m_coroutinesTimer with the overall progress, so
                    // l_doneTime is subtracted to bring it back to time within this interval.
                    m_coroutinesTimer -= l_doneTime;
                    yield return null;
                }
                m_coroutinesTimer = 0;
                DoTallGrassActions();
                m_actionsCount--;
            }

            m_card.Despawn(null, true);
        }

        /// <summary>
        /// Loops forever: it waits for purification to start, accumulates one recipe interval, and
        /// then creates a random recipe result at the card's position, passing on this card's
        /// rarity and foil state.
        /// </summary>
        private IEnumerator SootSpawner()
        {
            l_recipe = CardTaskManager.Instance.FindFirstRecipeWithCard(m_card.CardBehavior.Config);
            while (true)
            {
                while (!IsExploring.PURIFICATION_STARTED)
                    yield return null;

                while (m_coroutinesTimer < l_recipe.taskInterval)
                {
                    // The timer does not advance while the limit is reached, so spawning resumes
                    // only after creatures leave the board.
                    if (ReachedPureSootCreaturesLimit(l_recipe.maxRecipeItemsOnBoard))
                    {
                        yield return null;
                        continue;
                    }

                    m_coroutinesTimer += GameTime.DeltaTime;
                    yield return null;
                }

                m_coroutinesTimer = 0;
                if (l_recipe != null) //Recipe existence check
                {
                    l_cardConfig = RandomCard.RandomizeAmong(l_recipe.Results);

                    CardCreator.Instance.CreateInNextFrame(l_cardConfig.Item1, l_cardConfig.Item2, m_card.transform.position, 0f, 2f,
                        m_card.Rarity == CardRarity.FOIL, m_card.Rarity, true, default, null, p_level: l_cardConfig.Item3);
                }

                yield return null;
            }
        }

        /// <summary>
        /// True once the board holds at least p_limit pure soot creatures; e.g. a limit of 3 with 3
        /// on board returns true.
        /// </summary>
        private bool ReachedPureSootCreaturesLimit(int p_limit)
        {
            return p_limit <= SootManager.Instance.PureSootCreaturesOnBoard();
        }

        /// <summary>
        /// While the card is corrupted, every 0.1 seconds it finds CardDrag colliders within
        /// CorruptionDistance and corrupts each eligible card, yielding a frame after each
        /// infection.
        /// </summary>
        private IEnumerator TryToInfectOthers()
        {
            while (m_corrupted)
            {
                l_colliders = Physics2D.OverlapCircleAll(transform.position, SootManager.Instance.CorruptionDistance, m_layerMask);
                for (int l_index = 0; l_index < l_colliders.Length; l_index++)
                {
                    l_draggable = l_colliders[l_index].GetComponent<Draggable>();
                    l_card = l_draggable?.Card;
                    if (CanBeCorrupted(l_draggable, l_card))
                    {
                        l_card?.SetCorrupted();

                        yield return null;
                    }
                }
                yield return new WaitForSeconds(0.1f);
            }
            yield return null;
        }

        /// <summary>
        /// Rejects a missing draggable, the one the player is holding, missing or inactive cards,
        /// cards already corrupted, and all cards when no corruption level is active or when their
        /// tags are not all within CardsTagToCorrupt.
        /// </summary>
        private bool CanBeCorrupted(Draggable draggable, Card p_card)
        {
            if (draggable == null)
            {
                return false;
            }

            if (DraggableManager.Instance.HeldDraggable == draggable)
            {
                return false;
            }

            if(p_card == null)
            {
                return false;
            }

            if(p_card.CardBehavior == null)
            {
                return false;
            }

            if(!p_card.gameObject.activeInHierarchy)
            {
                return false;
            }

            if(p_card.Corrupted)
            {
                return false;
            }

            if (SootManager.Instance.CurrentCorruptionLevelConfig == null)
            {
                return false;
            }

            if (!SootManager.Instance.CurrentCorruptionLevelConfig.Value.CardsTagToCorrupt.HasFlag(l_card.CardBehavior.Tag))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Picks the reward for one tall-grass use: one candidate from Results and one from the day
        /// or night list for the current cycle. A coin flip chooses when both exist, the only one
        /// is used when just one exists, and the card despawns with no reward when neither does or
        /// the recipe is missing.
        /// </summary>
        private void DoTallGrassActions()
        {
            if (m_card.CardBehavior.Config.IsTallGrass)
            {
                l_recipe = CardTaskManager.Instance.FindFirstRecipeWithCard(m_card.CardBehavior.Config);

                if (l_recipe == null)
                {
                    m_card.Despawn(null, true);
                    return;
                }

                // Clearing the names keeps a pick from an earlier call from counting as a fresh
                // candidate.
                l_cardConfig.Item1 = null;
                l_cardConfig1.Item1 = null;

                if (l_recipe.Results != null && l_recipe.Results.Length > 0)
                {
                    l_cardConfig = RandomCard.RandomizeAmong(l_recipe.Results);
                }

                if (DayNightCycle.Instance.CurrentDayNightCycle.Equals(DayNightCycleState.Day))
                {
                    if (l_recipe.possibleResultsDuringDay != null && l_recipe.possibleResultsDuringDay.Length > 0)
                    {
                        l_cardConfig1 = RandomCard.RandomizeAmong(l_recipe.possibleResultsDuringDay);
                    }
                }
                else
                {
                    if (l_recipe.possibleResultsDuringNight != null && l_recipe.possibleResultsDuringNight.Length > 0)
                    {
                        l_cardConfig1 = RandomCard.RandomizeAmong(l_recipe.possibleResultsDuringNight);
                    }
                }

                l_reward = (null, false, int.MinValue);
                if (l_cardConfig.Item1 == null && l_cardConfig1.Item1 == null)
                {
                    m_card.Despawn(null, true);
                    return;
                }
                if (l_cardConfig.Item1 != null && l_cardConfig1.Item1 != null)
                {
                    // Rolls above 0.5 take the day/night candidate; all others take the Results
                    // one.
                    l_reward = UnityEngine.Random.Range(0f, 1f) > 0.5f ? l_cardConfig1 : l_cardConfig;
                }
                else
                {
                    if (l_cardConfig.Item1 == null)
                    {
                        l_reward = l_cardConfig1;
                    }
                    if (l_cardConfig1.Item1 == null)
                    {
                        l_reward = l_cardConfig;
                    }
                }
                CardCreator.Instance.CreateInNextFrame(l_reward.Item1, l_reward.Item2, m_card.transform.position, 0f, 2f,
                    m_card.Rarity == CardRarity.FOIL, m_card.Rarity, true, default, null, p_level: l_reward.Item3);
            }
        }

        /// <summary>
        /// Returns the component to a blank state for reuse: it stops coroutines, cancels any
        /// destruction timer, and clears the card, flags and fill; m_actionsCount is seeded again
        /// by SetConfig.
        /// </summary>
        public void ResetInstance()
        {
            StopAllCoroutines();
            SootDestructionCooldownManager.Instance.RemoveCooldownByBehavior(this);
            m_coroutinesTimer = 0;
            m_card = null;
            m_corrupted = false;
            m_purified = false;
            m_setOnEnable = false;

            m_sootTimerGO.SetActive(false);
            m_sootTimerFill.material.SetFloat("_Fill", 0);
        }

        #region Save and Load
        /// <summary>
        /// Keys are the index with a suffix, e.g. an index "A" gives "A_CORRUPTED", "A_PURIFIED"
        /// and "A_TIME".
        /// </summary>
        public void Save(string p_index)
        {
            SaveHandlerManager.Instance.Save(p_index + "_CORRUPTED", m_corrupted);
            SaveHandlerManager.Instance.Save(p_index + "_PURIFIED", m_purified);

            SaveHandlerManager.Instance.Save(p_index + "_TIME", m_coroutinesTimer);

        }

        /// <summary>
        /// Reads the same keys back and reapplies the state; if the card or its graphics are not
        /// set yet, SetCorruption defers to the next OnEnable.
        /// </summary>
        public void Load(string p_index)
        {
            SaveHandlerManager.Instance.Load(p_index + "_CORRUPTED", ref m_corrupted);
            SaveHandlerManager.Instance.Load(p_index + "_PURIFIED", ref m_purified);
            SaveHandlerManager.Instance.Load(p_index + "_TIME", ref m_coroutinesTimer);
            SetCorruption(m_corrupted, m_purified);
        }
        #endregion
    }
}
