/*
 * Spawns every card, pack, tent and mission card on the boards, and tracks which board each one
 * belongs to so the game can count, move, save and reload them. Card creation goes through one
 * full Create overload: it picks a prefab from the config type and parents the card under the
 * nearest of three board parents (hub, route A, route B). It then rolls rarity, attaches
 * tag-driven components, starts the jump animation and files the card in the hub or route list
 * before raising events. Board switches run as StartChangeBoard followed by FinishChangeBoard, and
 * cards cross boards through MoveCardToBoard, which keeps the hub and route lists exclusive. Save
 * writes those lists, the backpack dictionary and the StackPC slots under indexed keys, and Load
 * rebuilds them in a fixed order before relinking stacks and fights. Many fields serve as scratch
 * variables shared between methods, so the routines here assume they run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using I2.Loc;
using NaughtyAttributes;
using Solbevio.Adaptors;
using Solbevio.Boards;
using Solbevio.Combat;
using Solbevio.GameMechanics;
using Solbevio.Interfaces;
using Solbevio.Save;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using UnityEngine;

namespace Solbevio.Cards
{
    /// <summary>
    /// Handles the creation of cards.
    /// </summary>
    public class CardCreator : Singleton<CardCreator>, ISaveAndLoad
    {
        #region Class variables

        /// <summary>
        /// List of pack stores.
        /// </summary>
        [SerializeField]
        private List<PackStore> m_packStores = new List<PackStore>();

        /// <summary>
        /// Depth given to every created card and pack. Create and CreatePack overwrite the incoming
        /// z with this value, so whatever z a caller passes in is ignored.
        /// </summary>
        [Header("Design")]
        [SerializeField]
        private float m_baseZ;

        /// <summary>
        /// Range handed to each CardJumpAnimation that Create builds for a new card's landing jump.
        /// </summary>
        [SerializeField]
        private float m_autoStackRange;

        /// <summary>
        /// Dialog raised through onOutOfCardsEvent, together with the professor card, when
        /// CheckIfHasEnoughCards finds too little money potential in the hub and backpack.
        /// </summary>
        [SerializeField]
        private DialogConfig m_notEnoughCardsDialogConfig;

        /// <summary>
        /// Config of the default Money card
        /// </summary>
        [SerializeField]
        private CardDataConfig m_moneyCard;

        /// <summary>
        /// Config of the default IdeaCard
        /// </summary>
        [SerializeField]
        private CardDataConfig m_firstPackIdeaCard;

        /// <summary>
        /// Money cards used to give change, each one worth its own value.
        /// </summary>
        [SerializeField]
        private List<CardDataConfig> m_moneyCards = new List<CardDataConfig>();

        /// <summary>
        /// Every card created with the House flag, added at most once each. GetLoadedHouse searches
        /// it by house ID, and this class only ever adds to it.
        /// </summary>
        private List<Card> m_houseCards = new List<Card>();

        /// <summary>
        /// Fallback spawn point for the tent when CreateTent receives the default position, and the
        /// spawn point of the radio card.
        /// </summary>
        [SerializeField]
        private Vector3 m_tentPosition;

        /// <summary>
        /// Create picks between these three prefabs by config type: Stacka configs use the Stacka
        /// prefab, battle configs the battle prefab, and every other config this plain card prefab.
        /// </summary>
        [Header("References")]
        [SerializeField]
        private Card m_cardPrefab;

        [SerializeField]
        private Card m_battleCardPrefab;

        [SerializeField]
        private Card m_stackaCardPrefab;

        [SerializeField]
        private Pack m_packPrefab;

        [SerializeField]
        private Tent m_tentPrefab;

        /// <summary>
        /// Config spawned by CreateRadioCard.
        /// </summary>
        [SerializeField]
        private CardDataConfig m_radioCardConfig;

        /// <summary>
        /// Instantiated under each House-tagged card by ExecuteTagCreationInteractions, then
        /// initialized and linked to that card.
        /// </summary>
        [SerializeField]
        private TeamMemberHouse m_housePrefab;

        /// <summary>
        /// The route block prefab.
        /// </summary>
        [SerializeField]
        private RouteBlock m_routeBlockPrefab;

        /// <summary>
        /// Component attached to cards tagged Trainer or TrainerOpponent. m_gymPrefab below has the
        /// same type and is used for Gym cards.
        /// </summary>
        [SerializeField]
        private Trainer m_trainerPrefab;

        [SerializeField]
        private Trader m_traderPrefab;

        [SerializeField]
        private Trainer m_gymPrefab;

        [SerializeField]
        private Mission m_missionPrefab;

        [SerializeField]
        private Equipment m_equipmentPrefab;

        [SerializeField]
        private Storage m_storagePrefab;

        [SerializeField]
        private RadioComponent m_radioComponentPrefab;

        /// <summary>
        /// Config for the card that CreateMission relabels with each mission's name and
        /// description.
        /// </summary>
        [SerializeField]
        private CardDataConfig m_missionCard;

        [SerializeField]
        private CardBaseDataConfig m_cardBaseEnemy;

        /// <summary>
        /// Used by ExecuteTagCreationInteractions to find a route card's unlocker, and exposed
        /// through RouteCatalogue.
        /// </summary>
        [SerializeField]
        private RouteCatalogueConfig m_routesCatalogue;

        [SerializeField]
        private string m_newWildSolbevioDescription;

        /// <summary>
        /// Cards parented under the hub. AddCardOnBoardList keeps a card in this list or in
        /// m_currentRouteCards, never in both.
        /// </summary>
        [SaveSerializable]
        [SerializeField]
        private List<Card> m_hubCards = new List<Card>();

        /// <summary>
        /// Cards on either route parent. Route A and route B share this one list, because
        /// AddCardOnBoardList files any parent other than the hub here.
        /// </summary>
        [SaveSerializable]
        [SerializeField]
        private List<Card> m_currentRouteCards = new List<Card>();

        /// <summary>
        /// Packs under the hub, kept exclusive from m_currentRoutePacks by AddPackOnBoardList and
        /// emptied of despawned packs by RemovePackFromBoardList.
        /// </summary>
        [SaveSerializable]
        private List<Pack> m_hubPacks = new List<Pack>();

        [SaveSerializable]
        private List<Pack> m_currentRoutePacks = new List<Pack>();

        /// <summary>
        /// Backpack contents keyed by the slot's index in UIManager.Instance.BackPackSlots, as
        /// GetSlotID computes it. One slot can hold a list of several cards.
        /// </summary>
        [SaveSerializable]
        private Dictionary<int, List<Card>> m_cardsOnBackpack = new Dictionary<int, List<Card>>();

        /// <summary>
        /// Last card created with the Trainer flag. Opponents never replace it. Save,
        /// BringTrainerCardToCurrentBoard and OnStackaCreated read it.
        /// </summary>
        private Card m_trainerCard;

        /// <summary>
        /// Professor, assistant and radio references are each replaced by the most recent card
        /// created with that tag.
        /// </summary>
        private Card m_professorCard;

        private Card m_assistantCard;

        private Card m_radioCard;

        /// <summary>
        /// Board parents built by CreateCardsParents. ClosestBoard measures against all three, so
        /// CreateCardsParents has to run before any Create or CreatePack.
        /// </summary>
        private Transform m_hubCardsParent;

        private Transform m_routeCardsAParent;

        private Transform m_routeCardsBParent;

        /// <summary>
        /// Route parent chosen by the last StartChangeBoard that targeted a route. It keeps that
        /// value while the player is in the hub.
        /// </summary>
        private Transform m_routeInUseCardsParent;

        /// <summary>
        /// Position of the board being left, set through CurrentBoardPosition. MoveCardToBoard
        /// subtracts it from the new board's position to carry a card's offset across.
        /// </summary>
        private Vector3 m_currentBoardPosition;

        /// <summary>
        /// True while the hub is the active board. It starts true and is updated by
        /// FinishChangeBoard or SetIsInHub. Saving, board moves and the out-of-cards check branch
        /// on it.
        /// </summary>
        private bool m_isInHub = true;

        /// <summary>
        /// Set by StartChangeBoard so that FinishChangeBoard knows which parents to hide.
        /// </summary>
        private bool m_changingToHub;

        /// <summary>
        /// Running count of cards created outside of loading. It is passed to each new card through
        /// DefineCardData and saved as CARD_COUNT_ID.
        /// </summary>
        private int m_cardCount;

        /// <summary>
        /// Delegate for when a Pack appear.
        /// This is given to the view of the Pack.
        /// </summary>
        public Action<Pack> OnCreatePack;

        /// <summary>
        /// Delegate for when a card is created.
        /// </summary>
        public Action<Card> onCreateCard;

        /// <summary>
        /// Delegate for when a card is added to a board.
        /// </summary>
        public Action<Card, Board> onAddCardToBoard;

        /// <summary>
        /// Delegate for when a card ends its creation jump animation.
        /// </summary>
        public Action<Card, bool> OnCardEndedJumpAnim;

        public Action<Card> onUnregisterSolbevio;

        /// <summary>
        /// Delegate for when a card reveals a blueprint.
        /// </summary>
        public Action<BlueprintCardDataConfig> onRevealBlueprint;

        /// <summary>
        /// Delegate for when a Stacka card is created, with the trainer card and the Stacka card.
        /// </summary>
        public Action<Card, Card> OnStackaCreated;

        /// <summary>
        /// Creates the parents of each card that can be
        /// spawned on game.
        /// </summary>
        /// <param name="p_hubPosition">Position of the hub parent.</param>
        /// <param name="p_routeAPosition">Position of the route A parent.</param>
        /// <param name="p_routeBPosition">Position of the route B parent.</param>
        public void CreateCardsParents(Vector2 p_hubPosition,
                                        Vector2 p_routeAPosition,
                                        Vector2 p_routeBPosition)
        {

            // Three bare GameObjects serve as board containers, and a card's parent decides which
            // board it belongs to.
            m_hubCardsParent = new GameObject("HubCards").transform;
            m_hubCardsParent.position = p_hubPosition;

            m_routeCardsAParent = new GameObject("RouteCardsA").transform;
            m_routeCardsAParent.position = p_routeAPosition;

            m_routeCardsBParent = new GameObject("RouteCardsB").transform;
            m_routeCardsBParent.position = p_routeBPosition;

            // Route A starts visible only when not in the hub, and route B always starts hidden.
            // StartChangeBoard later activates whichever route is in use.
            m_routeCardsAParent.gameObject.SetActive(!m_isInHub);
            m_routeCardsBParent.gameObject.SetActive(false);
        }

        /// <summary>
        /// Requests the creator of a reward if the chance is right.
        /// </summary>
        /// <param name="p_randomCard">Reward requested.</param>
        /// <param name="p_creatorPosition">Where this card will be created.</param>
        /// <param name="p_minOffset">Min offset to create the card.</param>
        /// <param name="maxOffset">Max offset to create the card.</param>
        /// <param name="p_forceChance">Force to create.</param>
        public void TryCreate(RandomCard p_randomCard,
                                Vector3 p_creatorPosition,
                                float p_minOffset = 0,
                                float maxOffset = 2,
                                bool p_forceChance = false)
        {
            float l_rand;
            float l_chance;

            // An unforced roll draws from 0 to 1 and must fall below the reward's chance. With a
            // chance of 0.25, a roll of 0.1 creates the reward and a roll of 0.4 does not. A
            // chance of 1 or more always creates it.
            if (!p_forceChance)
            {
                l_rand = UnityEngine.Random.Range(0f, 1f);
                l_chance = p_randomCard.chance;
            }

            else
            {
                // Forcing compares a roll of 0 against 100, which always passes.
                l_rand = 0;
                l_chance = 100;
            }

            if (l_rand < l_chance)
            {
                CreateReward(p_randomCard, p_creatorPosition, p_minOffset, maxOffset);
            }
        }

        /// <summary>
        /// Subscribed to UIManager's OnTryRespawnBookCard in Start. A null config is ignored.
        /// Otherwise the card spawns with the jump animation at an offset between 0 and 2.
        /// </summary>
        private void TryRespawnBookCard(CardDataConfig p_cardDataConfig, Vector3 p_creatorPosition)
        {
            if (p_cardDataConfig == null)
            {
                return;
            }

            Create(p_cardDataConfig,
                    p_creatorPosition,
                    0,
                    2,
                    true);
        }

        /// <summary>
        /// Creates a reward.
        /// </summary>
        /// <param name="p_reward">Reward requested.</param>
        /// <param name="p_creatorPosition">Where this card will be created.</param>
        /// <param name="p_minOffset">Min offset to create the card.</param>
        /// <param name="p_maxOffset">Max offset to create the card.</param>
        public void CreateReward(RandomRewardBase p_reward,
                                Vector3 p_creatorPosition,
                                float p_minOffset = 0,
                                float p_maxOffset = 2)
        {
            // Rarity is read from the reward and mapped onto the foil and shiny flags below. Any
            // other rarity leaves both flags false, so Create rolls its own random rarity.
            CardRarity l_rarity = RandomRewardBase.GetRarity(p_reward);

            // A RandomCard spawns its own config at a level drawn from the reward's level range.
            // Passing p_reward true means a pacified result gets recorded as captured in the
            // Stackpedia.
            if (p_reward is RandomCard l_card)
            {
                Create(l_card.m_cardDataConfig,
                       p_reward.pacified,
                       p_creatorPosition,
                       p_minOffset,
                       p_maxOffset,
                       true,
                       null,
                       false,
                       p_reward.soot,
                       l_rarity == CardRarity.FOIL,
                       l_rarity == CardRarity.SHINY,
                       false,
                       true,
                       p_reward.levelRange.RandomizeInt());
            }

            // A RandomReward can carry either a card config or a pack config, and each type is
            // matched by its own branch.
            if (p_reward is RandomReward l_reward)
            {
                if (l_reward.rewardData is CardDataConfig l_cardDataConfig)
                {
                    Create(l_cardDataConfig,
                        p_reward.pacified,
                        p_creatorPosition,
                        p_minOffset,
                        p_maxOffset,
                        true,
                        null,
                        false,
                        p_reward.soot,
                        l_rarity == CardRarity.FOIL,
                        l_rarity == CardRarity.SHINY,
                        false,
                        true,
                        p_reward.levelRange.RandomizeInt());
                }

                if (l_reward.rewardData is PackDataConfig l_packDataConfig)
                {
                    CreatePack(l_packDataConfig, p_creatorPosition);
                }
            }
        }

        /// <summary>
        /// Registers the config as captured in the Stackpedia at the given rarity. The config is
        /// cast with "as", so a non-battle config reaches CapturedSolbevio as null.
        /// </summary>
        private void VerifySetSolbevioCaptured(CardDataConfig p_cardDataConfig, CardRarity p_rarity)
        {
            UIManager.Instance.Stackpedia.CapturedSolbevio(p_cardDataConfig as BattleCardDataConfig, p_rarity, IsExploring.EXPLORING);
        }

        /// <summary>
        /// Creates a new card.
        /// </summary>
        /// <param name="p_cardDataConfig">ID of the prefab where this instance'll come from.</param>
        /// <param name="p_creatorPosition">Position of the card.</param>
        /// <param name="p_minOffset">Min offset to create the card.</param>
        /// <param name="p_maxOffset">Max offset to create the card.</param>
        /// <param name="p_anim">Plays the jump anim?</param>
        /// <param name="p_fromPack">Was created from a pack?</param>
        /// <param name="p_forceSoot">Should created with soot when there's a corrupting pack?</param>
        /// <param name="p_forceFoil">Should created with a foil appearance?</param>
        /// <param name="p_pacified">Should created with a pacified appearance?</param>
        /// <param name="p_forceShiny">Should created with a shiny appearance?</param>
        /// <returns></returns>
        public Card Create(CardDataConfig p_cardDataConfig,
                            Vector3 p_creatorPosition,
                            float p_minOffset = 0,
                            float p_maxOffset = 2,
                            bool p_anim = true,
                            bool p_fromPack = false,
                            bool p_forceSoot = false,
                            bool p_forceFoil = false,
                            bool p_pacified = false,
                            bool p_forceShiny = false,
                            bool p_forceGolden = false)
        {
            // The overloads take arguments in different orders. This one forwards pacified in
            // second place, fixes loaded and reward to false, and leaves the level at int.MinValue
            // so the full Create can raise it for evolutions.
            return Create(p_cardDataConfig,
                          p_pacified,
                          p_creatorPosition,
                          p_minOffset,
                          p_maxOffset,
                          p_anim,
                          null,
                          p_fromPack,
                          p_forceSoot,
                          p_forceFoil,
                          p_forceShiny,
                          false,
                          false,
                          p_level: int.MinValue, p_forceGolden: p_forceGolden);
        }

        /// <summary>
        /// Creates the loaded card.
        /// </summary>
        /// <returns>The loaded card.</returns>
        /// <param name="p_cardDataConfig">P card data config.</param>
        /// <param name="p_creatorPosition">P creator position.</param>
        /// <param name="p_minOffset">P minimum offset.</param>
        /// <param name="p_maxOffset">P max offset.</param>
        /// <param name="p_anim">If set to <c>true</c> p_anim.</param>
        public Card CreateLoadedCard(CardDataConfig p_cardDataConfig,
                                    Vector3 p_creatorPosition,
                                    float p_minOffset = 0,
                                    float p_maxOffset = 2,
                                    bool p_anim = true,
                                    Board p_board = null)
        {
            // Loaded cards skip the Stackpedia unlock, the card counter and OnStackaCreated in
            // Create, and never count as rewards. Create still replaces this zeroed z with
            // m_baseZ.
            p_creatorPosition = new Vector3(p_creatorPosition.x, p_creatorPosition.y, 0);
            return Create(p_cardDataConfig, false, p_creatorPosition, p_minOffset, p_maxOffset, p_anim, p_board, p_loaded: true);
        }

        #region Missions
        /// <summary>
        /// Creates a Mission Card and a Mission object.
        /// </summary>
        /// <param name="p_missionDataConfig">Data with the config of this Mission.</param>
        /// <param name="p_position">Position of the Mission Card.</param>
        /// <returns></returns>
        public Mission CreateMission(MissionDataConfig p_missionDataConfig, Vector3 p_position, bool p_load)
        {
            // Every mission uses the same mission card config. The mission data's name and
            // description overwrite it on the card behaviour and on the card graphics.
            Card l_missionCard = Create(m_missionCard, p_position, 0, 2, true);
            l_missionCard.CardBehavior.SetName(p_missionDataConfig.newMissionName);
            l_missionCard.CardBehavior.SetDescription(p_missionDataConfig.newDescription);
            l_missionCard.Graphics.ChangeCardName(p_missionDataConfig.newMissionName);

            // The mission object is parented under its card with an identity local transform, so
            // it moves with the card. The card and the mission then reference each other.
            Mission l_mission = InstantiatorManager.Instance.Instantiate(m_missionPrefab, l_missionCard.transform);
            l_mission.transform.localPosition = Vector3.zero;
            l_mission.transform.localRotation = Quaternion.identity;
            l_mission.transform.localScale = Vector3.one;
            l_mission.Card = l_missionCard;
            l_missionCard.Mission = l_mission;
            // When loading, the saved position is handed to the mission. A new mission receives
            // Vector3.zero instead.
            l_mission.StartMission(p_missionDataConfig, p_load ? p_position : Vector3.zero);

            return l_mission;
        }
        #endregion

        #region FakeSolbevio

        /// <summary>
        /// One-shot flag. CreateFake sets it and the full Create clears it immediately, so only the
        /// next creation is treated as fake.
        /// </summary>
        private bool l_fakeCard;

        /// <summary>
        /// Creates a fake card using a fake battle card for now.
        /// </summary>
        /// <param name="p_cardDataConfig">ID of the prefab where this instance'll come from.</param>
        /// <param name="p_creatorPosition">Position of the card.</param>
        /// <param name="p_minOffset">Min offset to create the card.</param>
        /// <param name="p_maxOffset">Max offset to create the card.</param>
        /// <param name="p_anim">Plays the jump anim?</param>
        public Card CreateFake(CardDataConfig p_cardDataConfig,
                                bool p_pacified,
                                Vector3 p_creatorPosition,
                                float p_minOffset = 0,
                                float p_maxOffset = 2,
                                bool p_anim = true)
        {
            // A fake card skips the level adjustment and the Stackpedia unlock that battle configs
            // get. Everything else in Create runs as usual.
            l_fakeCard = true;
            return Create(p_cardDataConfig, null, p_pacified, p_creatorPosition, p_minOffset, p_maxOffset, int.MinValue, p_anim);
        }

        #endregion

        /// <summary>
        /// Scratch fields reused by every Create call instead of locals.
        /// </summary>
        Card l_prefab, l_tempCard;

        Transform l_parent;

        /// <summary>
        /// Last Stacka card created. The OnStackaCreated raised after the jump reads this field
        /// when the animation ends, not when the card was made.
        /// </summary>
        private Card l_stackaCard;

        /// <summary>
        /// Creates a new card.
        /// </summary>
        /// <param name="p_cardDataConfig">ID of the prefab where this instance'll come from.</param>
        /// <param name="p_creatorPosition">Position of the card.</param>
        /// <param name="p_minOffset">Min offset to create the card.</param>
        /// <param name="p_maxOffset">Max offset to create the card.</param>
        public Card Create(CardDataConfig p_cardDataConfig,
                                bool p_pacified,
                                Vector3 p_creatorPosition,
                                float p_minOffset = 0,
                                float p_maxOffset = 2,
                                bool p_anim = true,
                                Board p_board = null,
                                bool p_fromPack = false,
                                bool p_forceSoot = false,
                                bool p_forceFoil = false,
                                bool p_forceShiny = false,
                                bool p_loaded = false,
                                bool p_reward = false,
                                int p_level = int.MinValue,
                                bool p_forceGolden = false)
        {
            // Forwards to the full overload with no base attributes. p_level lands in
            // levelThatEvolved.
            return Create(p_cardDataConfig, null, p_pacified, p_creatorPosition, p_minOffset, p_maxOffset, p_level, p_anim, p_board, p_fromPack, p_forceSoot, p_forceFoil, p_forceShiny: p_forceShiny, p_loaded : p_loaded, p_reward : p_reward, p_forceGolden: p_forceGolden);
        }

        /// <summary>
        /// Scratch position used by CreatePack.
        /// </summary>
        Vector3 l_position;

        /// <summary>
        /// Creates a new card.
        /// </summary>
        /// <param name="p_cardDataConfig">ID of the prefab where this instance'll come from.</param>
        /// <param name="creatorPosition">Position of the card.</param>
        /// <param name="minOffset">Min offset to create the card.</param>
        /// <param name="maxOffset">Max offset to create the card.</param>
        public Card Create(CardDataConfig p_cardDataConfig,
                            Attributes baseAttributes,
                            bool pacified,
                            Vector3 creatorPosition,
                            float minOffset = 0,
                            float maxOffset = 2,
                            int levelThatEvolved = int.MinValue,
                            bool p_anim = true,
                            Board p_board = null,
                            bool p_fromPack = false,
                            bool p_forceSoot = false,
                            bool p_forceFoil = false,
                            Card.EggStats p_eggStats = new Card.EggStats(),
                            bool p_forceShiny = false,
                            bool p_loaded = false,
                            bool p_reward = false,
                            bool p_forceNormal = false,
                            bool p_forceGolden = false)
        {
            // The fake flag is copied and reset before anything else, so a nested Create made
            // during this one is not treated as fake.
            bool temp = l_fakeCard;
            l_fakeCard = false;
            bool l_isStacka = p_cardDataConfig is StackaCardDataConfig;
            
            creatorPosition.z = m_baseZ;

            // The checks run in order: Stacka first, then battle, then the plain card prefab as
            // the default.
            l_prefab = p_cardDataConfig is StackaCardDataConfig ? m_stackaCardPrefab : 
                       p_cardDataConfig is BattleCardDataConfig ? m_battleCardPrefab :
                       m_cardPrefab;

            // With an explicit board, the parent is the board parent nearest that board's
            // position. Otherwise it is the one nearest the spawn point. ClosestBoard decides in
            // both cases.
            l_parent = p_board == null ? ClosestBoard(creatorPosition) : ClosestBoard(p_board.transform.position);

            if (p_cardDataConfig is BattleCardDataConfig h && !temp)
            {
                // Level-based evolutions start at least at their evolve level. For example, an
                // evolution whose base evolves at 16 that arrives with the default int.MinValue is
                // created at 16. Any level still negative after this becomes 0, so a plain battle
                // card with the default level starts at 0.
                if (h.IsEvolution && h.BaseBattleCardData.EvolutionType == EvolutionType.Level && levelThatEvolved < h.BaseBattleCardData.LevelToEvolve)
                {
                    levelThatEvolved = h.BaseBattleCardData.LevelToEvolve;
                }

                if (levelThatEvolved < 0)
                {
                    levelThatEvolved = 0;
                }

                // Only fresh, non-loaded battle cards unlock their Stackpedia entry, and the entry
                // is tagged with the current board's route config.
                if (!p_loaded)
                {
                    UIManager.Instance.Stackpedia.Unlock(h, Board.Current.routeDataConfig);
                }
            }

            // The card is instantiated directly under its board parent at the spawn point, and the
            // creation effect plays before any data is defined on it.
            l_tempCard = InstantiatorManager.Instance.Instantiate(l_prefab, creatorPosition, l_parent);
            l_tempCard.Graphics.PlayCreationVFX();

            // Blueprint reveals coming from the card are relayed outward through
            // onRevealBlueprint.
            l_tempCard.onRevealBlueprint += RevealBlueprintEventListener;

            // Rarity priority is shiny, then foil, then normal, then a random roll from
            // CardRarityManager for the config's tag and pack origin (normal if the manager is
            // missing). Golden overrides all of these. A config that forbids foil turns a foil
            // result into normal, so forcing foil on such a config gives a normal card, while
            // golden and shiny stay.
            var l_rarity = p_forceShiny ? CardRarity.SHINY : p_forceFoil ? CardRarity.FOIL : p_forceNormal ? CardRarity.NORMAL : Singleton<CardRarityManager>.Instance != null ? Singleton<CardRarityManager>.Instance.GetRandCardRarity(p_cardDataConfig.Tag, p_fromPack) : CardRarity.NORMAL;
            l_rarity = p_forceGolden ? CardRarity.GOLDEN : l_rarity;

            if (l_rarity == CardRarity.FOIL && p_cardDataConfig.GetPreventItFromBeingFoil)
            {
                l_rarity = CardRarity.NORMAL;
            }

            l_tempCard.OnCreate();

            // p_reward and p_fromPack reach the card as a single combined flag. The last argument
            // tells it whether its parent is the hub parent.
            l_tempCard.DefineCardData(p_cardDataConfig, pacified, baseAttributes, levelThatEvolved, p_anim, m_cardCount, l_rarity, p_forceSoot, p_eggStats, p_reward | p_fromPack, p_loaded, l_parent == m_hubCardsParent);

            // Only pacified cards that come from rewards or packs are recorded as captured.
            if ((p_reward | p_fromPack) && pacified)
            {
                VerifySetSolbevioCaptured(p_cardDataConfig, l_rarity);
            }

            // These independent tag checks keep direct references to the most recent professor,
            // assistant, radio and Stacka cards and collect houses. A card with several flags sets
            // several of them.
            if (l_tempCard.CardBehavior.Tag.HasFlag(CardTag.Professor))
            {
                m_professorCard = l_tempCard;
            }

            if (l_tempCard.CardBehavior.Tag.HasFlag(CardTag.Assistant))
            {
                m_assistantCard = l_tempCard;
            }

            if (l_tempCard.CardBehavior.Tag.HasFlag(CardTag.House) && !m_houseCards.Contains(l_tempCard))
            {
                m_houseCards.Add(l_tempCard);
            }

            if (l_tempCard.CardBehavior.Tag.HasFlag(CardTag.Radio))
            {
                m_radioCard = l_tempCard;
            }

            if (l_isStacka)
            {
                l_stackaCard = l_tempCard;
            }

            // Once the card data is defined, the components matching the card's tags are attached
            // before the jump starts and before any event fires.
            ExecuteTagCreationInteractions(l_tempCard);

            if (p_anim)
            {
                // With animation, OnStackaCreated and OnCardEndedJumpAnim wait until the jump
                // finishes. The landing is allowed to stack onto storage.
                new CardJumpAnimation(m_autoStackRange).AnimateToEmptySpotIfAny(l_tempCard, minOffset, maxOffset, (p_card) =>
                 {
                     if (l_isStacka && !p_loaded)
                     {
                         OnStackaCreated?.Invoke(TrainerCard, l_stackaCard);
                     }
                     OnCardEndedJumpAnim?.Invoke(p_card, p_fromPack);
                 }, p_canStackToStorage: true);
            }

            else
            {
                // Without animation, OnStackaCreated fires immediately and OnCardEndedJumpAnim
                // never fires for this card.
                if (l_isStacka && !p_loaded)
                {
                    OnStackaCreated?.Invoke(TrainerCard, l_stackaCard);
                }
            }

            // The card goes into a board list before the creation events, so handlers and the
            // Solbevio count see it.
            AddCardOnBoardList(l_tempCard, l_parent);
            onCreateCard?.Invoke(l_tempCard);
            onAddCardToBoard?.Invoke(l_tempCard, GetBoardByTransform(l_parent));
            UpdatePlayerSolbevioCount();

            // Loaded cards do not advance the counter, because Load restores it from the save
            // instead.
            if (!p_loaded)
            {
                m_cardCount++;
            }

            return l_tempCard;
        }

        /// <summary>
        /// Maps a board parent back to its Board. Anything that is not a route parent, null
        /// included, maps to the hub.
        /// </summary>
        private Board GetBoardByTransform(Transform p_transform)
        {
            if (p_transform == m_routeCardsAParent)
            {
                return Board.RouteA;
            }

            else if (p_transform == m_routeCardsBParent)
            {
                return Board.RouteB;
            }

            else
            {
                return Board.Hub;
            }
        }

        /// <summary>
        /// Creates a card in the next frame to avoid recreations
        /// </summary>
        /// <param name="p_cardDataConfig">Card data</param>
        public void CreateInNextFrame(CardDataConfig p_cardDataConfig,
                                     bool p_pacified,
                                     Vector3 p_creatorPosition,
                                     float p_minOffset = 0,
                                     float maxOffset = 2,
                                     bool p_setRarity = false,
                                     CardRarity p_rarity = CardRarity.NORMAL,
                                     bool l_corrupted = false,
                                     Card.EggStats p_eggStats = new Card.EggStats(),
                                     List<Card> p_housedSolbevios = null,
                                     int p_level = int.MinValue,
                                     int p_equipmentLevel = int.MinValue,
                                     bool p_reward = false)
        {
            // The coroutine runs on this component, so the card is only created if this object
            // stays active until the end of the frame.
            StartCoroutine(CreateInNextFrameCoroutine(p_cardDataConfig,
                                                      p_pacified,
                                                      p_creatorPosition,
                                                      p_minOffset,
                                                      maxOffset,
                                                      p_setRarity,
                                                      p_rarity,
                                                      l_corrupted,
                                                      p_eggStats,
                                                      p_housedSolbevios,
                                                      p_level,
                                                      p_equipmentLevel,
                                                      p_reward));
        }

        /// <summary>
        /// Creates the in next frame coroutine.
        /// </summary>
        /// <returns>The in next frame coroutine.</returns>
        /// <param name="p_cardDataConfig">Card data config.</param>
        /// <param name="p_pacified">If set to <c>true</c> p_pacified.</param>
        /// <param name="p_creatorPosition">Creator position.</param>
        /// <param name="p_minOffset">Minimum offset.</param>
        /// <param name="maxOffset">Max offset.</param>
        /// <param name="p_setRarity">If set to <c>true</c> p_set rarity.</param>
        /// <param name="p_rarity">Rarity.</param>
        /// <param name="l_corrupted">If set to <c>true</c> l_corrupted.</param>
        /// <param name="p_eggStats">Egg stats.</param>
        /// <param name="p_housedSolbevios">Housed solbevios.</param>
        /// <param name="p_level">Level.</param>
        /// <param name="p_equipmentLevel">Equipment level.</param>
        IEnumerator CreateInNextFrameCoroutine(CardDataConfig p_cardDataConfig,
                                              bool p_pacified,
                                              Vector3 p_creatorPosition,
                                              float p_minOffset = 0,
                                              float maxOffset = 2,
                                              bool p_setRarity = false,
                                              CardRarity p_rarity = CardRarity.NORMAL,
                                              bool l_corrupted = false,
                                              Card.EggStats p_eggStats = new Card.EggStats(),
                                              List<Card> p_housedSolbevios = null,
                                              int p_level = int.MinValue,
                                              int p_equipmentLevel = int.MinValue,
                                              bool p_reward = false)
        {
            // Yield to the end of the frame
            yield return new WaitForEndOfFrame();
            
            // The card is created with the jump animation and a random rarity, and p_setRarity
            // replaces that rarity afterwards. p_level goes to levelThatEvolved, so the evolution
            // floor and the clamp to 0 still apply.
            var card = Create(p_cardDataConfig,
                        null,
                        p_pacified,
                        p_creatorPosition,
                        p_minOffset,
                        maxOffset,
                        p_level,
                        p_anim: true,
                        p_eggStats: p_eggStats,
                        p_reward: p_reward);
            
            // Housed Solbevios are added only while the house has free slots; any extra ones are
            // left out.
            if (p_housedSolbevios != null && card.CardBehavior.Tag.HasFlag(CardTag.House))
            {
                if (card.HouseComponent != null)
                {
                    for (var i = 0; i < p_housedSolbevios.Count; i++)
                    {
                        if (!card.HouseComponent.HasAvailableSlot())
                        {
                            break;
                        }
                        card.HouseComponent.Populate(p_housedSolbevios[i]);
                    }
                }
            }

            // int.MinValue marks that there is no saved equipment level, so the equipment keeps
            // its configured level.
            if (card.CardBehavior.Tag.HasFlag(CardTag.Equipment) && p_equipmentLevel != int.MinValue)
            {
                if (card.Equipment != null)
                {
                    card.Equipment.SetLevel(p_equipmentLevel);
                }
            }

            if (p_setRarity)
            {
                // The fighter's base attributes are passed when the card has a fighter. Non-battle
                // cards pass null.
                card.ChangeCardRarity(p_rarity, card.Fighter?.BaseAttributes);
            }
            
            // Wait until the card is active
            while (!card.gameObject.activeInHierarchy)
            {
                yield return null;
            }
            
            // Corruption is applied only after the card becomes active in the hierarchy, which may
            // be several frames after it was created.
            if (l_corrupted)
            {
                card.SetCorrupted();
            }
        }

        /// <summary>
        /// Does things when the passed card has tag.
        /// </summary>
        /// <param name="p_card">Card to be evaluated.</param>
        private void ExecuteTagCreationInteractions(Card p_card)
        {
            // Each tag check is independent, so a card with several flags receives several
            // components. Each component is parented under the card.
            if (p_card.CardBehavior.Tag.HasFlag(CardTag.House))
            {
                var l_house = InstantiatorManager.Instance.Instantiate(m_housePrefab, p_card.transform);
                l_house.Initialize();
                l_house.LinkTo(p_card);
            }

            if (p_card.CardBehavior.Tag.HasFlag(CardTag.Route))
            {
                // The route's unlocker decides whether a block is attached. RouteUnlocker.None
                // means the route card gets no RouteBlock.
                var l_unlocker = m_routesCatalogue.GetRouteByCard(p_card.CardBehavior.Config).routeUnlocker;
                if (l_unlocker != RouteUnlocker.None)
                {
                    RouteBlock l_routeBlock = InstantiatorManager.Instance.Instantiate(m_routeBlockPrefab, p_card.transform);
                    l_routeBlock.LinkTo(p_card, l_unlocker);
                }
            }

            if (p_card.CardBehavior.Tag.HasFlag(CardTag.Trainer) || p_card.CardBehavior.Tag.HasFlag(CardTag.TrainerOpponent))
            {
                // Only the Trainer flag marks an ally. An opponent gets a non-ally Trainer
                // component and leaves m_trainerCard unchanged.
                bool l_ally = p_card.CardBehavior.Tag.HasFlag(CardTag.Trainer);

                m_trainerCard = l_ally ? p_card : m_trainerCard;
                var l_trainerObject = InstantiatorManager.Instance.Instantiate(m_trainerPrefab, p_card.transform);
                if (l_trainerObject == null || l_trainerObject.transform == null)
                {
                    Debug.Log("TRAINER IS NULL");
                }
                if (l_trainerObject.transform == null)
                {
                    Debug.Log("TRAINER TRANSFORM IS NULL");
                }
                l_trainerObject.transform.localPosition = Vector3.zero;
                l_trainerObject.IsAlly = l_ally;
                l_trainerObject.SetCard(p_card);
                p_card.TrainerComponent = l_trainerObject;
            }

            if (p_card.CardBehavior.Tag.HasFlag(CardTag.Trader))
            {
                var l_targetCatalogue = InstantiatorManager.Instance.Instantiate(m_traderPrefab, p_card.transform);
                l_targetCatalogue.Card = p_card;
                l_targetCatalogue.transform.localPosition = Vector3.zero;
                p_card.TraderComponent = l_targetCatalogue;
            }

            if (p_card.CardBehavior.Tag.HasFlag(CardTag.Gym))
            {
                // Gym cards reuse the Trainer type with their own prefab and also fill
                // TrainerComponent. If a card has both flags, this replaces the trainer component
                // set above.
                Trainer l_gymTrainer = InstantiatorManager.Instance.Instantiate(m_gymPrefab, p_card.transform) as Trainer;
                l_gymTrainer.transform.localPosition = Vector3.zero;
                l_gymTrainer.transform.localScale = Vector3.one;
                l_gymTrainer.SetCard(p_card);
                p_card.TrainerComponent = l_gymTrainer;
            }

            if (p_card.CardBehavior.Tag.HasFlag(CardTag.Equipment))
            {
                var l_equipment = InstantiatorManager.Instance.Instantiate(m_equipmentPrefab, p_card.transform);
                // The equipment is configured against its card before it is centred on it and
                // stored as the card's Equipment.
                l_equipment.ConfigureEquipment(p_card);
                l_equipment.transform.localPosition = Vector3.zero;
                p_card.Equipment = l_equipment;
            }

            if (p_card.CardBehavior.Tag.HasFlag(CardTag.CardStorage))
            {
                var l_storageObject = InstantiatorManager.Instance.Instantiate(m_storagePrefab, p_card.transform);
                l_storageObject.Setup(p_card);
                l_storageObject.transform.localPosition = Vector3.zero;
                p_card.StorageComponent = l_storageObject;
            }

            if (p_card.CardBehavior.Tag.HasFlag(CardTag.Radio))
            {
                // The radio component is centred on the card, stored on it, and then given its
                // card reference.
                var l_radioObject = InstantiatorManager.Instance.Instantiate(m_radioComponentPrefab, p_card.transform);
                l_radioObject.transform.localPosition = Vector3.zero;
                p_card.RadioComponent = l_radioObject;
                p_card.RadioComponent.SetCard(p_card);
            }
        }

        /// <summary>
        /// Creates a pack.
        /// </summary>
        /// <param name="packDataConfig">ID of the prefab where this instance'll come from.</param>
        /// <param name="creatorPosition">Position to spawn this pack at.</param>
        /// <param name="storeIndex">Index of the store it was bought from, or -1.</param>
        /// <param name="loaded">Was loaded from the save file?</param>
        /// <param name="p_firstBoughtPack">Is this the first bought pack?</param>

        public Pack CreatePack(PackDataConfig packDataConfig,
                                     Vector3 creatorPosition,
                                     int storeIndex = -1,
                                     bool loaded = false,
                                     bool p_firstBoughtPack = false)
        {
            // Packs follow the same depth rule as cards: x and y come from the spawn point and z
            // becomes m_baseZ.
            l_position = creatorPosition;
            l_position.z = m_baseZ;

            Transform l_board = ClosestBoard(creatorPosition);

            Pack l_newPack = InstantiatorManager.Instance.Instantiate(m_packPrefab, l_position, l_board);
            // Only store purchases pass a non-negative index, and only those purchases play the
            // bought animation.
            if (storeIndex >= 0)
            {
                l_newPack.PlayBoughtPack();
            }

            // Every pack receives the first-pack idea card config along with the first-bought
            // flag.
            l_newPack.DefinePackData(packDataConfig, loaded, p_firstBoughtPack, m_firstPackIdeaCard);
            // Mission requests from the pack go to RequestMissionCreation, which raises them again
            // through onRequestMissionCreation.
            l_newPack.onRequestMissionCreation.AddListener(RequestMissionCreation);

            OnCreatePack?.Invoke(l_newPack);
            // Filing the pack also subscribes to its despawn, so the pack leaves the lists when it
            // goes away.
            AddPackOnBoardList(l_newPack, l_board);

            return l_newPack;
        }

        /// <summary>
        /// Delegate to fire when a pack is despawning entirely by animation end.
        /// </summary>
        public Action<Pack> OnDespawnPack;

        /// <summary>
        /// Delegate to fire when a pack is despawning 
        /// entirely but the player has OPENED the Pack.
        /// </summary>
        public Action<Pack> OnFinishOpeningPack;

        /// <summary>
        /// Scratch counters written while saving the backpack and read back while loading it.
        /// </summary>
        [SaveSerializable]
        private int l_backpackCount;

        [SaveSerializable]
        private int l_backpackSlotCount;

        /// <summary>
        /// Tent position read from the save. Zero means no tent was saved.
        /// </summary>
        private Vector3 l_tentPosition = Vector3.zero;

        /// <summary>
        /// Last tent created.
        /// </summary>
        public Tent Tent
        {
            get
            {
                return l_tent;
            }
        }

        private Tent l_tent;

        /// <summary>
        /// The default argument Vector3.zero stands for m_tentPosition, so a tent cannot be
        /// requested at the world origin itself. The tent is parented to the hub, stored as Tent,
        /// and the static TENT_CREATED flag is raised.
        /// </summary>
        public Tent CreateTent(Vector3 p_tentSpawnPosition=default)
        {
            if (p_tentSpawnPosition == default)
            {
                p_tentSpawnPosition = m_tentPosition;
            }
            l_tent = InstantiatorManager.Instance.Instantiate(m_tentPrefab, p_tentSpawnPosition, m_hubCardsParent);
            IsTentCreated.TENT_CREATED = true;

            return l_tent;
        }
        /// <summary>
        /// The radio card spawns at the tent spot with zero offset. Passing Board.Hub makes its
        /// parent the board parent nearest the hub.
        /// </summary>
        public void CreateRadioCard()
        {
            Create(m_radioCardConfig, false, m_tentPosition, 0, 0, true, Board.Hub);
        }

        private Card l_stacka;

        /// <summary>
        /// Spawns a capture target at the requested rarity. NORMAL, FOIL and SHINY are forced, and
        /// any other rarity falls back to the random roll. The card is knocked unconscious
        /// immediately, which needs a config that produces a Fighter.
        /// </summary>
        public void CreateLegendarySolbevioToCapture(CardDataConfig p_cardData, 
                                                     Vector3 p_position,
                                                     CardRarity p_rarity,
                                                     int p_level)
        {
            if (p_cardData == null)
            {
                return;
            }
            
            l_stacka = Create(p_cardData, null, false, p_position, 0, 2, p_level, p_forceFoil: p_rarity == CardRarity.FOIL, p_forceShiny: p_rarity == CardRarity.SHINY,  p_forceNormal: p_rarity == CardRarity.NORMAL);
            l_stacka.Fighter.TriggerUnconscious();
        }

        /// <summary>
        /// Scratch fields reused by ClosestBoard.
        /// </summary>
        Dictionary<Transform, float> l_boardDistances;

        IEnumerator<KeyValuePair<Transform, float>> l_enumerator;

        Transform l_closestT;

        float l_distance;

        /// <summary>
        /// Returns the board parent nearest the position, measuring only x and y. The hub is the
        /// starting candidate and only a strictly shorter distance replaces it, so ties go to the
        /// hub. With distances of hub 5, route A 3 and route B 8, route A wins.
        /// </summary>
        private Transform ClosestBoard(Vector2 p_position)
        {
            l_boardDistances = new Dictionary<Transform, float>()
            {
                { m_hubCardsParent, Vector2.Distance(p_position, m_hubCardsParent.position)},
                {m_routeCardsAParent, Vector2.Distance(p_position, m_routeCardsAParent.position) },
                {m_routeCardsBParent, Vector2.Distance(p_position, m_routeCardsBParent.position) }
            };

            l_closestT = m_hubCardsParent;

            l_distance = l_boardDistances[m_hubCardsParent];

            l_enumerator = l_boardDistances.GetEnumerator();

            while (l_enumerator.MoveNext())
            {
                if (l_enumerator.Current.Value < l_distance)
                {
                    l_closestT = l_enumerator.Current.Key;
                    l_distance = l_enumerator.Current.Value;
                }
            }

            return l_closestT;
        }

        /// <summary>
        /// Tries to allocate a Solbevio (Card) to a empty FamilyHouse when it's created.
        /// </summary>
        /// <param name="p_card">Card that was just created.</param>
        public void TryAllocateHouse(Card p_card)
        {
            // A card is made active only when TeamManager finds a free house for it. Otherwise it
            // is made inactive.
            if (TeamManager.Instance.FindAvailableHouseFor(p_card) != null)
            {
                p_card.MakeActive();
            }

            else
            {
                p_card.MakeInactive();
            }
        }

        /// <summary>
        /// Relays a card's blueprint reveal to onRevealBlueprint listeners.
        /// </summary>
        private void RevealBlueprintEventListener(BlueprintCardDataConfig p_blueprintCardDataConfig)
        {
            onRevealBlueprint?.Invoke(p_blueprintCardDataConfig);
        }

        #region  Board methods

        /// <summary>
        /// Starts the setup process to change to a new board.
        /// </summary>
        /// <param name="p_board">Board that we're going to.</param>
        public void StartChangeBoard(BoardName p_board)
        {
            // Going to the hub only shows the hub parent again. The routes stay active until
            // FinishChangeBoard hides them, so both boards are visible between the two calls.
            m_changingToHub = p_board == BoardName.HUB;
            
            if (m_changingToHub)
            {
                m_hubCardsParent.gameObject.SetActive(true);
                return;
            }

            // Any board name other than HUB or A selects route B.
            m_routeInUseCardsParent = p_board == BoardName.A ? m_routeCardsAParent : m_routeCardsBParent;
            m_routeInUseCardsParent.gameObject.SetActive(true);
        }

        /// <summary>
        /// Sets the card that were loaded before the screen fade to the correct board.
        /// </summary>
        /// <param name="p_card">Card to be added in the hub cards transform.</param>
        public void SetCardToHub(Card p_card)
        {
            // Reparents the card to the hub and files it in the hub list, which also takes it out
            // of the route list.
            p_card.transform.SetParent(m_hubCardsParent);
            AddCardOnBoardList(p_card, m_hubCardsParent);
        }

        /// <summary>
        /// Finish the setup process to change to a new board.
        /// </summary>
        public void FinishChangeBoard()
        {
            // This must follow StartChangeBoard, since it relies on m_changingToHub and
            // m_routeInUseCardsParent set there. The hub parent is never hidden here.
            Transform l_routeNotInUse;
            if (m_changingToHub)
            {
                m_routeCardsAParent.gameObject.SetActive(false);
                m_routeCardsBParent.gameObject.SetActive(false);
                m_isInHub = true;
                return;
            }

            l_routeNotInUse = m_routeInUseCardsParent == m_routeCardsAParent ? m_routeCardsBParent : m_routeCardsAParent;
            l_routeNotInUse.gameObject.SetActive(false);
            m_isInHub = false;
        }

        /// <summary>
        /// Tell the Creator that we're in Hub.
        /// </summary>
        public void SetIsInHub()
        {
            // Sets only the flag. No parent is shown or hidden.
            m_isInHub = true;
        }

        Transform l_routeNotInUse;

        /// <summary>
        /// Unload the unused route board to avoid all the stuff being updated
        /// e.g Solbevio rerolling.
        /// </summary>
        public void UnloadUnusedRouteBoard()
        {
            // Skipped until IS_GAME_LOADED is set, so no board is emptied while the save is still
            // being restored.
            if (!IsSaveLoading.IS_GAME_LOADED)
            {
                return;
            }

            Transform l_child;

            // If we're in hub, the route A and route B can get unloaded.
            if (m_isInHub)
            {
                // Children are destroyed from the last index down, so the indices still to visit
                // stay valid even if a destroy detaches a child at once.
                for (int i = m_routeCardsAParent.childCount - 1; i >= 0; i--)
                {
                    l_child = m_routeCardsAParent.GetChild(i);

                    InstantiatorManager.Instance.Destroy(l_child.GetComponent<IInstance>(), l_child.gameObject);
                }

                for (int i = m_routeCardsBParent.childCount - 1; i >= 0; i--)
                {
                    l_child = m_routeCardsBParent.GetChild(i);

                    InstantiatorManager.Instance.Destroy(l_child.GetComponent<IInstance>(), l_child.gameObject);
                }

                return;
            }

            // On a route, only the parent of the other route is emptied.
            l_routeNotInUse = m_routeInUseCardsParent == m_routeCardsAParent ? m_routeCardsBParent : m_routeCardsAParent;

            for (int i = l_routeNotInUse.childCount - 1; i >= 0; i--)
            {
                l_child = l_routeNotInUse.GetChild(i);

                InstantiatorManager.Instance.Destroy(l_child.GetComponent<IInstance>(), l_child.gameObject);
            }
        }

        List<Card> l_boardsInRoutesCards;

        /// <summary>
        /// Bring the badges that're in Board A and B 
        /// to the current board when a new hub is created.
        /// </summary>
        /// <param name="p_boardPosition">Position of the new Route.</param>
        public void BringBadgesToCurrentBoard(Vector3 p_boardPosition)
        {
            // Each badge is moved with the offset ignored and then placed exactly on the new board
            // position, so all badges land on that one point.
            l_boardsInRoutesCards = CardsInBoardManager.Instance.GetBadgesInRouteBoards();

            for (int i = 0; i < l_boardsInRoutesCards.Count; i++)
            {
                BringCardToCurrentBoard(l_boardsInRoutesCards[i], p_boardPosition, true);
                l_boardsInRoutesCards[i].transform.position = p_boardPosition;
            }
        }

        /// <summary>
        /// Brings the trainer card to the current board. It's placed at the board position, so it
        /// never ends up outside of the world bounds.
        /// </summary>
        /// <param name="p_boardPosition"></param>
        public void BringTrainerCardToCurrentBoard(Vector3 p_boardPosition)
        {
            // Any task running on the trainer's stack is stopped and unlinked before the card
            // leaves its board.
            m_trainerCard?.Stackable?.CardTask?.Stop(false, p_unlinkTask: true);

            if (m_trainerCard != null)
            {
                // Ignoring the offset zeroes the card's local position, and the world position is
                // then set to the board position.
                BringCardToCurrentBoard(m_trainerCard, p_boardPosition, p_ignoreOffset: true);
                m_trainerCard.transform.position = p_boardPosition;
            }
        }

        Transform l_newBoard;

        /// <summary>
        /// Brings a card nearby the Tent, which is the entrance door at the hub.
        /// </summary>
        /// <param name="p_card">Card that'll be brought.</param>
        /// <param name="p_newBoardPosition">Position of the new board.</param>
        /// <param name="p_ignoreOffset">Ignores the world offset to tp the card?</param>
        public void BringCardToCurrentBoard(Card p_card, Vector3 p_newBoardPosition, bool p_ignoreOffset = false)
        {
            // The target is the hub parent while in the hub, and otherwise the route parent chosen
            // by StartChangeBoard.
            l_newBoard = m_isInHub ? m_hubCardsParent : m_routeInUseCardsParent;
            MoveCardToBoard(p_card, l_newBoard, p_newBoardPosition, p_ignoreOffset);
        }

        /// <summary>
        /// Scratch fields reused by MoveCardToBoard.
        /// </summary>
        Card l_tempCard2;

        Stackable l_stackable;

        Vector3 l_offset;

        EquipmentBehavior l_tempEquipBehavior;

        public void BringCardsToCurrentBoard(List<(ICard card, GameObject gameObject)> p_cards)
        {
             // Unlike MoveCardToBoard, this keeps world positions and does not detach stacks. Only
             // the parent, the list and the CardsInBoardManager entry change. An entry that is not
             // a Card ends the whole loop, leaving later entries where they are.
             if (p_cards != null && p_cards.Count > 0)
            {
                Transform l_currentBoard = m_isInHub ? m_hubCardsParent : m_routeInUseCardsParent;

                for (var i = 0; i < p_cards.Count; i++)
                {
                    Card l_cardToBring = p_cards[i].card as Card;

                    if (l_cardToBring == null)
                    {
                        return;
                    }

                    l_cardToBring.transform.SetParent(l_currentBoard);
                    AddCardOnBoardList(l_cardToBring, l_currentBoard);
                    CardsInBoardManager.Instance.UpdateBoardForCard(l_cardToBring);

                    var l_equipBehavior = l_cardToBring.EquipmentBehavior;

                    if (l_equipBehavior != null)
                    {
                        // Equipped cards follow their holder to the same parent, list and board
                        // entry.
                        for (var j = 0; j < l_equipBehavior.CurrentEquipments.Count; j++)
                        {
                            l_equipBehavior.CurrentEquipments[j].Card.transform.SetParent(l_currentBoard);
                            AddCardOnBoardList(l_equipBehavior.CurrentEquipments[j].Card, l_currentBoard);
                            CardsInBoardManager.Instance.UpdateBoardForCard(l_equipBehavior.CurrentEquipments[j].Card);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Brings a card nearby the Tent, which is the entrance door at the hub.
        /// </summary>
        /// <param name="p_card">Card that'll be brought.</param>
        /// <param name="p_newBoardPosition">Position of the new board.</param>
        public void BringCardToHub(Card p_card, Vector3 p_newBoardPosition)
        {
            // Moves to the hub always apply the world offset.
            MoveCardToBoard(p_card, m_hubCardsParent, p_newBoardPosition);
        }

        /// <summary>
        /// Moves a card to a new board.
        /// </summary>
        /// <param name="p_card">Card that'll be moved.</param>
        /// <param name="p_boardT">Board to be moved.</param>
        /// <param name="p_newBoardPosition">Position of the new board.</param>
        /// <param name="p_ignoreOffset">Ignores the world offset to tp the card?</param>
        private void MoveCardToBoard(Card p_card, Transform p_boardT, Vector3 p_newBoardPosition, bool p_ignoreOffset = false)
        {
            // A card already under the target parent is left untouched, including its position.
            if (p_card.transform.parent != p_boardT)
            {
                l_tempCard2 = p_card;
                l_stackable = l_tempCard2.Stackable;

                // Both the card and the card stacked on it are detached first, so the card travels
                // alone.
                l_stackable.Detach(true);

                if (l_stackable.Child != null)
                {
                    l_stackable.Child.Detach(true);
                }

                CardsInBoardManager.Instance.UpdateBoardForCard(p_card);

                // Add the remaining world offset.
                if (!p_ignoreOffset)
                {
                    // The card keeps its place relative to the board. Leaving a board at (0,0) for
                    // one at (100,0), a card at (3,2) ends at (103,2).
                    l_offset = p_newBoardPosition - m_currentBoardPosition;
                    p_card.transform.position += l_offset;
                }

                p_card.transform.SetParent(p_boardT);
                AddCardOnBoardList(p_card, p_boardT);

                if (p_ignoreOffset)
                {
                    // With the offset ignored, the card lands on the origin of the board parent.
                    p_card.transform.localPosition = Vector3.zero;
                }
                
                l_tempEquipBehavior = l_tempCard2.EquipmentBehavior;

                if (l_tempEquipBehavior == null)
                {
                    return;
                }

                // Equipped cards are reparented and filed, but this method does not shift their
                // world position or update their board entry.
                for (int i = 0; i < l_tempEquipBehavior.CurrentEquipments.Count; i++)
                {
                    l_tempEquipBehavior.CurrentEquipments[i].Card.transform.SetParent(p_boardT);
                    AddCardOnBoardList(l_tempEquipBehavior.CurrentEquipments[i].Card, p_boardT);
                }
            }
        }

        /// <summary>
        /// Delegate to request a new Mission Card and a Mission Object.
        /// </summary>
        public Action<MissionDataConfig, Vector3, bool> onRequestMissionCreation;

        /// <summary>
        /// Request a MissionCard creation and passes all the data need for a Mission Object to be created.
        /// </summary>
        /// <param name="p_missionDataConfig">Data with the config of this Mission.</param>
        /// <param name="p_position">Position of the Mission Card.</param>
        /// <param name="p_load">Check if the this mission is being loaded or not.</param>
        public void RequestMissionCreation(MissionDataConfig p_missionDataConfig, Vector3 p_position, bool p_load = false)
        {
            // This only raises the request again. Creating the mission is left to whoever listens
            // to onRequestMissionCreation.
            onRequestMissionCreation?.Invoke(p_missionDataConfig, p_position, p_load);
        }

        #endregion

        #region Card In List Manage

        /// <summary>
        /// Only a direct child of the active board's parent counts as being on the current board. A
        /// card nested under another object does not.
        /// </summary>
        public bool IsCardInCurrentBoard(Card p_card)
        {
            return (m_isInHub && p_card.transform.parent == m_hubCardsParent) ||
                   (!m_isInHub && p_card.transform.parent == m_routeInUseCardsParent);
        }

        /// <summary>
        /// Adds the card to the list of the board it belongs to,
        /// removing it from the other board's list.
        /// </summary>
        /// <param name="p_card">Card to be added.</param>
        /// <param name="p_boardT">Board the card is in.</param>
        private void AddCardOnBoardList(Card p_card, Transform p_boardT)
        {
            // Keeps each card in exactly one of the two lists: the hub list for the hub parent,
            // and the route list for any other parent. Calling it again for the same card changes
            // nothing, thanks to the Contains checks.
            if (p_boardT == m_hubCardsParent)
            {
                if (!m_hubCards.Contains(p_card))
                {
                    m_hubCards.Add(p_card);
                }

                if (m_currentRouteCards.Contains(p_card))
                {
                    m_currentRouteCards.Remove(p_card);
                }

                return;
            }

            if (!m_currentRouteCards.Contains(p_card))
            {
                m_currentRouteCards.Add(p_card);
            }

            if (m_hubCards.Contains(p_card))
            {
                m_hubCards.Remove(p_card);
            }
        }

        /// <summary>
        /// Adds the pack to the list of the board it belongs to,
        /// removing it from the other board's list.
        /// </summary>
        /// <param name="p_pack">Pack to be added.</param>
        /// <param name="p_boardT">Board the pack is in.</param>
        private void AddPackOnBoardList(Pack p_pack, Transform p_boardT)
        {
            // Subscribes on every call. CreatePack calls this once per pack.
            p_pack.onDespawn += RemovePackFromBoardList;

            if (p_boardT == m_hubCardsParent)
            {
                if (!m_hubPacks.Contains(p_pack))
                {
                    m_hubPacks.Add(p_pack);
                }

                if (m_currentRoutePacks.Contains(p_pack))
                {
                    m_currentRoutePacks.Remove(p_pack);
                }

                return;
            }

            if (!m_currentRoutePacks.Contains(p_pack))
            {
                m_currentRoutePacks.Add(p_pack);
            }

            if (m_hubPacks.Contains(p_pack))
            {
                m_hubPacks.Remove(p_pack);
            }
        }

        /// <summary>
        /// Delegate for when a Solbevio (Card) evolves.
        /// </summary>
        public Action<BattleCardDataConfig, 
                      BattleCardDataConfig, 
                      Transform,
                      Action, 
                      CardRarity> onEvolveSolbevio;

        /// <summary>
        /// Delegate for when the player runs out of cards.
        /// </summary>
        public Action<Card, DialogConfig> onOutOfCardsEvent;

        /// <summary>
        /// Handle of the running out-of-cards coroutine. While it is non-null, no second event
        /// starts, and the coroutine clears it itself.
        /// </summary>
        Coroutine m_outOfCardsEvent;

        /// <summary>
        /// Scratch fields shared by the backpack, save and load routines below.
        /// </summary>
        int l_slotID;

        int l_hubCount, l_routeCount;

        int l_hubPackCount, l_routePackCount;

        int l_vanishCardsCount;

        CardDataConfig l_cardDataConfig;

        PackDataConfig l_packDataConfig;

        SaveReference l_reference;

        Vector3 l_positionLoad;

        Card l_newCard;

        Pack l_newPack;

        int l_count;

        RandomReward[] l_pack;

        /// <summary>
        /// Cards and packs restored by LoadTemporarilyVanished and handed to
        /// OnLoadTemporarilyDeactivateCards. This class appends to these lists and never clears
        /// them.
        /// </summary>
        List<Card> l_temporaryCards = new List<Card>();

        List<Pack> l_temporaryPacks = new List<Pack>();

        /// <summary>
        /// Access the WildSolbevioDescription
        /// </summary>
        public string WildSolbevioDescription
        {
            get
            {
                return m_newWildSolbevioDescription;
            }
        }

        /// <summary>
        /// Gets the instance of the current RouteCatalogue
        /// </summary>
        public RouteCatalogueConfig RouteCatalogue
        {
            get
            {
                return m_routesCatalogue;
            }
        }

        /// <summary>
        /// Gets the instance of trainer card
        /// </summary>
        public Card TrainerCard
        {
            get
            {
                return m_trainerCard;
            }
        }

        /// <summary>
        /// Gets the instance of professor card
        /// </summary>
        public Card ProfessorCard
        {
            get
            {
                return m_professorCard;
            }
        }

        /// <summary>
        /// Gets the instance of assistant card
        /// </summary>
        public Card AssistantCard
        {
            get
            {
                return m_assistantCard;
            }
        }

        /// <summary>
        /// Gets the instance of radio card
        /// </summary>
        public Card RadioCard
        {
            get
            {
                return m_radioCard;
            }
        }

        /// <summary>
        /// Scratch counter used by UpdatePlayerSolbevioCount.
        /// </summary>
        int l_solbevioCount;
        
        /// <summary>
        /// The current board position
        /// </summary>
        public Vector2 CurrentBoardPosition
        {
            // Stored as a Vector3 with z set to 0, because the setter takes a Vector2.
            set => m_currentBoardPosition = value;
            get => m_currentBoardPosition;
        }

        /// <summary>
        /// Awake for this instance.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();

            // Request for update Solbevio Count on the Player
            PlayerSolbevioCount.OnRequestChangeSolbevioCount += UpdatePlayerSolbevioCount;
        }

        /// <summary>
        /// Start for this instance.
        /// </summary>
        /// <returns></returns>
        protected override IEnumerator Start()
        {
            yield return base.Start();

            // Subscriptions are made after base.Start completes. The out-of-cards check runs at
            // each day start, book respawns go to TryRespawnBookCard, and cards set free from the
            // StackPC come back through CreateReward.
            Singleton<GameTime>.Instance.onStartDay += CheckIfHasEnoughCards;
            UIManager.Instance.OnTryRespawnBookCard += TryRespawnBookCard;
            UIManager.Instance.StackPcUI.OnSetFree += CreateReward;
        }

        /// <summary>
        /// Update the Solbevio Count.
        /// </summary>
        private void UpdatePlayerSolbevioCount()
        {
            // Counts every card in both lists whose Fighter is owned by the player, skipping cards
            // without a Fighter. Two owned fighters in the hub and one on a route give COUNT = 3.
            l_solbevioCount = 0;

            if (m_currentRouteCards != null)
            {
                for (int i = 0; i < m_currentRouteCards.Count; i++)
                {
                    if (m_currentRouteCards[i].Fighter == null)
                    {
                        continue;
                    }

                    if (m_currentRouteCards[i].Fighter.OwnedByPlayer)
                    {
                        l_solbevioCount++;
                    }
                }
            }

            if (m_hubCards != null)
            {
                for (int i = 0; i < m_hubCards.Count; i++)
                {
                    if (m_hubCards[i].Fighter == null)
                    {
                        continue;
                    }

                    if (m_hubCards[i].Fighter.OwnedByPlayer)
                    {
                        l_solbevioCount++;
                    }
                }
            }

            PlayerSolbevioCount.COUNT = l_solbevioCount;
        }

        /// <summary>
        /// Updates the Solbevio Count when the card's removed.
        /// </summary>
        /// <param name="p_card">Card that's removed from the lists.</param>
        public void OnDespawnCard(Card p_card)
        {
            // Removes the card from whichever list holds it, then recounts.
            if (m_currentRouteCards != null && m_currentRouteCards.Contains(p_card))
            {
                m_currentRouteCards.Remove(p_card);
            }

            if (m_hubCards != null && m_hubCards.Contains(p_card))
            {
                m_hubCards.Remove(p_card);
            }

            UpdatePlayerSolbevioCount();
        }

        /// <summary>
        /// Subscribed to GameTime's onStartDay. The bool argument is not read.
        /// </summary>
        private void CheckIfHasEnoughCards(bool p_value)
        {
            // The check is skipped before loading ends, before a Solbevio is chosen, and on day 1.
            if (!IsSaveLoading.IS_GAME_LOADED || !IsSolbevioSelected.SELECTED || Singleton<GameTime>.Instance.CurrentDay == 1)
            {
                return;
            }

            // Only one out-of-cards event runs at a time, the check applies only in the hub, and
            // any pack in the hub ends it early.
            if (m_outOfCardsEvent != null)
            {
                return;
            }

            if (!m_isInHub)
            {
                return;
            }

            if (m_hubPacks.Count > 0)
            {
                return;
            }

            // Money potential adds the remaining uses of Money cards, the sell price of sellable
            // cards and 1 per Trader, and one card can add to several of these. Reaching 3 returns
            // at once, so a Money card with 2 uses plus a Trader is already enough.
            int l_moneyCount = 0;

            for (int i = 0; i < m_hubCards.Count; i++)
            {
                if (m_hubCards[i].CardBehavior.Tag.HasFlag(CardTag.Money))
                {
                    l_moneyCount += m_hubCards[i].RemainingUses;
                }

                if (m_hubCards[i].CardBehavior.Config.Sellable)
                {
                    l_moneyCount += Singleton<CardRarityManager>.Instance.GetCardPrice(m_hubCards[i].CardBehavior.Config, m_hubCards[i].Rarity);
                }

                if (m_hubCards[i].CardBehavior.Tag.HasFlag(CardTag.Trader))
                {
                    l_moneyCount += 1;
                }

                if (l_moneyCount >= 3)
                {
                    return;
                }
            }

            // Backpack cards are counted the same way, continuing the running total from the hub.
            var cardsOnBPIterator = m_cardsOnBackpack.GetEnumerator();

            while (cardsOnBPIterator.MoveNext())
            {
                var cardsOnBP = cardsOnBPIterator.Current;
                for (int i = 0; i < cardsOnBP.Value.Count; i++)
                {
                    if (cardsOnBP.Value[i].CardBehavior.Tag.HasFlag(CardTag.Money))
                    {
                        l_moneyCount += cardsOnBP.Value[i].RemainingUses;
                    }

                    if (cardsOnBP.Value[i].CardBehavior.Config.Sellable)
                    {
                        l_moneyCount += Singleton<CardRarityManager>.Instance.GetCardPrice(cardsOnBP.Value[i].CardBehavior.Config, cardsOnBP.Value[i].Rarity);
                    }

                    if (cardsOnBP.Value[i].CardBehavior.Tag.HasFlag(CardTag.Trader))
                    {
                        l_moneyCount += 1;
                    }

                    if (l_moneyCount >= 3)
                    {
                        return;
                    }
                }
            }

            // Only with less than 3 across the hub and the backpack does the event start.
            m_outOfCardsEvent = StartCoroutine(OutOfCardsEvent());
        }

        IEnumerator OutOfCardsEvent()
        {
            // The event waits for the camera lock to clear and the queued actions (the tutorial's
            // steps among them) to end, then one more frame, before the dialog is raised.
            while (Solbevio.Utilities.CameraFocus.LOCKED || QueueGlobal.IsQueueRunning)
            {
                yield return null;
            }

            yield return null;

            // Clearing the handle afterwards lets a later day start a new event.
            onOutOfCardsEvent?.Invoke(m_professorCard, m_notEnoughCardsDialogConfig);
            m_outOfCardsEvent = null;
        }

        /// <summary>
        /// Grants three default money cards with the jump animation at the professor's position,
        /// which needs the professor card to exist.
        /// </summary>
        public void EndOutOfCardsEvent()
        {
            for (int i = 0; i < 3; i++)
            {
                Create(m_moneyCard, m_professorCard.transform.position, 0, 2, true);
            }
        }

        /// <summary>
        /// Removes the pack from the boards' list.
        /// </summary>
        /// <param name="p_pack">Pack to be removed.</param>
        /// <param name="p_finishedOpening">Has the player finished opening it?</param>
        private void RemovePackFromBoardList(Pack p_pack, bool p_finishedOpening)
        {
            // Both events fire before the pack leaves the lists, so handlers still find it filed.
            if (p_finishedOpening)
            {
                OnFinishOpeningPack?.Invoke(p_pack);
            }

            OnDespawnPack?.Invoke(p_pack);

            if (m_currentRoutePacks.Contains(p_pack))
            {
                m_currentRoutePacks.Remove(p_pack);
            }

            if (m_hubPacks.Contains(p_pack))
            {
                m_hubPacks.Remove(p_pack);
            }
        }

        public void EvolveSolbevio(BattleCardDataConfig p_previousCardDataConfig, BattleCardDataConfig p_newCardDataConfig, bool p_ownedByPlayer, Transform p_cardTransform, Action p_onEnd, CardRarity p_cardRarity = CardRarity.NORMAL)
        {
            // Evolutions of Solbevios the player does not own skip the listeners and finish at
            // once. For the player's own, the listeners receive p_onEnd and this method does not
            // call it.
            if (!p_ownedByPlayer)
            {
                p_onEnd?.Invoke();
                return;
            }

            onEvolveSolbevio?.Invoke(p_previousCardDataConfig, p_newCardDataConfig, p_cardTransform, p_onEnd, p_cardRarity);
        }
        #endregion

        #region Backpack

        /// <summary>
        /// Searches the list of every slot. The enumerator field is shared with GetCardsInBackpack.
        /// </summary>
        public bool IsInBackpack(Card p_card)
        {
            cardsInBP = m_cardsOnBackpack.GetEnumerator();

            while (cardsInBP.MoveNext())
            {
                if (cardsInBP.Current.Value.Contains(p_card))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the list of cards inside the backpack.
        /// </summary>
        /// <returns>List of cards in backpack.</returns>
        public List<Card> GetCardsInBackpack()
        {
            // The same list instance is cleared and refilled on every call, so a caller holding an
            // earlier result sees it change.
            cardsInBackpack.Clear();

            cardsInBP = m_cardsOnBackpack.GetEnumerator();

            while (cardsInBP.MoveNext())
            {
                cardsInBackpack.AddRange(cardsInBP.Current.Value);
            }

            return cardsInBackpack;
        }

        List<Card> cardsInBackpack = new List<Card>();

        IEnumerator<KeyValuePair<int, List<Card>>> cardsInBP;

        public void AddCardToBackpack(Card p_card, ICardSlot p_slot)
        {
            // Slots not found in UIManager's backpack slots are ignored.
            l_slotID = GetSlotID(p_slot);

            if (l_slotID == -1)
            {
                return;
            }

            // Removing the handlers before adding them keeps one subscription per handler when a
            // slot already has cards. A new slot subscribes directly.
            if (m_cardsOnBackpack.ContainsKey(l_slotID))
            {
                m_cardsOnBackpack[l_slotID].Add(p_card);
                p_slot.onRemoveCard -= ClearBackPackSlot;
                p_slot.onRemoveSingleCard -= RemoveCardFromBackpack;
            }

            else
            {
                m_cardsOnBackpack.Add(l_slotID, new List<Card> { p_card });
            }

            p_slot.onRemoveCard += ClearBackPackSlot;
            p_slot.onRemoveSingleCard += RemoveCardFromBackpack;
        }

        private void ClearBackPackSlot(ICardSlot p_slot, GameObject p_gameObject, bool p_playSFX, bool p_isAutoRemove)
        {
            l_slotID = GetSlotID(p_slot);

            if (l_slotID == -1)
            {
                return;
            }

            // Empties the whole list of the slot but keeps its key.
            m_cardsOnBackpack[l_slotID]?.Clear();
        }

        public void RemoveCardFromBackpack(ICardSlot p_slot, ICard p_card)
        {
            l_slotID = GetSlotID(p_slot);

            if (l_slotID == -1)
            {
                return;
            }

            // Removes only the given card from its slot's list.
            m_cardsOnBackpack[l_slotID].Remove((Card)p_card);
        }

        /// <summary>
        /// Matches by reference against UIManager.Instance.BackPackSlots after casting to CardSlot.
        /// The index found is the dictionary key, and -1 means not found.
        /// </summary>
        private int GetSlotID(ICardSlot p_cardSlot)
        {
            for (int i = 0; i < UIManager.Instance.BackPackSlots.Count; i++)
            {
                if (UIManager.Instance.BackPackSlots[i] == (CardSlot)p_cardSlot)
                {
                    return i;
                }
            }

            return -1;
        }
        #endregion

        #region StackPC
        int l_stackPcCardCount;

        List<ICard> l_stackPcCards;

        int l_stackPcCount;

        #endregion

        #region PackStore

        /// <summary>
        /// Hands the badge total to the PackStore on each instantiated store root, and then to
        /// SootManager.
        /// </summary>
        public void NotifyBadgeSpawned(int p_currentAmount)
        {
            for (var i = 0; i < UIManager.Instance.StoresUI.InstantiatedStoreRoots.Count; i++)
            {
                m_packStores.Add(UIManager.Instance.StoresUI.InstantiatedStoreRoots[i].GetComponent<PackStore>());
                m_packStores[i].OnBadgeSpawned(p_currentAmount);
            }

            SootManager.Instance.OnAddBadge(p_currentAmount);
        }

        public Action<CardDataConfig> OnLoadBadge;

        /// <summary>
        /// Relays a badge config restored from the save to OnLoadBadge listeners.
        /// </summary>
        public void LoadedBadge(CardDataConfig p_card)
        {
            OnLoadBadge?.Invoke(p_card);
        }

        /// <summary>
        /// Notifies the stores of how many badges the player has so the shelves
        /// can adjust.
        /// </summary>
        public void LoadBadgesCount(int p_currentAmount)
        {
            // Same store notification as NotifyBadgeSpawned, but without telling SootManager.
            for (var i = 0; i < UIManager.Instance.StoresUI.InstantiatedStoreRoots.Count; i++)
            {
                m_packStores.Add(UIManager.Instance.StoresUI.InstantiatedStoreRoots[i].GetComponent<PackStore>());
                m_packStores[i].OnBadgeSpawned(p_currentAmount);
            }
        }
        #endregion

        #region Money change

        private Dictionary<CardDataConfig, int> l_change = new Dictionary<CardDataConfig, int>();

        public void CreateMoney(int p_amount, Vector3 p_cardPosition)
        {
            // The shared l_change dictionary is refilled on each call. Then one card is created
            // per unit counted, with no jump offset.
            GetChange(p_amount, ref l_change);

            foreach (var l_keyValuePair in l_change)
            {
                for (int j = 0; j < l_keyValuePair.Value; j++)
                {
                    Create(l_keyValuePair.Key, p_cardPosition, 0, 0);
                }
            }
        }

        /// <summary>
        /// Greedy change making: denominations are sorted from largest to smallest and each takes
        /// as many whole units as fit. With values 10, 5 and 1, an amount of 27 gives two 10s, one
        /// 5 and two 1s. A remainder smaller than every value is left unpaid.
        /// </summary>
        private void GetChange(int p_amount, ref Dictionary<CardDataConfig, int> p_change)
        {
            p_change.Clear();

            // The sort reorders m_moneyCards in place, and the same order results on every call.
            m_moneyCards.Sort(delegate(CardDataConfig a, CardDataConfig b)
            {
                return b.Value.CompareTo(a.Value);
            });

            for (int i = 0; i < m_moneyCards.Count; i++)
            {
                if (p_amount <= 0)
                {
                    break;
                }

                int quantity = p_amount / m_moneyCards[i].Value;

                if (quantity > 0)
                {
                    p_change[m_moneyCards[i]] = quantity;
                    p_amount -= quantity * m_moneyCards[i].Value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Looks up a house card by its HouseComponent ID. p_house is null when no house matches.
        /// </summary>
        public void GetLoadedHouse(int p_id, out Card p_house)
        {
            for (var i = 0; i < m_houseCards.Count; i++)
            {
                if (m_houseCards[i].HouseComponent.ID == p_id)
                {
                    p_house = m_houseCards[i];
                    return;
                }
            }

            p_house = null;
        }

        #region  Editor tools
        /// <summary>
        /// Debug configs used by the inspector buttons below. Each button spawns at the current
        /// board's position with default creation settings.
        /// </summary>
        [Header("Debug")]
        [SerializeField]
        private CardsCatalogueConfig m_debugCardsToAddToBoard;

        [SerializeField]
        private CardDataConfig m_debugEssenceToAddToBoard;

        [SerializeField]
        private CardDataConfig m_debugCouponToAddToBoard;

        [SerializeField]
        private CardDataConfig m_debugSingleCardToAddToBoard;

        [SerializeField]
        private PackDataConfig m_debugPackToAddToBoard;

        /// <summary>
        /// Adds onto the current board the cards that are in the m_debugCardsToAddToBoard list.
        /// </summary>
        [Button("Add MULTIPLE cards", EButtonEnableMode.Always)]
        void DebugAddMultipleCardsToBoard()
        {
            // One card per entry in the catalogue, all spawned at the same point and spread by
            // their jump animations.
            for (int i = 0; i < m_debugCardsToAddToBoard.cardsData.Length; i++)
            {
                Create(m_debugCardsToAddToBoard.cardsData[i], Board.Current.transform.position);
            }
        }

        [Button("Add SINGLE card", EButtonEnableMode.Always)]
        void DebugAddSingleCardToBoard()
        {
            Create(m_debugSingleCardToAddToBoard, Board.Current.transform.position);
        }

        [Button("Add ESSENCE card", EButtonEnableMode.Always)]
        void DebugAddEssenceCardToBoard()
        {
            Create(m_debugEssenceToAddToBoard, Board.Current.transform.position);
        }

        [Button("Add ESSENCE card 10X", EButtonEnableMode.Always)]
        void DebugAddEssenceCardToBoard10()
        {
            for (int i = 0; i < 10; i++)
            {
                Create(m_debugEssenceToAddToBoard, Board.Current.transform.position);
            }
        }

        [Button("Add COUPON card", EButtonEnableMode.Always)]
        void DebugAddCouponCardToBoard()
        {
            Create(m_debugCouponToAddToBoard, Board.Current.transform.position);
        }

        [Button("Add COUPON card 10X", EButtonEnableMode.Always)]
        void DebugAddCouponCardToBoard10()
        {
            for (int i = 0; i < 10; i++)
            {
                Create(m_debugCouponToAddToBoard, Board.Current.transform.position);
            }
        }

        [Button("Add PACK", EButtonEnableMode.Always)]
        void DebugAddPackToBoard()
        {
            CreatePack(m_debugPackToAddToBoard, Board.Current.transform.position);
        }

        public Action<List<Card>, List<Pack>> OnLoadTemporarilyDeactivateCards;

        #endregion

        /// <summary>
        /// Scratch fields used while saving and loading the backpack.
        /// </summary>
        IEnumerator<KeyValuePair<int, List<Card>>> l_backpackEnumerator;

        Card l_backpackCard;

        [SaveSerializable]
        int l_backpackKey;

        [SaveSerializable]
        int l_slotCount;

        bool l_reserved;

        #region Save and Load
        /// <summary>
        /// See base.
        /// </summary>
        public void Save()
        {
            // The trainer card is saved under its own keys, apart from the hub and route lists,
            // which skip it. Save therefore needs the trainer card to exist.
            Singleton<SaveHandlerManager>.Instance.Save("CARD_COUNT_ID", m_cardCount);
            Singleton<SaveHandlerManager>.Instance.Save("TRAINER_CARD_CONFIG", new SaveReference(m_trainerCard.CardBehavior.Config));
            Singleton<SaveHandlerManager>.Instance.Save("TRAINER_CARD_POSITION", m_trainerCard.transform.position);
            m_trainerCard.Save("TRAINER_CARD");

            // Backpack, StackPC and store are written before the hub. The route is written only
            // while the player is on a route.
            SaveBackpack();
            SaveStackPC();
            SaveStore();

            SaveHub();

            if (!m_isInHub)
            {
                SaveRoute();
            }
        }

        private void SaveHub()
        {
            // l_hubCount advances only for cards that are saved, so the indices have no gaps. With
            // [trainer, A, B], A becomes HUB_CARD_0, B becomes HUB_CARD_1 and HUB_CARDS_COUNT is
            // 2. LoadHub reads exactly that range.
            l_hubCount = 0;

            if (m_hubCards != null)
            {
                for (int i = 0; i < m_hubCards.Count; i++)
                {
                    if (m_hubCards[i] == m_trainerCard 
                     || m_hubCards[i] == null 
                     || m_hubCards[i].Despawning
                     || m_hubCards[i].DontSave 
                     || !m_hubCards[i].gameObject.activeSelf)
                    {
                        continue;
                    }

                    // Cards without a config and mission cards are not written to these keys.
                    if (m_hubCards[i].CardBehavior?.Config == null ||
                        m_hubCards[i].Mission != null)
                    {
                        continue;
                    }

                    // The tag is compared for equality, so only cards tagged exactly House or
                    // exactly Equipment are filtered. Those are skipped when the house has owners
                    // or when the equipment is held.
                    if (m_hubCards[i].CardBehavior.Tag == CardTag.House &&
                        m_hubCards[i].HouseComponent.Owners.Count > 0)
                    {
                        continue;
                    }

                    if (m_hubCards[i].CardBehavior.Tag == CardTag.Equipment && 
                        m_hubCards[i].GetComponentInChildren<Equipment>().EquipmentHolder != null)
                    {
                        continue;
                    }

                    Singleton<SaveHandlerManager>.Instance.Save("HUB_CARD_CONFIG_" + l_hubCount,
                                                                new SaveReference(m_hubCards[i].CardBehavior.Config));

                    Singleton<SaveHandlerManager>.Instance.Save("HUB_CARD_POSITION_" + l_hubCount,
                                                                                 m_hubCards[i].transform.position);

                    m_hubCards[i].Save("HUB_CARD_" + l_hubCount);
                    l_hubCount++;
                }
            }

            Singleton<SaveHandlerManager>.Instance.Save("HUB_CARDS_COUNT", l_hubCount);

            l_hubPackCount = 0;

            if (m_hubPacks != null)
            {
                for (int i = 0; i < m_hubPacks.Count; i++)
                {
                    // Packs that are missing, inactive or empty are left out. Each saved pack also
                    // stores its list of cards alongside it.
                    if (m_hubPacks[i] == null || !m_hubPacks[i].gameObject.activeSelf || m_hubPacks[i].IsEmpty)
                    {
                        continue;
                    }

                    Singleton<SaveHandlerManager>.Instance.Save("HUB_PACK_CONFIG_" + l_hubPackCount,
                                                                new SaveReference(m_hubPacks[i].PackDataConfig));

                    Singleton<SaveHandlerManager>.Instance.Save("HUB_PACK_POSITION_" + l_hubPackCount,
                                                                                 m_hubPacks[i].transform.position);

                    Singleton<SaveHandlerManager>.Instance.Save("HUB_PACK_CARDS_" + l_hubPackCount,
                                                                                 m_hubPacks[i].m_packCards);

                    m_hubPacks[i].Save("HUB_PACK_" + l_hubPackCount);
                    l_hubPackCount++;
                }
            }

            Singleton<SaveHandlerManager>.Instance.Save("HUB_PACKS_COUNT", l_hubPackCount);
            // Zero marks that no tent exists, which matches the check in LoadHub.
            Singleton<SaveHandlerManager>.Instance.Save("HUB_TENT_POSITION", l_tent != null ? l_tent.transform.position : Vector3.zero);
        }

        private void SaveRoute()
        {
            l_routeCount = 0;

            if (m_currentRouteCards != null)
            {
                for (int i = 0; i < m_currentRouteCards.Count; i++)
                {
                    // Same filters as the hub, except that activity is checked in the hierarchy
                    // and every card tagged exactly House is skipped whatever its owners.
                    if (m_currentRouteCards[i] == m_trainerCard ||
                        m_currentRouteCards[i] == null ||
                        m_currentRouteCards[i].DontSave ||
                        m_currentRouteCards[i].Despawning ||
                        !m_currentRouteCards[i].gameObject.gameObject.activeInHierarchy)
                    {
                        continue;
                    }

                    if(m_currentRouteCards[i].Mission != null 
                    || m_currentRouteCards[i].CardBehavior.Config == null)
                    {
                        continue;
                    }

                    if (m_currentRouteCards[i].CardBehavior.Tag == CardTag.House)
                    {
                        continue;
                    }          
                    
                    if (m_currentRouteCards[i].CardBehavior.Tag == CardTag.Equipment && 
                        m_currentRouteCards[i].GetComponentInChildren<Equipment>().EquipmentHolder != null)
                    {
                        continue;
                    }

                    Singleton<SaveHandlerManager>.Instance.Save("ROUTE_CARD_CONFIG_" + l_routeCount,
                                                                new SaveReference(m_currentRouteCards[i].CardBehavior.Config));

                    Singleton<SaveHandlerManager>.Instance.Save("ROUTE_CARD_POSITION_" + l_routeCount,
                                                                                 m_currentRouteCards[i].transform.position);

                    m_currentRouteCards[i].Save("ROUTE_CARD_" + l_routeCount);
                    l_routeCount++;
                }
            }

            Singleton<SaveHandlerManager>.Instance.Save("ROUTE_CARDS_COUNT", l_routeCount);

            l_routePackCount = 0;

            if (m_currentRoutePacks != null)
            {
                for (int i = 0; i < m_currentRoutePacks.Count; i++)
                {
                    if (m_currentRoutePacks[i] == null || !m_currentRoutePacks[i].gameObject.activeSelf || m_currentRoutePacks[i].IsEmpty)
                    {
                        continue;
                    }

                    Singleton<SaveHandlerManager>.Instance.Save("ROUTE_PACK_CONFIG_" + l_routePackCount,
                                                                new SaveReference(m_currentRoutePacks[i].PackDataConfig));

                    Singleton<SaveHandlerManager>.Instance.Save("ROUTE_PACK_POSITION_" + l_routePackCount,
                                                                                 m_currentRoutePacks[i].transform.position);
                    Singleton<SaveHandlerManager>.Instance.Save("ROUTE_PACK_CARDS_" + l_routePackCount,
                                                                                 m_currentRoutePacks[i].m_packCards);
                    m_currentRoutePacks[i].Save("ROUTE_PACK_" + l_routePackCount);
                    
                    l_routePackCount++;
                }
            }

            Singleton<SaveHandlerManager>.Instance.Save("ROUTE_PACKS_COUNT", l_routePackCount);
        }

        private void SaveStore()
        {
            // Stores the static first-pack flag of PackStore.
            Singleton<SaveHandlerManager>.Instance.Save("BOUGHT_FIRST_PACK", PackStore.s_boughtFirstPack);
        }

        private void SaveBackpack()
        {
            // Entries are numbered in enumeration order, not by slot index, and the slot index is
            // saved per card under BACKPACK_CARD_SLOT. Each card's key is BACKPACK_CARD_ followed
            // by the entry and its position in the entry.
            l_backpackCount = 0;
            l_backpackEnumerator = m_cardsOnBackpack.GetEnumerator();

            while (l_backpackEnumerator.MoveNext())
            {
                Singleton<SaveHandlerManager>.Instance.Save("BACKPACK_CARDS_SLOT_COUNT_" + l_backpackCount,
                                                            l_backpackEnumerator.Current.Value.Count);

                l_backpackSlotCount = 0;

                for (int i = 0; i < l_backpackEnumerator.Current.Value.Count; i++)
                {
                    l_backpackCard = l_backpackEnumerator.Current.Value[i];

                    if (l_backpackCard.CardBehavior != null)
                    {
                        Singleton<SaveHandlerManager>.Instance.Save("BACKPACK_CARD_CONFIG_" + l_backpackCount + "_" + l_backpackSlotCount,
                                                                new SaveReference(l_backpackCard.CardBehavior.Config));

                        Singleton<SaveHandlerManager>.Instance.Save("BACKPACK_CARD_SLOT_" + l_backpackCount + "_" + l_backpackSlotCount,
                                                                l_backpackEnumerator.Current.Key);

                        // The slot's autofill state is saved as the card's reserved flag, and
                        // LoadBackpack passes it back through PutCardInBackpack.
                        Singleton<SaveHandlerManager>.Instance.Save("BACKPACK_CARD_SLOT_RESERVED_" + l_backpackCount + "_" + l_backpackSlotCount,
                                                                    UIManager.Instance.BackPackSlots[l_backpackEnumerator.Current.Key].CurrentAutofill);

                        l_backpackCard.Save("BACKPACK_CARD_" + l_backpackCount + "_" + l_backpackSlotCount);
                        l_backpackSlotCount++;
                    }
                }

                l_backpackCount++;
            }

            Singleton<SaveHandlerManager>.Instance.Save("BACKPACK_CARDS_COUNT", l_backpackCount);
        }

        private void SaveStackPC()
        {
            l_stackPcCardCount = 0;
            // Cards without a config are skipped, and the numbering stays without gaps.
            l_stackPcCards = UIManager.Instance.StackPcUI.CardsOnStackPC();

            for (int i = 0; i < l_stackPcCards.Count; i++)
            {
                if (l_stackPcCards[i]?.CardBehavior?.Config == null)
                {
                    continue;
                }

                Singleton<SaveHandlerManager>.Instance.Save("STACK_PC_CARD_CONFIG_" + l_stackPcCardCount,
                                                            new SaveReference(l_stackPcCards[i].CardBehavior.Config));

                ((Card)l_stackPcCards[i]).Save("STACK_PC_CARD_" + l_stackPcCardCount);

                l_stackPcCardCount++;
            }

            Singleton<SaveHandlerManager>.Instance.Save("STACK_PC_CARDS_COUNT", l_stackPcCardCount);
        }

        /// <summary>
        /// See base.
        /// </summary>
        public int LoadOrder
        {
            get
            {
                return 5;
            }
        }

        /// <summary>
        /// See base.
        /// </summary>
        public IEnumerator Load()
        {
            // The counter is restored first. Loaded cards do not advance it, so new cards continue
            // from the saved value.
            Singleton<SaveHandlerManager>.Instance.Load<int>("CARD_COUNT_ID", ref m_cardCount);

            l_reference = null;
            // The trainer is created before anything else, so its Trainer tag sets m_trainerCard
            // while the remaining cards load.
            Singleton<SaveHandlerManager>.Instance.Load("TRAINER_CARD_CONFIG", ref l_reference);
            
            if (l_reference != null)
            {
                l_cardDataConfig = l_reference.Reference as CardDataConfig;
                Singleton<SaveHandlerManager>.Instance.Load("TRAINER_CARD_POSITION", ref l_positionLoad);

                l_newCard = CreateLoadedCard(l_cardDataConfig,
                                     l_positionLoad);

                l_newCard.Load("TRAINER_CARD", null);
            }

            // Backpack, StackPC and store load synchronously before the boards. The hub and
            // in-task cards always load, routes only while exploring, and soot boards only inside
            // a soot rift.
            LoadBackpack();

            LoadStackPC();

            LoadStore();

            yield return LoadHub();

            yield return LoadCardsInTask();

            if (IsExploring.EXPLORING)
            {
                yield return LoadRoute();
            }

            yield return LoadTemporarilyVanished();

            if (IsExploring.SOOT_RIFT)
            {
                yield return LoadSootVanished();
            }

            // Links between cards are rebuilt only after every card exists and a frame has ended.
            // Each card resolves its stacks, fights and trainer against the list of its own board.
            yield return new WaitForEndOfFrame();

            if (m_hubCards != null)
            {
                for (int i = 0; i < m_hubCards.Count; i++)
                {
                    m_hubCards[i].CreateLoadedStacks(m_hubCards);
                    m_hubCards[i].LoadFight(m_hubCards);
                    m_hubCards[i].LoadTrainer(m_hubCards);
                }
            }

            if (m_currentRouteCards != null)
            {
                for (int i = 0; i < m_currentRouteCards.Count; i++)
                {
                    m_currentRouteCards[i].CreateLoadedStacks(m_currentRouteCards);
                    m_currentRouteCards[i].LoadFight(m_currentRouteCards);
                    m_currentRouteCards[i].LoadTrainer(m_currentRouteCards);
                }
            }

            UIManager.Instance.Stackpedia.TryRecoupInitials();

            // Recounts once every card is filed.
            UpdatePlayerSolbevioCount();
        }

        /// <summary>
        /// Gets the hub from the save file.
        /// </summary>
        IEnumerator LoadHub()
        {
            // Reads indices 0 through HUB_CARDS_COUNT minus 1. A missing or unresolved config
            // skips that index.
            Singleton<SaveHandlerManager>.Instance.Load("HUB_CARDS_COUNT", ref l_count);

            for (int i = 0; i < l_count; i++)
            {
                l_reference = null;
                Singleton<SaveHandlerManager>.Instance.Load("HUB_CARD_CONFIG_" + i, ref l_reference);

                if (l_reference?.Reference != null)
                {
                    l_cardDataConfig = l_reference.Reference as CardDataConfig;

                    Singleton<SaveHandlerManager>.Instance.Load("HUB_CARD_POSITION_" + i, ref l_positionLoad);

                    // Saved positions are pulled inside the hub's bounds before the card is
                    // created.
                    l_positionLoad = Board.Hub.IsInsideBoard(l_positionLoad);

                    // No jump animation on load, and Board.Hub selects the parent nearest the hub.
                    l_newCard = CreateLoadedCard(l_cardDataConfig,
                                         l_positionLoad,
                                          0,
                                         2,
                                         false,
                                         Board.Hub);

                    l_newCard.Load("HUB_CARD_" + i, Board.Hub);
                }
            }

            Singleton<SaveHandlerManager>.Instance.Load("HUB_PACKS_COUNT", ref l_count);

            for (int i = 0; i < l_count; i++)
            {
                l_reference = null;
                Singleton<SaveHandlerManager>.Instance.Load("HUB_PACK_CONFIG_" + i, ref l_reference);

                if (l_reference?.Reference != null)
                {
                    l_packDataConfig = l_reference.Reference as PackDataConfig;

                    Singleton<SaveHandlerManager>.Instance.Load("HUB_PACK_POSITION_" + i, ref l_positionLoad);
                    Singleton<SaveHandlerManager>.Instance.Load("HUB_PACK_CARDS_" + i, ref l_pack);
                    l_newPack = CreatePack(l_packDataConfig,
                                           l_positionLoad,
                                           loaded: true);

                    l_newPack.Load("HUB_PACK_" + i, l_pack);
                }
            }

            // A zero tent position, as written when no tent existed, creates no tent.
            Singleton<SaveHandlerManager>.Instance.Load("HUB_TENT_POSITION", ref l_tentPosition);

            if (l_tentPosition != Vector3.zero)
            {
                CreateTent(l_tentPosition);
            }

            yield return null;
        }

        /// <summary>
        /// Gets the route from the save file.
        /// </summary>
        IEnumerator LoadRoute()
        {
            Singleton<SaveHandlerManager>.Instance.Load("ROUTE_CARDS_COUNT", ref l_count);

            for (int i = 0; i < l_count; i++)
            {
                l_reference = null;
                Singleton<SaveHandlerManager>.Instance.Load("ROUTE_CARD_CONFIG_" + i, ref l_reference);

                // Route entries only check that the reference itself exists before creating the
                // card.
                if (l_reference != null)
                {
                    l_cardDataConfig = l_reference.Reference as CardDataConfig;

                    Singleton<SaveHandlerManager>.Instance.Load("ROUTE_CARD_POSITION_" + i, ref l_positionLoad);

                    // Route cards go under the parent nearest Board.Current, and their positions
                    // are not clamped.
                    l_newCard = CreateLoadedCard(l_cardDataConfig,
                                         l_positionLoad,
                                          0,
                                         2,
                                         false,
                                         Board.Current);

                    l_newCard.Load("ROUTE_CARD_" + i, Board.Current);
                }
            }

            Singleton<SaveHandlerManager>.Instance.Load("ROUTE_PACKS_COUNT", ref l_count);

            for (int i = 0; i < l_count; i++)
            {
                l_reference = null;
                Singleton<SaveHandlerManager>.Instance.Load("ROUTE_PACK_CONFIG_" + i, ref l_reference);

                if (l_reference != null)
                {
                    l_packDataConfig = l_reference.Reference as PackDataConfig;

                    Singleton<SaveHandlerManager>.Instance.Load("ROUTE_PACK_POSITION_" + i, ref l_positionLoad);
                    Singleton<SaveHandlerManager>.Instance.Load("ROUTE_PACK_CARDS_" + i, ref l_pack);
                    l_newPack = CreatePack(l_packDataConfig,
                                           l_positionLoad,
                                           loaded: true);

                    l_newPack.Load("ROUTE_PACK_" + i, l_pack);
                }
            }

            yield return null;
        }

        /// <summary>
        /// Gets the Cards in task from the save file.
        /// </summary>
        IEnumerator LoadCardsInTask()
        {
            Singleton<SaveHandlerManager>.Instance.Load("IN_TASK_CARDS_COUNT", ref l_count);

            for (int i = 0; i < l_count; i++)
            {
                l_reference = null;
                Singleton<SaveHandlerManager>.Instance.Load("IN_TASK_CARD_CONFIG_" + i, ref l_reference);

                if (l_reference != null)
                {
                    l_cardDataConfig = l_reference.Reference as CardDataConfig;

                    Singleton<SaveHandlerManager>.Instance.Load("IN_TASK_CARD_POSITION_" + i, ref l_positionLoad);

                    // With no board given, Create chooses the parent for each in-task card from
                    // its saved position.
                    l_newCard = CreateLoadedCard(l_cardDataConfig,
                                         l_positionLoad,
                                          0,
                                         2,
                                         false,
                                         null);

                    l_newCard.Load("IN_TASK_CARD_" + i, null);
                }
            }

            yield return new WaitForEndOfFrame();
        }

        IEnumerator LoadTemporarilyVanished()
        {
            Singleton<SaveHandlerManager>.Instance.Load("TEMPORARY_CARDS_COUNT", ref l_count);

            for (int i = 0; i < l_count; i++)
            {
                l_reference = null;
                Singleton<SaveHandlerManager>.Instance.Load("TEMPORARY_CARD_CONFIG_" + i, ref l_reference);

                if (l_reference != null)
                {
                    l_cardDataConfig = l_reference.Reference as CardDataConfig;

                    Singleton<SaveHandlerManager>.Instance.Load("TEMPORARY_CARD_POSITION_" + i, ref l_positionLoad);
                    l_newCard = CreateLoadedCard(l_cardDataConfig,
                                         l_positionLoad,
                                          0,
                                         2,
                                         false,
                                         Board.Current);

                    l_newCard.Load("TEMPORARY_CARD_" + i, Board.Current);

                    // Restored cards and packs are kept and handed together to
                    // OnLoadTemporarilyDeactivateCards after both loops finish.
                    l_temporaryCards.Add(l_newCard);
                }
            }

            Singleton<SaveHandlerManager>.Instance.Load("TEMPORARY_PACKS_COUNT", ref l_count);

            for (int i = 0; i < l_count; i++)
            {
                l_reference = null;
                Singleton<SaveHandlerManager>.Instance.Load("TEMPORARY_PACK_CONFIG_" + i, ref l_reference);

                if (l_reference != null)
                {
                    l_packDataConfig = l_reference.Reference as PackDataConfig;

                    Singleton<SaveHandlerManager>.Instance.Load("TEMPORARY_PACK_POSITION_" + i, ref l_positionLoad);
                    Singleton<SaveHandlerManager>.Instance.Load("TEMPORARY_PACK_CARDS_" + i, ref l_pack);
                    l_newPack = CreatePack(l_packDataConfig,
                                           l_positionLoad,
                                           loaded: true);

                    l_newPack.Load("TEMPORARY_PACK_" + i, l_pack);
                    
                    l_temporaryPacks.Add(l_newPack);
                }
            }

            OnLoadTemporarilyDeactivateCards?.Invoke(l_temporaryCards, l_temporaryPacks);

            yield return null;
        }

        /// <summary>
        /// Gets the soot board cards and packs from the save file.
        /// </summary>
        IEnumerator LoadSootVanished()
        {
            Singleton<SaveHandlerManager>.Instance.Load("SOOT_BOARD_CARDS_COUNT", ref l_count);

            for (int i = 0; i < l_count; i++)
            {
                l_reference = null;
                Singleton<SaveHandlerManager>.Instance.Load("SOOT_BOARD_CARD_CONFIG_" + i, ref l_reference);

                if (l_reference != null)
                {
                    l_cardDataConfig = l_reference.Reference as CardDataConfig;

                    Singleton<SaveHandlerManager>.Instance.Load("SOOT_BOARD_CARD_POSITION_" + i, ref l_positionLoad);

                    // Soot board cards are also parented by their saved position alone.
                    l_newCard = CreateLoadedCard(l_cardDataConfig,
                                         l_positionLoad,
                                          0,
                                         2,
                                         false,
                                         null);

                    l_newCard.Load("SOOT_BOARD_CARD_" + i, null);
                }
            }

            Singleton<SaveHandlerManager>.Instance.Load("SOOT_BOARD_PACKS_COUNT", ref l_count);

            for (int i = 0; i < l_count; i++)
            {
                l_reference = null;
                Singleton<SaveHandlerManager>.Instance.Load("SOOT_BOARD_PACK_CONFIG_" + i, ref l_reference);

                if (l_reference != null)
                {
                    l_packDataConfig = l_reference.Reference as PackDataConfig;

                    Singleton<SaveHandlerManager>.Instance.Load("SOOT_BOARD_PACK_POSITION_" + i, ref l_positionLoad);
                    Singleton<SaveHandlerManager>.Instance.Load("SOOT_BOARD_PACK_CARDS_" + i, ref l_pack);
                    l_newPack = CreatePack(l_packDataConfig,
                                           l_positionLoad,
                                           loaded: true);

                    l_newPack.Load("SOOT_BOARD_PACK_" + i, l_pack);
                }
            }

            yield return null;
        }

        private void LoadStore()
        {
            // Loads directly into the static first-pack flag of PackStore.
            Singleton<SaveHandlerManager>.Instance.Load("BOUGHT_FIRST_PACK", ref PackStore.s_boughtFirstPack);
        }

        /// <summary>
        /// Loads the backpack data.
        /// </summary>
        private void LoadBackpack()
        {
            // Every backpack slot is emptied first, so saved cards are not added on top of the
            // current contents.
            for (int j = 0; j < UIManager.Instance.BackPackSlots.Count; j++)
            {
                UIManager.Instance.BackPackSlots[j].RemoveCard(false, p_isAutoRemove: false);
            }

            Singleton<SaveHandlerManager>.Instance.Load("BACKPACK_CARDS_COUNT", ref l_backpackCount);

            for (int i = 0; i < l_backpackCount; i++)
            {
                Singleton<SaveHandlerManager>.Instance.Load("BACKPACK_CARDS_SLOT_COUNT_" + i, ref l_slotCount);

                for (int j = 0; j < l_slotCount; j++)
                {
                    l_reference = null;

                    Singleton<SaveHandlerManager>.Instance.Load("BACKPACK_CARD_CONFIG_" + i + "_" + j, ref l_reference);

                    Singleton<SaveHandlerManager>.Instance.Load("BACKPACK_CARD_SLOT_" + i + "_" + j, ref l_backpackKey);

                    Singleton<SaveHandlerManager>.Instance.Load("BACKPACK_CARD_SLOT_RESERVED_" + i + "_" + j, ref l_reserved);

                    if (l_reference != null)
                    {
                        l_cardDataConfig = l_reference.Reference as CardDataConfig;

                        // Cards are created at the origin and then loaded. Only a slot that
                        // accepts the card receives it. The card is then made draggable, moved to
                        // the current board, and the slot's background material is assigned. A
                        // rejected card stays where it was created.
                        l_newCard = CreateLoadedCard(l_cardDataConfig,
                                         Vector3.zero,
                                          0,
                                         2,
                                         false,
                                         Board.Current);

                        l_newCard.Load("BACKPACK_CARD_" + i + "_" + j, Board.Current);

                        if (UIManager.Instance.BackPackSlots[l_backpackKey].CanReceiveCard(l_newCard.CardBehavior))
                        {
                            l_newCard.PutCardInBackpack(UIManager.Instance.BackPackSlots[l_backpackKey], p_isAutoFill: l_reserved);
                            l_newCard.Draggable.SetEnabled(true);
                            BringCardToCurrentBoard(l_newCard, Board.Current.transform.position, false);
                            StartCoroutine(UIManager.Instance.BackPackSlots[l_backpackKey].TryAssignBgMaterial());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the StackPC data.
        /// </summary>
        private void LoadStackPC()
        {
            // StackPC slots are emptied before loading too.
            for (int j = 0; j < UIManager.Instance.StackPCSlots.Count; j++)
            {
                UIManager.Instance.StackPCSlots[j].RemoveCard(false, p_isAutoRemove: false);
            }

            Singleton<SaveHandlerManager>.Instance.Load("STACK_PC_CARDS_COUNT", ref l_stackPcCount);

            for (int i = 0; i < l_stackPcCount; i++)
            {
                l_reference = null;

                Singleton<SaveHandlerManager>.Instance.Load("STACK_PC_CARD_CONFIG_" + i, ref l_reference);

                if (l_reference != null)
                {
                    l_cardDataConfig = l_reference.Reference as CardDataConfig;

                    l_newCard = CreateLoadedCard(l_cardDataConfig,
                                        Vector3.zero,
                                        0,
                                        2,
                                        false,
                                        Board.Hub);

                    l_newCard.Load("STACK_PC_CARD_" + i, Board.Hub);

                    // StackPC cards go to the first slot that accepts them rather than to a saved
                    // slot. With no free slot, the card stays on the hub and remains draggable.
                    CardSlot l_slotToPut = UIManager.Instance.GetFirstAvailableStackPCSlot(l_newCard.CardBehavior);
                    
                    if(l_slotToPut != null)
                    {
                        l_newCard.PutCardInBackpack(l_slotToPut, false, true, false);
                    }                   
                    
                    l_newCard.Draggable.SetEnabled(true);
                }
            }
        }

        #endregion
        #endregion
    }
}
