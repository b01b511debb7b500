/*
 * Keeps a registry of every card and pack placed on any board, each entry noting the board it sits
 * on, and answers queries against it such as by tag, config, range, owner, nearest card and
 * directional neighbour. Cards and packs enter the registry through CardCreator events, and a card
 * leaves when its own despawn event fires. While a card is registered, its fighter's events are
 * relayed through the public actions, mostly only for player-owned fighters. Defeating the final
 * boss starts the end-game dialogue, and OnGameEnded fires when that dialogue ends. Most queries
 * fill and return one shared list field, so each result is only valid until the next query that
 * clears the same list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using Solbevio.Boards;
using Solbevio.Combat;
using Solbevio.Data;
using Solbevio.GameMechanics;
using Solbevio.Localization;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.Events;

namespace Solbevio.Cards
{
    /// <summary>
    /// Runs as a singleton, and its registry is a list of CardInBoard and PackInBoard entries.
    /// Board.Current decides what the "current board only" filters keep.
    /// </summary>
    public class CardsInBoardManager : Singleton<CardsInBoardManager>
    {
        /// <summary>
        /// The final boss config is compared against each defeated wild fighter's config. The egg
        /// config and spawn position are used to create a card when that boss falls.
        /// </summary>
        [Header("End game")][SerializeField] private CardDataConfig m_finalBossConfig;
        [SerializeField] private DialogConfig m_endGameDialogue;
        [SerializeField] private CardDataConfig m_eggCardToSpawn;
        [SerializeField] private Vector3 m_eggSpawnPosition;
        public System.Action<Fighter> OnStackaAppear = null;
        public System.Action<Fighter> OnUnlockAbility = null;
        public System.Action<Fighter> OnCombatStart = null;
        public System.Action<Fighter> OnEvolve = null;
        public System.Action<Fighter> OnCaptured = null;
        public System.Action<Fighter> OnLevelCapReached = null;
        public System.Action<Card> OnDefeatOpponent = null;
        public System.Action<Fighter> OnWildSolbevioDefeated = null;
        public System.Action<Fighter> OnSolbevioDefeated = null;
        public System.Action<Fighter> OnLoseBattle = null;
        public System.Action<Fighter, int> OnLevelUp = null;
        public System.Action<Fighter> OnAddStatusEffect = null;
        public System.Action OnGameEnded = null;

        /// <summary>
        /// Registry of cards with the board they are on now and the board they were registered
        /// from. It is appended by RegisterCreatedCard and UpdateBoardForCard, removed from by
        /// UnregisterCard, and pruned of entries with no CardBehavior by the tag and config
        /// queries.
        /// </summary>
        [SerializeField][ReadOnly] private List<CardInBoard> m_cardsInBoard = new List<CardInBoard>();
        /// <summary>
        /// Registry of packs with the board they were created on. A pack appears at most once
        /// because RegisterCreatedPack updates an existing entry instead of adding a second one.
        /// </summary>
        [SerializeField][ReadOnly] private List<PackInBoard> m_packsInBoard = new List<PackInBoard>();
        private Tent m_tent = null;
        /// <summary>
        /// The l_ fields are reused result buffers, so queries allocate no new list. A caller that
        /// needs to keep a result across another query must copy it first.
        /// </summary>
        private Card l_filteredCard = null;
        /// <summary>
        /// Shared by most card queries. Each of them clears it first, so any list returned earlier
        /// is emptied and refilled by the next such call.
        /// </summary>
        private List<Card> l_filteredCardsInBoard = new List<Card>();
        private List<CardBehavior> l_tempCardBehaviors = new List<CardBehavior>();
        private List<Card> l_tempCards = new List<Card>();
        private List<Fighter> l_tempFightersInRange = new List<Fighter>();
        private List<Card> l_cardsToSearch = new List<Card>();
        private CardInBoard l_inBoard = null;
        private CardInBoard l_cardInBoard = null;
        private List<Card> l_cardsToDeactivate = new List<Card>();
        [SerializeField] private CardsToKeepOnBattleCatalogueConfig m_cardsToKeepOnBattleCatalogueConfig;
        private List<Card> l_badges = new List<Card>();
        /// <summary>
        /// Holds a reference to l_filteredCardsInBoard, as returned by GetCards(true), and not a
        /// copy.
        /// </summary>
        private List<Card> l_cardsInCurrentBoard = null;
        private List<Pack> l_packsToGet = new List<Pack>();
        public int CurrentSolbevioAmountForProfessorMission { get; set; }

        /// <summary>
        /// CardCreator.Instance is read here without a null check, so it must already exist when
        /// this component is enabled. The LocalizationManager subscription is made in
        /// CheckManagerSpawned instead.
        /// </summary>
        private void OnEnable()
        {
            Trainer.onTrainerDefeated += TrainerDefeated;
            CardCreator.Instance.OnStackaCreated += OnStackaCreated;
            CardCreator.Instance.OnCreatePack += RegisterCreatedPack;
            CardCreator.Instance.OnDespawnPack += UnregisterPack;
            CardCreator.Instance.onAddCardToBoard += RegisterCreatedCard;
        }

        /// <summary>
        /// Checks both singletons for null because they may already be destroyed when this
        /// component is disabled, for example during teardown.
        /// </summary>
        private void OnDisable()
        {
            Trainer.onTrainerDefeated -= TrainerDefeated;
            if (CardCreator.Instance != null)
            {
                CardCreator.Instance.OnStackaCreated -= OnStackaCreated;
                CardCreator.Instance.OnCreatePack -= RegisterCreatedPack;
                CardCreator.Instance.OnDespawnPack -= UnregisterPack;
                CardCreator.Instance.onAddCardToBoard -= RegisterCreatedCard;
            }
            if (LocalizationManager.Instance != null)
            {
                LocalizationManager.Instance.OnLanguageChanged -= LanguageChanged;
            }
        }
        /// <summary>
        /// Called with the type and instance of a manager that has spawned. Only the
        /// LocalizationManager gets a subscription here, and OnDisable removes it.
        /// </summary>
        protected override void CheckManagerSpawned(Type p_managerType, Singleton p_class)
        {
            base.CheckManagerSpawned(p_managerType, p_class);
            if (p_managerType == typeof(LocalizationManager))
            {
                ((LocalizationManager)p_class).OnLanguageChanged += LanguageChanged;
            }
        }
        
        public void SetTent(Tent p_tent)
        {
            m_tent = p_tent;
        }

        public Tent GetTent()
        {
            return m_tent;
        }

        /// <summary>
        /// The trainer card is ignored. Only the new stacka's fighter is relayed.
        /// </summary>
        private void OnStackaCreated(Card p_trainer, Card p_stacka)
        {
            OnStackaAppear?.Invoke(p_stacka.Fighter);
        }
        private void TrainerDefeated(Trainer p_trainer)
        {
            OnDefeatOpponent?.Invoke(p_trainer.Card);
        }

        /// <summary>
        /// Refreshes the visible name and description of every registered card after a language
        /// change. Equipment-tagged cards that have an Equipment component rename themselves
        /// through it. All other cards get the behaviour's Name written to their graphics. Null
        /// entries are skipped.
        /// </summary>
        private void LanguageChanged()
        {
            for (int i = 0; i < m_cardsInBoard.Count; i++)
            {
                if (m_cardsInBoard[i] != null)
                {
                    if (m_cardsInBoard[i].card.CardBehavior.Config.Tag.HasFlag(CardTag.Equipment) && m_cardsInBoard[i].card.Equipment != null)
                    {
                        m_cardsInBoard[i].card.Equipment.UpdateEquipmentCardName();
                    }
                    else
                    {
                        m_cardsInBoard[i].card.Graphics.UpdateCardName(m_cardsInBoard[i].card.CardBehavior.Name);
                    }
                    
                    m_cardsInBoard[i].card.CardBehavior.UpdateDescription();
                }
            }
        }
        
        /// <summary>
        /// If the pack is already registered, it is moved to the current board instead of being
        /// added again, which keeps one entry per pack.
        /// </summary>
        private void RegisterCreatedPack(Pack p_pack)
        {
            for (int i = 0; i < m_packsInBoard.Count; i++)
            {
                if (m_packsInBoard[i].pack == p_pack)
                {
                    m_packsInBoard[i].board = Board.Current;
                    return ;
                }
            }
            m_packsInBoard.Add(new PackInBoard{ board = Board.Current, pack = p_pack});
        }

        /// <summary>
        /// Removes only the first entry for the pack and does nothing if the pack is not
        /// registered.
        /// </summary>
        private void UnregisterPack(Pack p_pack)
        {
            for (int i = 0; i < m_packsInBoard.Count; i++)
            {
                if (m_packsInBoard[i].pack == p_pack)
                {
                    m_packsInBoard.RemoveAt(i);
                    return ;
                }
            }
        }

        /// <summary>
        /// Registers a new card or re-homes a known one. Both board and originBoard take p_board,
        /// or Board.Current when p_board is null. Only a first registration subscribes the fighter
        /// relays and the despawn handler.
        /// </summary>
        private void RegisterCreatedCard(Card p_card, Board p_board)
        {
            l_cardInBoard = HasCardInBoard(p_card);
            if (l_cardInBoard == null)
            {
                m_cardsInBoard.Add(new CardInBoard { card = p_card, board = p_board == null ? Board.Current : p_board,
                                                                     originBoard = p_board == null ? Board.Current : p_board});
            }
            else
            {
                l_cardInBoard.board = p_board == null ? Board.Current : p_board;
                l_cardInBoard.originBoard = p_board == null ? Board.Current : p_board;
                // Its listeners are attached already; attaching them again would relay its
                // events twice.
                return;
            }

            // Cards without a Fighter only get the despawn hook. UnregisterCard removes exactly
            // the same set of listeners, so the two lists must be kept in step.
            if (p_card.Fighter != null)
            {
                p_card.Fighter.onStartCombat.AddListener(CombatStarted);
                p_card.Fighter.onStartEvolution.AddListener(OnSolbevioEvolve);
                p_card.Fighter.OnLevelUp += OnSolbevioLevelUp;
                p_card.Fighter.OnAddStatusEffect += OnAddStatusEffectToSolbevio;
                p_card.Fighter.OnDefeat += OnDefeated;
                p_card.Fighter.OnUnlockAbility += UnlockAbility;
                p_card.Fighter.OnCaptured += OnCapture;
                p_card.Fighter.OnReachLevelCap += OnReachLevelCap;
            }
            p_card.onDespawn += UnregisterCard;
        }

        /// <summary>
        /// Runs on the card's despawn event. It detaches the fighter relays added in
        /// RegisterCreatedCard, reports a defeated trainer opponent, and then drops the card's
        /// registry entry.
        /// </summary>
        private void UnregisterCard(Card p_card, bool p_defeated)
        {
            if (p_card.Fighter != null)
            {
                p_card.Fighter.onStartCombat.RemoveListener(CombatStarted);
                p_card.Fighter.onStartEvolution.RemoveListener(OnSolbevioEvolve);
                p_card.Fighter.OnLevelUp -= OnSolbevioLevelUp;
                p_card.Fighter.OnAddStatusEffect -= OnAddStatusEffectToSolbevio;
                p_card.Fighter.OnDefeat -= OnDefeated;
                p_card.Fighter.OnUnlockAbility -= UnlockAbility;
                p_card.Fighter.OnCaptured -= OnCapture;
                p_card.Fighter.OnReachLevelCap -= OnReachLevelCap;
            }
            // Only a despawn flagged as a defeat raises OnDefeatOpponent. A trainer opponent that
            // despawns for any other reason is dropped silently.
            if (p_card.CardBehavior.Tag.HasFlag(CardTag.TrainerOpponent) && p_defeated)
            {
                OnDefeatOpponent?.Invoke(p_card);
            }

            for (int i = 0; i < m_cardsInBoard.Count; i++)
            {
                if (m_cardsInBoard[i].card == p_card)
                {
                    m_cardsInBoard.Remove(m_cardsInBoard[i]);
                }
            }
        }
        
        private void OnCapture(Fighter p_fighter)
        {
            OnCaptured?.Invoke(p_fighter);
        }
        private void OnReachLevelCap(Fighter p_fighter)
        {
            OnLevelCapReached?.Invoke(p_fighter);
        }

        /// <summary>
        /// Player losses end here. Wild fighters not owned by a trainer get the wild event, and
        /// every non-player fighter then raises OnSolbevioDefeated.
        /// </summary>
        private void OnDefeated(Fighter p_fighter)
        {
            // Player-owned fighters return early, so a player loss never raises
            // OnSolbevioDefeated.
            if (p_fighter.OwnedByPlayer)
            {
                OnLoseBattle?.Invoke(p_fighter);
                return;
            }
            if (p_fighter.IsWild && !p_fighter.OwnedByTrainer)
            {
                OnWildSolbevioDefeated?.Invoke(p_fighter);
                // The end-game sequence runs at most once per game, because HasGameEnded is
                // checked and a final boss defeat is recorded before the dialogue starts. It also
                // needs the fighter to be wild and not owned by a trainer.
                if (p_fighter.Behavior.Config.Equals(m_finalBossConfig) && !GameDataManager.Instance.HasGameEnded)
                {
                    // Clears every handler on the boss fighter's OnDefeatStacka delegate before
                    // the egg card is created and the dialogue opens.
                    p_fighter.OnDefeatStacka = null;
                    GameDataManager.Instance.SetDefeatedFinalBoss(true);
                    CardCreator.Instance.Create(m_eggCardToSpawn, m_eggSpawnPosition, 0, 2.0f);
                    // Subscribes before StartDialog so the end-of-dialog event cannot fire before
                    // a handler is attached. The handler unsubscribes itself so it runs only once.
                    UIManager.Instance.DialogUI.OnEndDialog += HandleEndGameDialogueFinished;
                    GameTime.Pause();
                    UIManager.Instance.DialogUI.StartDialog(m_endGameDialogue);
                }
            }

            OnSolbevioDefeated?.Invoke(p_fighter);
        }

        private void HandleEndGameDialogueFinished()
        {
            UIManager.Instance.DialogUI.OnEndDialog -= HandleEndGameDialogueFinished;
            StartCoroutine(SaveGameAndGoToCredits());
        }

        /// <summary>
        /// Waits three frames, since each yield return null resumes on the next frame, and only
        /// then raises OnGameEnded for its listeners.
        /// </summary>
        private IEnumerator SaveGameAndGoToCredits()
        {
            yield return null;
            yield return null;
            yield return null;
            OnGameEnded?.Invoke();
        }

        /// <summary>
        /// This relay and the four below it forward only events from player-owned fighters. Rival
        /// and wild fighters are dropped here.
        /// </summary>
        private void UnlockAbility(Fighter p_fighter)
        {
            if (!p_fighter.OwnedByPlayer)
            {
                return;
            }
            OnUnlockAbility?.Invoke(p_fighter);
        }

        private void CombatStarted(Fighter p_fighter)
        {
            if(p_fighter.OwnedByPlayer == false)
            {
                return;
            }
            OnCombatStart?.Invoke(p_fighter);
        }

        private void OnAddStatusEffectToSolbevio(Fighter p_fighter)
        {
            if (p_fighter.OwnedByPlayer == false)
            {
                return;
            }
            OnAddStatusEffect?.Invoke(p_fighter);
        }

        private void OnSolbevioLevelUp(Fighter p_fighter, int p_level)
        {
            if(p_fighter.OwnedByPlayer == false)
            {
                return;
            }
            OnLevelUp?.Invoke(p_fighter, p_level);
        }

        private void OnSolbevioEvolve(Fighter p_fighter)
        {
            if (p_fighter.OwnedByPlayer == false)
            {
                return;
            }
            OnEvolve?.Invoke(p_fighter);
        }

        /// <summary>
        /// Keeps cards whose tag includes p_tag or whose config is in p_cardConfigs, then limits
        /// them to p_range around p_position. For example, p_tag None with configs [X] returns only
        /// X cards in range. p_tag None with an empty list returns nothing. p_cardConfigs must not
        /// be null because its Count is read.
        /// </summary>
        public List<Card> GetCardsInBoardWithinRange(Vector3 p_position, float p_range, CardTag p_tag, List<CardDataConfig> p_cardConfigs, bool p_currentBoardOnly = true, Card p_exception = null)
        {
            l_filteredCardsInBoard.Clear();

            for (int i = 0; i < m_cardsInBoard.Count; i++)
            {
                // Entries whose card has no CardBehavior are skipped here but stay in the
                // registry. The tag and config GetCards overloads remove such entries instead.
                if (m_cardsInBoard[i].card.CardBehavior == null)
                {
                    continue;
                }

                if (p_currentBoardOnly && m_cardsInBoard[i].board != Board.Current)
                {
                    continue;
                }

                if (p_exception != null && m_cardsInBoard[i].card == p_exception)
                {
                    continue;
                }

                

                // The config test is reached only when the tag test fails. Distance is measured
                // from the card's transform, and a card exactly at p_range is included.
                if((p_tag != CardTag.None && m_cardsInBoard[i].card.CardBehavior.Tag.HasFlag(p_tag)) || (p_cardConfigs.Count > 0 && p_cardConfigs.Contains(m_cardsInBoard[i].card.CardBehavior.Config)))
                {
                    if (Vector3.Distance(p_position, m_cardsInBoard[i].card.transform.position) <= p_range)
                    {
                        l_filteredCardsInBoard.Add(m_cardsInBoard[i].card);
                    }
                }    
            }
            
            return l_filteredCardsInBoard;
        }

        /// <summary>
        /// Returns the behaviours of team members that are Solbevio-tagged cards on the current
        /// board. GetCards is re-run for each member and prunes CardBehavior-less entries as a side
        /// effect.
        /// </summary>
        public List<CardBehavior> GetTeamInCurrentBoard()
        {
            l_tempCardBehaviors.Clear();

            for (int i = 0; i < TeamManager.Instance.Team.Count; i++)
            {
                if (GetCards(CardTag.Solbevio, true).Contains(TeamManager.Instance.Team[i]))
                {
                    l_tempCardBehaviors.Add(TeamManager.Instance.Team[i].CardBehavior);
                }
            }

            return l_tempCardBehaviors;
        }

        /// <summary>
        /// Like GetTeamInCurrentBoard but returns fighters. When p_skipBackpack is true, team
        /// members that CardCreator reports as in the backpack are left out before the board check.
        /// </summary>
        public List<Fighter> GetTeamFightersInBoard(bool p_skipBackpack)
        {
            l_tempFightersInRange.Clear();
            for (int i = 0; i < TeamManager.Instance.Team.Count; i++)
            {
                if (p_skipBackpack && CardCreator.Instance.IsInBackpack(TeamManager.Instance.Team[i]))
                {
                    continue;
                }

                if (GetCards(CardTag.Solbevio, true).Contains(TeamManager.Instance.Team[i]))
                {
                    l_tempFightersInRange.Add(TeamManager.Instance.Team[i].Fighter);
                }
            }
            return l_tempFightersInRange;
        }

        /// <summary>
        /// Filters a copy of the team by distance only, with no board filter. Null team slots are
        /// skipped, and a member exactly at p_range counts.
        /// </summary>
        public List<Fighter> GetCompanionsInBoardWithinRange(Vector3 p_position, float p_range)
        {
            l_tempCards.Clear();
            l_tempFightersInRange.Clear();
            l_tempCards.AddRange(TeamManager.Instance.Team);

            for (int i = 0; i < l_tempCards.Count; i++)
            {
                if (l_tempCards[i] != null)
                {
                    if (Vector3.Distance(p_position, l_tempCards[i].transform.position) <= p_range)
                    {
                        l_tempFightersInRange.Add(l_tempCards[i].Fighter);
                    }
                } 
            }
            return l_tempFightersInRange;
        }

        /// <summary>
        /// Matches the current board's cards whose config equals the mission's trainerCard. More
        /// than one card can match, so a list is returned.
        /// </summary>
        public List<Card> GetTrainerByMissionConfig(MissionDataConfig p_missionConfig)
        {
            l_filteredCardsInBoard.Clear();

            for (int i = 0; i < m_cardsInBoard.Count; i++)
            {
                if (m_cardsInBoard[i].board != Board.Current)
                {
                    continue;
                }

                if (m_cardsInBoard[i].card.CardBehavior.Config.Equals(p_missionConfig.trainerCard))
                {
                    l_filteredCardsInBoard.Add(m_cardsInBoard[i].card);
                }
            }

            return l_filteredCardsInBoard;
        }

        /// <summary>
        /// Keeps only cards whose own GameObject is active (activeSelf), so a card hidden by
        /// deactivating its object is left out even if it is on the current board.
        /// </summary>
        public List<Card> GetCards(bool p_currentBoardOnly = false)
        {
            l_filteredCardsInBoard.Clear();

            for (int i = 0; i < m_cardsInBoard.Count; i++)
            {
                if (p_currentBoardOnly && m_cardsInBoard[i].board != Board.Current)
                {
                    continue;
                }

                if (m_cardsInBoard[i].card.gameObject.activeSelf)
                {
                    l_filteredCardsInBoard.Add(m_cardsInBoard[i].card);
                }
            }

            return l_filteredCardsInBoard;
        }

        /// <summary>
        /// Returns cards registered on any board other than the current one. If p_ignoreHub is set,
        /// cards on the hub are excluded as well. No active-state filter is applied.
        /// </summary>
        public List<Card> GetCardsFromOtherBoard(bool p_ignoreHub)
        {
            l_filteredCardsInBoard.Clear();

            for (int i = 0; i < m_cardsInBoard.Count; i++)
            {
                if (m_cardsInBoard[i].board == Board.Current)
                {
                    continue;
                }
                else if(p_ignoreHub && m_cardsInBoard[i].board == Board.Hub)
                {
                    continue;
                }

                l_filteredCardsInBoard.Add(m_cardsInBoard[i].card);
            }

            return l_filteredCardsInBoard;
        }

        /// <summary>
        /// Returns the first registered card whose behaviour is p_cardBehavior, or null. The
        /// null-conditional skips entries whose card is null.
        /// </summary>
        public Card GetCard(CardBehavior p_cardBehavior, bool p_currentBoardOnly = true)
        {
            for (int i = 0; i < m_cardsInBoard.Count; i++)
            {
                if (p_currentBoardOnly && m_cardsInBoard[i].board != Board.Current)
                {
                    continue;
                }

                if (m_cardsInBoard[i].card?.CardBehavior == p_cardBehavior)
                {
                    return m_cardsInBoard[i].card;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first card with the given config, or null if none matches. When several
        /// cards share the config, only the earliest registered one is found.
        /// </summary>
        public Card GetCard(CardDataConfig p_cardConfig, bool p_currentBoardOnly = true)
        {
            for (int i = 0; i < m_cardsInBoard.Count; i++)
            {
                if (p_currentBoardOnly && m_cardsInBoard[i].board != Board.Current)
                {
                    continue;
                }

                if (m_cardsInBoard[i].card?.CardBehavior.Config == p_cardConfig)
                {
                    return m_cardsInBoard[i].card;
                }
            }

            return null;
        }

        /// <summary>
        /// Walks the registry backwards so RemoveAt can prune entries with no CardBehavior without
        /// skipping the next one. As a result, matches come out in reverse registration order. A
        /// zero tag value matches every card, because HasFlag of zero is always true.
        /// </summary>
        public List<Card> GetCards(CardTag p_tag, bool p_currentBoardOnly = true)
        {
            l_filteredCardsInBoard.Clear();

            for (int i = m_cardsInBoard.Count - 1; i >= 0; i--)
            {
                if (m_cardsInBoard[i].card.CardBehavior == null)
                {
                    m_cardsInBoard.RemoveAt(i);
                    continue;
                }
                
                if (p_currentBoardOnly && m_cardsInBoard[i].board != Board.Current)
                {
                    continue;
                }
                
                if (m_cardsInBoard[i].card.CardBehavior.Tag.HasFlag(p_tag))
                {
                    l_filteredCardsInBoard.Add(m_cardsInBoard[i].card);
                }
            }

            return l_filteredCardsInBoard;
        }

        /// <summary>
        /// Same backward walk and pruning as the tag overload, but it matches the config by
        /// reference. Results come out newest first.
        /// </summary>
        public List<Card> GetCards(CardDataConfig p_cardData, bool p_currentBoardOnly = true)
        {
            l_filteredCardsInBoard.Clear();

            for (int i = m_cardsInBoard.Count - 1; i >= 0; i--)
            {
                if (m_cardsInBoard[i].card.CardBehavior == null)
                {
                    m_cardsInBoard.RemoveAt(i);
                    continue;
                }

                if (p_currentBoardOnly && m_cardsInBoard[i].board != Board.Current)
                {
                    continue;
                }

                if (m_cardsInBoard[i].card.CardBehavior.Config == p_cardData)
                {
                    l_filteredCardsInBoard.Add(m_cardsInBoard[i].card);
                }
            }
            return l_filteredCardsInBoard;
        }

        /// <summary>
        /// Returns cards whose config has AttractsThunder set and whose transform lies within
        /// p_range of p_pos, with the boundary included.
        /// </summary>
        public List<Card> GetThunderAttractingCardsInRange(Vector3 p_pos, float p_range, bool p_currentBoardOnly = true)
        {
            l_filteredCardsInBoard.Clear();

            for (int i = 0; i < m_cardsInBoard.Count; i++)
            {
                if (p_currentBoardOnly && m_cardsInBoard[i].board != Board.Current)
                {
                    continue;
                }

                if (m_cardsInBoard[i].card.CardBehavior == null)
                {
                    continue;
                }

                if (m_cardsInBoard[i].card.CardBehavior.Config.AttractsThunder && Vector3.Distance(p_pos, m_cardsInBoard[i].card.transform.position) <= p_range)
                {
                    l_filteredCardsInBoard.Add(m_cardsInBoard[i].card);
                }
            }
            return l_filteredCardsInBoard;
        }

        /// <summary>
        /// Returns every registered card that has a Fighter, whether it is owned by the player, a
        /// trainer or nobody.
        /// </summary>
        public List<Card> GetFighterCards(bool p_currentBoardOnly = true)
        {
            l_filteredCardsInBoard.Clear();
            for (int i = 0; i < m_cardsInBoard.Count; i++)
            {
                if (p_currentBoardOnly && m_cardsInBoard[i].board != Board.Current)
                {
                    continue;
                }

                if (m_cardsInBoard[i].card.Fighter != null)
                {
                    l_filteredCardsInBoard.Add(m_cardsInBoard[i].card);
                }
            }
            return l_filteredCardsInBoard;
        }

        /// <summary>
        /// A p_range of exactly 0 disables the distance test. For example, range 0 returns every
        /// card on the board, while range 3 returns only cards at a distance of 3 or less.
        /// </summary>
        public List<Card> GetCardsInRange(float p_range, Vector3 p_position, bool p_currentBoardOnly = true)
        {
            l_filteredCardsInBoard.Clear();
            for (int i = 0; i < m_cardsInBoard.Count; i++)
            {
                if (p_currentBoardOnly && m_cardsInBoard[i].board != Board.Current)
                {
                    continue;
                }

                if (p_range == 0 || (Vector3.Distance(p_position, m_cardsInBoard[i].card.transform.position) <= p_range))
                {
                    l_filteredCardsInBoard.Add(m_cardsInBoard[i].card);
                }
            }

            return l_filteredCardsInBoard;
        }

        /// <summary>
        /// Both range queries use the current board only. The first result is copied into
        /// l_cardsToSearch before the second call clears the shared buffer, otherwise it would be
        /// lost. A card inside both ranges appears twice, which does not change the boolean result.
        /// </summary>
        public bool IsCardNearFire(Vector3 p_position, float p_cardsRange, float p_solbeviosRange)
        {
            l_cardsToSearch.Clear();
            l_cardsToSearch.AddRange(GetCardsInRange(p_cardsRange, p_position));
            l_cardsToSearch.AddRange(GetCardsInRange(p_solbeviosRange, p_position));

            for (int i = 0; i < l_cardsToSearch.Count; i++)
            {
                // A card counts as fire if its config is a fire source or its fighter's element is
                // Fire. Cards held in the backpack never count.
                if ((l_cardsToSearch[i].CardBehavior != null && l_cardsToSearch[i].CardBehavior.Config.IsFireSource) ||
                    (l_cardsToSearch[i].Fighter != null && l_cardsToSearch[i].Fighter.Behavior.Config.Element == Element.Fire))
                {
                    if (!CardCreator.Instance.IsInBackpack(l_cardsToSearch[i]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A card that is not registered returns false.
        /// </summary>
        public bool IsCardInCurrentBoard(Card p_card)
        {
            l_inBoard = GetCardInBoard(p_card);
            return l_inBoard != null && l_inBoard.board == Board.Current;
        }

        /// <summary>
        /// l_cardsToSearch gets a copy of the team, so the members on other boards are removed from
        /// the copy only; counting down keeps the member after a removed one.
        /// </summary>
        public Card GetNearestCompanionCard(Vector3 p_position, float p_range = 0, bool p_currentBoardOnly = true)
        {
            l_cardsToSearch.Clear();
            l_cardsToSearch.AddRange(TeamManager.Instance.Team);
            for (int i = l_cardsToSearch.Count - 1; i >= 0; i--)
            {
                if (p_currentBoardOnly && GetCardInBoard(l_cardsToSearch[i]).board != Board.Current)
                {
                    l_cardsToSearch.RemoveAt(i);
                }
            }
            return GetNearestCard(l_cardsToSearch, p_position, p_range);
        }

        public Card GetNearestRivalCard(Vector3 p_position, float p_range = 0, bool p_currentBoardOnly = true)
        {
            return GetNearestCard(GetRivalFighterCards(p_currentBoardOnly), p_position, p_range);
        }

        /// <summary>
        /// A p_range of 0 means no limit. Otherwise only cards strictly closer than p_range
        /// qualify. For example, with range 5, cards at 3 and 5 give the one at 3, and a card at 5
        /// alone gives null. On equal distances the earlier list entry wins.
        /// </summary>
        private Card GetNearestCard(List<Card> p_list, Vector3 p_position, float p_range = 0)
        {
            l_filteredCard = null;
            // Uses the shared field l_filteredCard as the result holder, so the returned reference
            // is also left in that field.
            float l_minDistance = p_range == 0 ? float.PositiveInfinity : p_range;
            
            for (int i = 0; i < p_list.Count; i++)
            {
                Card l_card = p_list[i];
                
                float l_distanceBetweenPositions = Vector3.Distance(p_position, l_card.transform.position);
                if (l_distanceBetweenPositions < l_minDistance)
                {
                    l_minDistance = l_distanceBetweenPositions;
                    l_filteredCard = l_card;
                }
            }

            return l_filteredCard;
        }

        /// <summary>
        /// Rival means a fighter that is neither wild nor player-owned, such as a trainer's
        /// fighter. Cards without a Fighter are skipped.
        /// </summary>
        public List<Card> GetRivalFighterCards(bool p_currentBoardOnly = true)
        {
            l_filteredCardsInBoard.Clear();

            for (int i = 0; i < m_cardsInBoard.Count; i++)
            {
                if (p_currentBoardOnly && m_cardsInBoard[i].board != Board.Current)
                {
                    continue;
                }
                
                if (m_cardsInBoard[i].card.Fighter == null)
                {
                    continue;
                }

                if (m_cardsInBoard[i].card.Fighter.IsWild || m_cardsInBoard[i].card.Fighter.OwnedByPlayer)
                {
                    continue;
                }
                l_filteredCardsInBoard.Add(m_cardsInBoard[i].card);
            }

            return l_filteredCardsInBoard;
        }

        /// <summary>
        /// Returns the registry entry for the card or null. Callers use it to read the entry's
        /// board and originBoard.
        /// </summary>
        public CardInBoard GetCardInBoard(Card p_card)
        {
            for (int i = 0; i < m_cardsInBoard.Count; i++)
            {
                if (m_cardsInBoard[i].card == p_card)
                {
                    return m_cardsInBoard[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Finds a card's existing registry entry so registration can update it instead of adding a
        /// second one.
        /// </summary>
        private CardInBoard HasCardInBoard(Card p_card)
        {
            for (int i = 0; i < m_cardsInBoard.Count; i++)
            {
                if (m_cardsInBoard[i].card == p_card)
                {
                    return m_cardsInBoard[i];
                }
            }
            return null;
        }

        /// <summary>
        /// A card not yet registered gets an entry whose originBoard is left unset. For a known
        /// card, board always follows the current board, but originBoard is only reset when the
        /// current board is the hub.
        /// </summary>
        public void UpdateBoardForCard(Card p_card)
        {
            l_cardInBoard = HasCardInBoard(p_card);
            
            if (l_cardInBoard == null)
            {
                m_cardsInBoard.Add(new CardInBoard { card = p_card, board = Board.Current });
            }
            else
            {
                l_cardInBoard.board = Board.Current;
                if (Board.Current == Board.Hub)
                {
                    l_cardInBoard.originBoard = Board.Current;
                }
            }
        }

        /// <summary>
        /// Returns the active cards on the current board that are not kept during battle. Null
        /// cards, cards with no behaviour, cards on other boards and cards inactive in the
        /// hierarchy are skipped. So are cards whose tag or config appears in the keep catalogue.
        /// </summary>
        public List<Card> GetCardsToDeactivateInBattle()
        {
            l_cardsToDeactivate.Clear();
            
            for (int i = 0; i < m_cardsInBoard.Count; i++)
            {
                if (m_cardsInBoard[i].card == null)
                {
                    continue;
                }
                
                if (m_cardsInBoard[i].card.CardBehavior == null)
                {
                    continue;
                }

                if (m_cardsInBoard[i].board != Board.Current)
                {
                    continue;
                }
                
                if (!m_cardsInBoard[i].card.gameObject.activeInHierarchy)
                {
                    continue;
                }
                
                if (m_cardsToKeepOnBattleCatalogueConfig.CardTagsToKeep.Contains(m_cardsInBoard[i].card.CardBehavior.Tag))
                {
                    continue;
                }
                
                if (m_cardsToKeepOnBattleCatalogueConfig.CardsToKeep.Contains(m_cardsInBoard[i].card.CardBehavior.Config))
                {
                    continue;
                }

                l_cardsToDeactivate.Add(m_cardsInBoard[i].card);
            }
            return l_cardsToDeactivate;
        }

        /// <summary>
        /// Returns badge-tagged cards on every board except the hub, including the current board.
        /// </summary>
        public List<Card> GetBadgesInRouteBoards()
        {
            l_badges.Clear();

            for (int i = 0; i < m_cardsInBoard.Count; i++)
            {
                if (m_cardsInBoard[i].card == null)
                {
                    continue;
                }
                
                if (m_cardsInBoard[i].card.CardBehavior == null)
                {
                    continue;
                }

                if (!m_cardsInBoard[i].card.CardBehavior.Tag.HasFlag(CardTag.Badge))
                {
                    continue;
                }

                if (m_cardsInBoard[i].board == Board.Hub)
                {
                    continue;
                }
                
                l_badges.Add(m_cardsInBoard[i].card);
            }

            return l_badges;
        }

        /// <summary>
        /// Returns the packs registered on the current board, using the shared l_packsToGet buffer.
        /// </summary>
        public List<Pack> GetPacksInBoard()
        {
            l_packsToGet.Clear();
            for (int i = 0; i < m_packsInBoard.Count; i++)
            {
                if (m_packsInBoard[i].board != Board.Current)
                {
                    continue;
                }
                l_packsToGet.Add(m_packsInBoard[i].pack);
            }

            return l_packsToGet;
        }

        /// <summary>
        /// Returns packs not on the current board. If p_ignoreHub is set, hub packs are skipped
        /// too. It shares l_packsToGet with GetPacksInBoard.
        /// </summary>
        public List<Pack> GetPacksFromOtherBoard(bool p_ignoreHub)
        {
            l_packsToGet.Clear();
            for (int i = 0; i < m_packsInBoard.Count; i++)
            {
                if (m_packsInBoard[i].board == Board.Current)
                {
                    continue;
                }

                if(m_packsInBoard[i].board == Board.Hub && p_ignoreHub)
                {
                    continue;
                }

                l_packsToGet.Add(m_packsInBoard[i].pack);
            }

            return l_packsToGet;
        }

        /// <summary>
        /// Returns cards that have a StorageComponent.
        /// </summary>
        public List<Card> GetStoragesCards(bool p_currentBoardOnly = true)
        {
            l_filteredCardsInBoard.Clear();

            for (int i = 0; i < m_cardsInBoard.Count; i++)
            {
                if (p_currentBoardOnly && m_cardsInBoard[i].board != Board.Current)
                {
                    continue;
                }

                if (m_cardsInBoard[i].card.StorageComponent != null)
                {
                    l_filteredCardsInBoard.Add(m_cardsInBoard[i].card);
                }
            }

            return l_filteredCardsInBoard;
        }

        /// <summary>
        /// Picks the card that best lies in direction p_dir from p_pos among active cards on the
        /// current board. Candidates must be within a cosine of 0.6 of p_dir, about 53 degrees
        /// either side when p_dir has unit length. The score is alignment divided by squared
        /// distance, so nearness dominates. Returns null if no card qualifies.
        /// </summary>
        public Card GetNeighbor(Vector2 p_pos, Vector2 p_dir)
        {
            // l_cardsInCurrentBoard now refers to the shared buffer, so nothing inside this loop
            // may run another query that clears it.
            l_cardsInCurrentBoard = GetCards(true);
            Card l_neighborCard = null;
            float l_maxProjectedDistance = float.MinValue;

            for (int i = 0; i < l_cardsInCurrentBoard.Count; i++)
            {
                // The card being dragged is never its own neighbour.
                if(DraggableManager.Instance.HeldCard != null && DraggableManager.Instance.HeldCard == l_cardsInCurrentBoard[i])
                {
                    continue;
                }

                Vector2 l_toCard;

                // Stacked cards are aimed at through their name transform rather than their root
                // position.
                if(l_cardsInCurrentBoard[i].Stackable.Child != null || l_cardsInCurrentBoard[i].Stackable.Parent != null)
                {
                    l_toCard = (Vector2)l_cardsInCurrentBoard[i].Graphics.NameTransform().position - p_pos;
                }
                else
                {
                    l_toCard = (Vector2)l_cardsInCurrentBoard[i].transform.position - p_pos;

                }

                // A card exactly at p_pos has no direction, and normalizing a zero vector would
                // give zero, so it is skipped.
                if (l_toCard == Vector2.zero)
                {
                    continue;
                }

                float l_alignment = Vector2.Dot(l_toCard.normalized, p_dir);

                if (l_alignment < 0.6f)
                {
                    continue;
                }

                // For example, a card 2 units away with alignment 1 scores 1/4 = 0.25, while one 1
                // unit away with alignment 0.6 scores 0.6, so the closer card wins despite the
                // larger angle.
                float l_projectedDistance = l_alignment / l_toCard.sqrMagnitude;

                if (l_projectedDistance > l_maxProjectedDistance)
                {
                    l_maxProjectedDistance = l_projectedDistance;
                    l_neighborCard = l_cardsInCurrentBoard[i];
                }
            }

            return l_neighborCard;
        }
    }
}
