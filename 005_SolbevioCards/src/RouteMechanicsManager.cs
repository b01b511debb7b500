/*
 * Runs the per-route board mechanics: rock slides on mountain routes, boats and crew members on
 * island routes, thunder strikes on thunder routes, and a snow flag. Rock slide points rise with
 * each pack draw and, continuously, for each configured card on the board. Defeating a trainer
 * lowers them. At the threshold every pack is despawned and OnRockSlide is raised one frame later.
 * On a route change, BoardChanged resets state, captures the boats of the board being left and
 * picks the new mechanic. FinishedChangeBoard then restores island boats and enables snow. Save
 * and Load persist the points, the thunder wait timer and the per-route boats.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using Solbevio.SO;
using Solbevio.Save;
using Solbevio.Utilities;
using Solbevio.UI;
using Solbevio.Audio;
using Solbevio.GameMechanics;
using UnityEngine.Events;

using Random = UnityEngine.Random;
using Solbevio.Boards;
using Solbevio.Combat;
using Solbevio.VFX.Animation;

namespace Solbevio.Cards
{
    public class RouteMechanicsManager : Singleton<RouteMechanicsManager>, ISaveAndLoad
    {
        [field: Header("Mountain Mechanic")]
        [field: SerializeField, ReadOnly] public bool IsRockSlideActive { get; private set; } = false;
        /// <summary>
        /// Rock slide pressure. It is only changed while IsRockSlideActive is set, except by Load,
        /// and drops to zero on route change or when the slide fires.
        /// </summary>
        [field: SerializeField, ReadOnly] public float CurrentRockSlidePoints { get; private set; } = 0f;

        [field: Header("Island Mechanic")]
        [field: SerializeField, ReadOnly] public bool IsIslandRouteActive { get; private set; } = false;
        
        [field: Header("Snow Cold")]
        [field: SerializeField, ReadOnly] public bool IsSnowRouteActive { get; private set; } = false;

        /// <summary>
        /// Supplies the route lists, thresholds, increments, island crew table and every thunder
        /// setting read below.
        /// </summary>
        [SerializeField] private RouteMechanicsConfig m_config = null;

        [Header("Thunder")]
        [SerializeField] private SpriteRenderer m_thunderWarningSprite = null; 
        [SerializeField] private SpriteRenderer m_thunderWarningCircleSPR = null;
        [SerializeField] private Color m_initialThunderColor;
        [SerializeField] private Color m_finalThunderColor;
        /// <summary>
        /// Divides elapsed time when sampling the warning color curve, while the fill uses
        /// TimeToFallThunder, so the two can run at different speeds.
        /// </summary>
        [SerializeField] private float m_appearThunderDuration;
        [SerializeField] private AnimationCurve m_appearThunderCurve = null;
        
        [SerializeField] AnimShaderBehavior m_thunderParticle = null;

        [SerializeField] UnityEvent OnPlayThunder;

        /// <summary>
        /// One list of boats per route. It is kept across route changes so boats reappear on
        /// return, and it is persisted by Save.
        /// </summary>
        private Dictionary<RouteDataConfig, List<BoatData>> m_boatsPerRoute = new Dictionary<RouteDataConfig, List<BoatData>>();

        /// <summary>
        /// Set while RetrieveBoats recreates cards, so CardCreated does not register those
        /// recreated boats as new entries.
        /// </summary>
        private bool m_loadingBoats = false; 

        public System.Action OnRockSlide = null;
        public System.Action<float> OnChangeRockSlidePoints = null;

        /// <summary>
        /// Tells HandleAudioPause whether the looping increase sound should resume after a pause.
        /// </summary>
        private bool m_rockSlideIncreasePlaying = false;
        /// <summary>
        /// One entry per rock slide card with its running coroutine. When the list becomes empty,
        /// the increase sound is stopped.
        /// </summary>
        private List<(Card,Coroutine)> m_activeCoroutines = new List<(Card,Coroutine)>();
        private List<Card> cardsInBackpack = null;
        private RouteDataConfig m_currentRoute = null;
        private bool m_playingRainAmbience = false;


        /// <summary>
        /// Requires CardCreator and GameTime instances to exist when this component is enabled.
        /// </summary>
        private void OnEnable()
        {
            Singleton<CardCreator>.Instance.onCreateCard += CardCreated;
            Pack.OnCardDrawn += HandleCardDrawn;
            Trainer.onTrainerDefeated += HandleTrainerDefeated;
            Singleton<GameTime>.Instance.onTimeScaleChange += HandleAudioPause;
        }

        private void OnDisable()
        {
            Pack.OnCardDrawn -= HandleCardDrawn;
            Trainer.onTrainerDefeated -= HandleTrainerDefeated;
        }

        /// <summary>
        /// A card matching the rock slide list starts a coroutine that keeps adding points while
        /// the card exists. A boat card on an island route is recorded under the current board's
        /// route.
        /// </summary>
        private void CardCreated(Card p_card) 
        {
            if (IsRockSlideActive && m_config.CardsToIncreaseRockSlide.Contains(p_card.CardBehavior.Config)) 
            {
                // The looping sound is started only for the first such card, so later cards do not
                // restart it.
                if (m_activeCoroutines.Count == 0)
                {
                    Singleton<AudioManager>.Instance.PlayRockSlideIncrease();
                }
                
                m_activeCoroutines.Add((p_card, StartCoroutine(LerpIncreasingPointsEverySecond(p_card))));

                m_rockSlideIncreasePlaying = true;
                // Stops this card's point coroutine when the card despawns.
                p_card.onDespawn += DespawnRockSlideCard;
            }
            
            // Requires the game to be loaded and RetrieveBoats not to be running, so cards created
            // by loading or restoring are not added again.
            if (IsIslandRouteActive && IsSaveLoading.IS_GAME_LOADED && p_card.CardBehavior.Tag.HasFlag(CardTag.Boat) && !m_loadingBoats)
            {
                if(m_boatsPerRoute.ContainsKey(Board.Current.routeDataConfig))
                {
                    m_boatsPerRoute[Board.Current.routeDataConfig].Add(CreateBoat(p_card));
                }
                else
                {
                    m_boatsPerRoute.Add(Board.Current.routeDataConfig, new List<BoatData>() { CreateBoat(p_card) });
                }
            }
        }
        /// <summary>
        /// Starts the rain ambience unless the game is paused, and records the state for
        /// HandleAudioPause.
        /// </summary>
        private void CheckRainAmbience()
        {
            if(GameTime.TimeScale > 0)
            {
                m_playingRainAmbience = true;
                Singleton<AudioManager>.Instance.PlayAmbience(Audio.AmbienceID.RAIN, false);
            }
            else
            {
                m_playingRainAmbience = false;
                Singleton<AudioManager>.Instance.Stop(Audio.AmbienceID.RAIN);
            }

        }
        /// <summary>
        /// Called when leaving for p_route. ResetRockSlide's StopAllCoroutines also ends the
        /// previous route's thunder loop and any point coroutines before the new mechanic is
        /// chosen.
        /// </summary>
        public void BoardChanged(RouteDataConfig p_route, bool p_loaded) 
        {
            ResetRockSlide();
            m_currentRoute = p_route;
            m_thunderWarningSprite.gameObject.SetActive(false);

            // Boats are captured from the board that is current when this runs. That board is
            // checked against the island list separately from p_route.
            if (m_config.IslandRoutes.Contains(Board.Current.routeDataConfig))
            {
                SaveBoats(Board.Current.routeDataConfig);
            }

            // The island flag is set again below only for island routes. The snow flag stays on
            // for snow routes and is set in FinishedChangeBoard.
            IsIslandRouteActive = false;
            if(!m_config.RoutesWithSnowCold.Contains(p_route))
                IsSnowRouteActive = false;

            // A route in several lists gets only the first match: rock slide before thunder, and
            // thunder before island.
            if (m_config.RoutesWithRockSlide.Contains(p_route))
            {
                IsRockSlideActive = true;
                UIManager.Instance.RouteMechanicsUI.ShowRockSlideWarning(CurrentRockSlidePoints);
            }
            else if(m_config.RoutesWithThunder.Contains(p_route))
            {               
                CheckRainAmbience();
                StartCoroutine(ManageThunder());
            }
            else if (m_config.IslandRoutes.Contains(p_route))
            {
                IsIslandRouteActive = true;
            }
            else
            {
                IsIslandRouteActive = false;
                
                if(!m_config.RoutesWithSnowCold.Contains(p_route))
                    IsSnowRouteActive = false;
            }

            // Only on a fresh move, not a load, does every backpack card lose its cold and heat.
            if(!p_loaded)
            {
                cardsInBackpack = Singleton<CardCreator>.Instance.GetCardsInBackpack();

                for (int i = 0; i < cardsInBackpack.Count; i++)
                {
                    cardsInBackpack[i]?.RouteMechanicsBehavior.ResetCold();
                    cardsInBackpack[i]?.RouteMechanicsBehavior.ResetHeat();
                }
            }
        }

        /// <summary>
        /// Boats are recreated only if BoardChanged marked an island route and the move is not a
        /// return from the soot.
        /// </summary>
        public void FinishedChangeBoard(RouteDataConfig p_route, bool p_returningFromSoot)
        {
            if(IsIslandRouteActive && p_returningFromSoot == false)
                RetrieveBoats(p_route);

            // Activate snow mechanic after traveling to a route with snow cold map
            if(m_config.RoutesWithSnowCold.Contains(p_route))
                IsSnowRouteActive = true;
        }

        /// <summary>
        /// Each pack draw adds a fixed increment. For example, with an increment of 5 and a
        /// threshold of 100, 20 draws with no trainer defeats trigger the slide.
        /// </summary>
        private void HandleCardDrawn() 
        {
            if (!IsRockSlideActive) 
            {
                return;
            }

            Singleton<AudioManager>.Instance.Play(SFX.RockSlideShort);
        
            CurrentRockSlidePoints += m_config.RockSlideDrawCardPointsIncrement;
            UpdatePoints();
            
            Singleton<UIManager>.Instance.RouteMechanicsUI.ActiveShakeDuringRockSlide();

            if (CurrentRockSlidePoints >= m_config.RockSlidePointsToActivate) 
            {
                ActivateRockSlide();
            }
        }

        private void HandleTrainerDefeated(Trainer p_trainer) 
        {
            if (IsRockSlideActive) 
            {
                // Clamped at zero. For example, 3 points minus a decrement of 10 gives 0.
                CurrentRockSlidePoints = Mathf.Max(0, CurrentRockSlidePoints - m_config.RockSlideDefeatTrainerPointsDecrement);
                UpdatePoints();
                Singleton<UIManager>.Instance.RouteMechanicsUI.ActiveShakeDuringRockSlide();
            }
        
            if (IsIslandRouteActive)
            {
                // On island routes a defeated trainer may also drop its crew member at the
                // trainer's position.
                DropCrewMember(p_trainer.Card.CardBehavior.Config, p_trainer.Card.transform.position);
            }
        }

        /// <summary>
        /// Unsubscribes first so the handler runs only once for this card.
        /// </summary>
        private void DespawnRockSlideCard(Card p_card, bool a)
        {
            p_card.onDespawn -= DespawnRockSlideCard;
            StopOneRockSlideCardIncrease(p_card);
        }

        /// <summary>
        /// A time scale of 0 pauses the increase loop and rain. Any other value resumes them, with
        /// rain chosen from the current route rather than from the flag.
        /// </summary>
        private void HandleAudioPause(float p_timeScale, bool a)
        {
            if (Mathf.Approximately(p_timeScale, 0f))
            {
                if(m_rockSlideIncreasePlaying && IsRockSlideActive)
                {
                    Singleton<AudioManager>.Instance.StopRockSlideIncrease();
                    
                }
                
                if(m_playingRainAmbience)
                {
                    Singleton<AudioManager>.Instance.Stop(AmbienceID.RAIN);
                    m_playingRainAmbience = false;
                }
                
            }
            else
            {
                if (m_rockSlideIncreasePlaying && IsRockSlideActive)
                {
                    Singleton<AudioManager>.Instance.PlayRockSlideIncrease();
                }

                if (m_config.RoutesWithThunder.Contains(m_currentRoute))
                {
                    m_playingRainAmbience = true;
                    Singleton<AudioManager>.Instance.PlayAmbience(Audio.AmbienceID.RAIN, false);
                }
            }
        }
        
        /// <summary>
        /// Waits until the game is loaded, then adds one increment per game second, spread over
        /// frames. progressApplied holds what this cycle has already added. For example, with
        /// increment 2 and frames of 0.3, 0.3 and 0.5 seconds, the targets are 0.6, 1.2 and 2.0
        /// (Mathf.Lerp clamps t at 1), so the frames add 0.6, 0.6 and 0.8.
        /// </summary>
        IEnumerator LerpIncreasingPointsEverySecond(Card p_card)
        {
            while (!IsSaveLoading.IS_GAME_LOADED)
            {
                yield return null;
            }

            p_card.Graphics.ActiveRockSlideObject();

            while (true) 
            {
                float elapsed = 0f;
                float duration = 1f;
                float increment = m_config.RockSlideDrawCardPointsIncrement;
                float progressApplied = 0f;

                while (elapsed < duration)
                {
                    float deltaTime = GameTime.DeltaTime;
                    // Paused frames, where GameTime.DeltaTime is 0, neither advance the cycle nor
                    // add points.
                    if (deltaTime > 0f)
                    {
                        elapsed += deltaTime; 
                        float target = Mathf.Lerp(0f, increment, elapsed / duration);
                        CurrentRockSlidePoints += target - progressApplied;
                        progressApplied = target;
                        UpdatePoints();
                    }
                    yield return null;
                }
                
                CurrentRockSlidePoints += increment - progressApplied;
                UpdatePoints();

                // Each completed second shakes the UI and plays this card's warning animation
                // before the threshold check.
                Singleton<UIManager>.Instance.RouteMechanicsUI.ActiveShakeDuringRockSlide();
                
                p_card.Graphics.PlayRockSlideWarningAnim();
                
                // ActivateRockSlide stops all coroutines on this component, this one included.
                if (CurrentRockSlidePoints >= m_config.RockSlidePointsToActivate) 
                {
                    ActivateRockSlide();
                }
            }
        }

        /// <summary>
        /// Stops the first coroutine registered for p_card. If none remain afterwards, even when
        /// p_card was not found, the increase sound is stopped.
        /// </summary>
        [Button]
        public void StopOneRockSlideCardIncrease(Card p_card) 
        {
            for (int i = 0; i < m_activeCoroutines.Count; i++)
            {
                if (m_activeCoroutines[i].Item1 == p_card)
                {
                    StopCoroutine(m_activeCoroutines[i].Item2);
                    m_activeCoroutines.RemoveAt(i);
                    break;
                }
            }
            
            if (m_activeCoroutines.Count == 0)
            {
                Singleton<AudioManager>.Instance.StopRockSlideIncrease();
                m_rockSlideIncreasePlaying = false;
            }
        }

        /// <summary>
        /// Clears the list and stops every coroutine, thunder included, without stopping the
        /// increase sound.
        /// </summary>
        [Button]
        private void DebugStopRockSlideCardIncrease()
        {
            m_activeCoroutines.Clear();
            StopAllCoroutines();
        }

        /// <summary>
        /// Pushes the current points to OnChangeRockSlidePoints listeners and to the rock slide UI.
        /// </summary>
        private void UpdatePoints() 
        {
            OnChangeRockSlidePoints?.Invoke(CurrentRockSlidePoints);
            Singleton<UIManager>.Instance.RouteMechanicsUI.SetRockSlidePoints(CurrentRockSlidePoints);
        }

        /// <summary>
        /// StopAllCoroutines here also ends the thunder loop and a pending GameOver.
        /// </summary>
        private void ResetRockSlide() 
        {
            m_rockSlideIncreasePlaying = false;
            Singleton<AudioManager>.Instance.StopRockSlideIncrease();
        
            StopAllCoroutines();
            IsRockSlideActive = false;
            CurrentRockSlidePoints = 0f;
        
            Singleton<UIManager>.Instance.RouteMechanicsUI.HideRockSlideWarning();
        }

        List<Pack> l_packs = null;
        /// <summary>
        /// Despawns every pack on the board, stops all coroutines, zeroes the points and raises
        /// OnRockSlide on the next frame.
        /// </summary>
        private void ActivateRockSlide() 
        {
            l_packs = Singleton<CardsInBoardManager>.Instance.GetPacksInBoard();

            for (int i = 0; i < l_packs.Count; i++)
            {
                l_packs[i].Despawn();
            }
            
            StopAllCoroutines();
            CurrentRockSlidePoints = 0f;
            UpdatePoints();
            
            Singleton<UIManager>.Instance.RouteMechanicsUI.ActiveShakeDuringRockSlide();

            StartCoroutine(GameOver());
        }

        private IEnumerator GameOver() 
        {
            // Tiny delay to make drawn card despawn and particles start
            yield return null;
            OnRockSlide?.Invoke();
        }

        /// <summary>
        /// Every crew table entry whose trainer matches creates one crew card, so duplicate entries
        /// drop several and a trainer with no entry drops none.
        /// </summary>
        private void DropCrewMember(CardDataConfig p_trainer, Vector3 p_position)
        {
            
            for (int i = 0; i < m_config.IslandCrewMembers.Count; i++)
            {
                if (m_config.IslandCrewMembers[i].TrainerConfig == p_trainer)
                {
                    Singleton<CardCreator>.Instance.Create(m_config.IslandCrewMembers[i].CrewMemberConfig, p_position, 0f, 2f);
                }
            }
        }

        /// <summary>
        /// BoatConfig and BoatCrew are what is needed to recreate a boat. BoatPositionInBoard is in
        /// board-local space.
        /// </summary>
        private class BoatData
        {
            public Card BoatCard = null;
            public CardDataConfig BoatConfig = null;
            public CardDataConfig BoatCrew = null;
            public Vector3 BoatPositionInBoard;
        }

        /// <summary>
        /// Also hooks despawn so the entry is removed. Crew and position are filled in later by
        /// SaveBoats.
        /// </summary>
        private BoatData CreateBoat(Card p_boat)
        {
            p_boat.onDespawn += RemoveBoat;
            return new BoatData()
            {
                BoatCard = p_boat,
                BoatConfig = p_boat.CardBehavior.Config
            };
        }

        /// <summary>
        /// Removes the first entry for this card from the current board's route list, and does
        /// nothing if that route has no list.
        /// </summary>
        private void RemoveBoat(Card p_boat, bool a)
        {
            if (!m_boatsPerRoute.ContainsKey(Board.Current.routeDataConfig))
            {
                return;
            }
            for (int i = 0; i < m_boatsPerRoute[Board.Current.routeDataConfig].Count; i++)
            {
                if (p_boat == m_boatsPerRoute[Board.Current.routeDataConfig][i].BoatCard)
                {
                    m_boatsPerRoute[Board.Current.routeDataConfig].RemoveAt(i);
                    return;
                }
            }
        }

        Dictionary<RouteDataConfig, List<BoatData>>.Enumerator l_enumerator;
        List<Stackable> l_stack = null;
        /// <summary>
        /// For each boat card still set on p_route, stores the board-local position and the config
        /// of the first crew member in its stack. Other crew members are ignored. BoatCrew is
        /// cleared first, so a boat whose crew left stores none.
        /// </summary>
        private void SaveBoats(RouteDataConfig p_route)
        {
            l_enumerator = m_boatsPerRoute.GetEnumerator();
            while (l_enumerator.MoveNext())
            {
                if (l_enumerator.Current.Key == p_route)
                {
                    for (int i = 0; i < l_enumerator.Current.Value.Count; i++)
                    {
                        if(l_enumerator.Current.Value[i].BoatCard != null)
                        {
                            l_enumerator.Current.Value[i].BoatPositionInBoard = Board.Current.transform.InverseTransformPoint(l_enumerator.Current.Value[i].BoatCard.transform.position);

                            l_stack = l_enumerator.Current.Value[i].BoatCard.Stackable.GetAllInStack();
                            l_enumerator.Current.Value[i].BoatCrew = null;

                            for (int l = 0; l < l_stack.Count; l++)
                            {
                                if(l_stack[l] != null && l_stack[l].Card.CardBehavior.Config.Tag.HasFlag(CardTag.CrewMember))
                                {
                                    l_enumerator.Current.Value[i].BoatCrew = l_stack[l].Card.CardBehavior.Config;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        Card l_crew = null;
        Vector3 l_position;
        /// <summary>
        /// Creates fresh cards at the stored local positions converted back with TransformPoint,
        /// rebinds BoatCard and its despawn hook, and stacks any saved crew member onto its boat.
        /// </summary>
        private void RetrieveBoats(RouteDataConfig p_route)
        {
            m_boatsPerRoute.TryGetValue(p_route, out List<BoatData> l_boats);
            if (l_boats == null)
            {
                return;
            }

            m_loadingBoats = true;
            
            for (int i = 0; i < l_boats.Count; i++)
            {
                l_position = Board.Current.transform.TransformPoint(l_boats[i].BoatPositionInBoard);
                
                l_boats[i].BoatCard = Singleton<CardCreator>.Instance.CreateLoadedCard(l_boats[i].BoatConfig, l_position, 0f, 0f, true, Board.Current);
                
                l_boats[i].BoatCard.onDespawn += RemoveBoat;

                if (l_boats[i].BoatCrew != null)
                {
                    l_crew = Singleton<CardCreator>.Instance.CreateLoadedCard(l_boats[i].BoatCrew, l_position, 0f, 0f, true, Board.Current);

                    l_crew.Stackable.AttachToStackable(l_boats[i].BoatCard.Stackable, true);
                }
            }

            m_loadingBoats = false;
        }

        Vector3 l_randomPosInBoard;
        List<Card> l_thunderAttractingCards = null;
        /// <summary>
        /// Picks a random point within ±boardLimits of the board's position, with z at 0. For
        /// example, limits (5,3) on a board at (10,0) give x between 5 and 15 and y between -3 and
        /// 3. If any thunder-attracting cards are within range of that point, the strike moves to
        /// one of them chosen at random.
        /// </summary>
        private void GetThunderPos()
        {
            l_randomPosInBoard = new Vector3(Board.Current.transform.position.x + 
                Random.Range(-Board.Current.routeDataConfig.boardLimits.x, Board.Current.routeDataConfig.boardLimits.x),
                Board.Current.transform.position.y + 
                Random.Range(-Board.Current.routeDataConfig.boardLimits.y, Board.Current.routeDataConfig.boardLimits.y));

            l_thunderAttractingCards = Singleton<CardsInBoardManager>.Instance.GetThunderAttractingCardsInRange(l_randomPosInBoard, m_config.ThunderAttractionCardsRange, true);

            if (l_thunderAttractingCards.Count > 0)
            {
                l_randomPosInBoard = l_thunderAttractingCards[Random.Range(0, l_thunderAttractingCards.Count)].transform.position;
            }
        }

        List<Card> l_cards = null;
        /// <summary>
        /// Strikes at the position chosen by the last GetThunderPos call. Backpack cards are
        /// skipped. Matching cards are transformed. Conscious thunder-element fighters gain the
        /// buff, and other conscious fighters owned by the player take damage.
        /// </summary>
        [Button]
        private void ThrowThunder()
        {
            OnPlayThunder?.Invoke();
            
            m_thunderParticle.transform.position = m_thunderWarningSprite.transform.position;
            m_thunderParticle.gameObject.SetActive(true);
            m_thunderParticle.PlayEnteryAnimations();
            
            l_cards = Singleton<CardsInBoardManager>.Instance.GetCardsInRange(m_config.ThunderHitRange, l_randomPosInBoard);

            Singleton<AudioManager>.Instance.Play(SFX.ThunderStrike, l_randomPosInBoard);

            AttackStrength l_attackStrength = AttackStrength.NORMAL;
            bool l_isAnimated = false;

            for (int i = 0; i < l_cards.Count; i++)
            {
                if (Singleton<CardCreator>.Instance.IsInBackpack(l_cards[i]))
                {
                    continue;
                }

                // Each transformation whose CardBefore matches despawns the card and creates its
                // CardAfter at the same position.
                for (int j = 0; j < m_config.CardTransformations.Count; j++)
                {
                    Vector3 l_cardTransformationPos = l_cards[i].transform.position;
                    
                    if (l_cards[i].CardBehavior.Config == m_config.CardTransformations[j].CardBefore)
                    {
                        l_cards[i].Despawn(null, true, false);
                        Singleton<CardCreator>.Instance.Create(m_config.CardTransformations[j].CardAfter, l_cardTransformationPos);       
                    }
                }
                
                if (l_cards[i].Fighter != null)
                {
                    if (l_cards[i].Fighter.Unconscious)
                    {
                        continue;
                    }
                    
                    if (l_cards[i].Fighter.Behavior.Config.Element == Element.Thunder)
                    {
                        l_cards[i].Fighter.StatusEffectBehaviour.AddStatusEffect(m_config.ThunderBuff, m_config.ThunderBuff.value, m_config.ThunderBuff.effectDuration);
                    }
                    else if(l_cards[i].OwnedByPlayer)
                    {
                        l_cards[i].Fighter.TakeDamage(m_config.ThunderDamage, Element.Thunder, out l_isAnimated, out l_attackStrength, 0, 0, false);
                    }
                }
                else if (m_config.CardsToRecoverUses.Contains(l_cards[i].CardBehavior.Config))
                {
                    // Uses are set to ThunderRecoverUses, capped at the config's Uses. For
                    // example, 3 recovered uses on a card with 2 uses gives 2.
                    l_cards[i].RemainingUses = m_config.ThunderRecoverUses;
                    l_cards[i].RemainingUses = Mathf.Min(l_cards[i].RemainingUses, l_cards[i].CardBehavior.Config.Uses);
                }
            }
        }

        /// <summary>
        /// Shader property that drives the fill of the warning circle.
        /// </summary>
        private static string s_fillCircleParameterID = "_Fill";
        /// <summary>
        /// Kept as a field so Save can store wait progress. After Load, the restored value counts
        /// against a newly drawn random wait.
        /// </summary>
        float l_thunderElapsedTime = 0;
        /// <summary>
        /// Repeats until stopped: wait a random game time, show a warning at the strike position,
        /// fill it over TimeToFallThunder, strike, fade the color back, then hide the sprites.
        /// </summary>
        private IEnumerator ManageThunder()
        {
            while (true)
            {
                m_thunderWarningSprite.color = m_initialThunderColor;
                m_thunderWarningCircleSPR.color = m_initialThunderColor;
                m_thunderWarningCircleSPR.material.SetFloat(s_fillCircleParameterID, 0f);

                float l_randomTime = Random.Range(m_config.RandomTimeBetweenThunders.x, m_config.RandomTimeBetweenThunders.y);

                while (l_thunderElapsedTime < l_randomTime)
                {
                    l_thunderElapsedTime += GameTime.DeltaTime;
                    yield return null;
                }

                l_thunderElapsedTime = 0f;

                GetThunderPos();

                m_thunderWarningSprite.gameObject.SetActive(true);

                // Scales the sprite so its width equals the hit diameter. For example, a range of
                // 3 on a sprite 2 units wide gives a scale of 3, so the sprite is 6 units wide.
                float l_randomSize = m_config.ThunderHitRange * 2 / m_thunderWarningSprite.sprite.bounds.size.x;
                m_thunderWarningSprite.transform.localScale = new Vector3(l_randomSize, l_randomSize, 1);
                m_thunderWarningSprite.transform.position = l_randomPosInBoard;

                float elapsed = 0f;

                while (elapsed < m_config.TimeToFallThunder) 
                {
                    m_thunderWarningSprite.color = Color.Lerp(m_initialThunderColor, m_finalThunderColor, m_appearThunderCurve.Evaluate(elapsed / m_appearThunderDuration));
                    m_thunderWarningCircleSPR.color = Color.Lerp(m_initialThunderColor, m_finalThunderColor, m_appearThunderCurve.Evaluate(elapsed / m_appearThunderDuration));
                    m_thunderWarningCircleSPR.material.SetFloat(s_fillCircleParameterID, elapsed / m_config.TimeToFallThunder);
                    yield return null;
                    // Time is added after the yield, so the first frame shows the initial color
                    // and an empty fill.
                    elapsed += GameTime.DeltaTime;
                }

                m_thunderWarningCircleSPR.material.SetFloat(s_fillCircleParameterID, 1f);

                ThrowThunder();

                float colorTransitionTime = 1f;
                elapsed = 0f;
                // The loop runs for two seconds, but Lerp clamps, so the color reaches its initial
                // value after one second and holds there.
                while (elapsed < colorTransitionTime * 2f)
                {
                    m_thunderWarningSprite.color = Color.Lerp(m_finalThunderColor, m_initialThunderColor, elapsed / colorTransitionTime);
                    m_thunderWarningCircleSPR.color = Color.Lerp(m_finalThunderColor, m_initialThunderColor, elapsed / colorTransitionTime);
                    yield return null;
                    elapsed += Time.deltaTime;
                }

                m_thunderParticle.gameObject.SetActive(false);
                m_thunderWarningSprite.gameObject.SetActive(false);
            }
        }
        
        public int LoadOrder => 10;
        
        /// <summary>
        /// Only points, the thunder timer and boats are stored. Active flags and the current route
        /// come from BoardChanged.
        /// </summary>
        public void Save()
        {
            SaveHandlerManager.Instance.Save("CURRENT_ROCK_SLIDE_POINTS", CurrentRockSlidePoints);
            SaveHandlerManager.Instance.Save("THUNDER_ELAPSED_TIME", l_thunderElapsedTime);
            SaveHandlerManager.Instance.Save("BOATS_PER_ROUTE", m_boatsPerRoute);
        }

        float l_currentRockSlide = 0;
        /// <summary>
        /// Points are read into a field first because a property cannot be passed by ref, then
        /// assigned and pushed to listeners and the UI.
        /// </summary>
        public IEnumerator Load()
        {
            SaveHandlerManager.Instance.Load("CURRENT_ROCK_SLIDE_POINTS", ref l_currentRockSlide);
            SaveHandlerManager.Instance.Load("THUNDER_ELAPSED_TIME", ref l_thunderElapsedTime);
            SaveHandlerManager.Instance.Load("BOATS_PER_ROUTE", ref m_boatsPerRoute);

            CurrentRockSlidePoints = l_currentRockSlide;
            UpdatePoints();
            
            yield return null;
        }
    }
}
