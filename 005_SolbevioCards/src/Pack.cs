/*
 * A card pack on the board that the player opens by clicking it. DefinePackData, or Load for a
 * saved pack, builds the ordered reward list. The Draggable grab and release events decide whether
 * a release counts as a click or a drag. Each click draws the next reward and spawns it as a card,
 * mission or battle card. m_remainingCards counts down, so the index Count - remaining moves
 * through the list's tail from front to back. When no draws are left, Despawn plays the disappear
 * animation and hands the object to InstantiatorManager.
 */
using FMODUnity;
using LZTween;
using NaughtyAttributes;
using Solbevio.Adaptors;
using Solbevio.Audio;
using Solbevio.Boards;
using Solbevio.Data;
using Solbevio.Save;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using Range = Solbevio.Utilities.Range;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
namespace Solbevio.Cards
{
    public class Pack : MonoBehaviour, IInstance
	{
		#region VARIABLES
		[Header("Design")]
        [FormerlySerializedAs("_createCardMinOffset")]
        [SerializeField] private float m_createCardMinOffset;
        [FormerlySerializedAs("_createCardMaxOffset")]
        [SerializeField] private float m_createCardMaxOffset;
        [FormerlySerializedAs("_clickTimeLimit")]
        [SerializeField] private float m_clickTimeLimit;
        [FormerlySerializedAs("_clickDisambiguationDistance")]
        [SerializeField] private float m_clickDisambiguationDistance;
        
        [Header("References")]
        [FormerlySerializedAs("_missionCard")]
        [SerializeField] private CardDataConfig m_missionCard;
        [FormerlySerializedAs("_draggable")]
        [SerializeField] private Draggable m_draggable;
        [FormerlySerializedAs("_collision")]
        [SerializeField] private CardCollision m_collision;
        [FormerlySerializedAs("_packGraphics")]
        [SerializeField] private PackGraphics m_packGraphics;
        [SerializeField] private CardWobbleEffectBehaviour m_wobbleEffectBehaviour;
        [SerializeField] private LoopShakeBehavior m_loopShakeBehaviour;
        [SerializeField] private ObjectAnimationBehaviour m_takeoutCardAnim;
        [SerializeField] private ObjectAnimationBehaviour m_appearAnim;
        [SerializeField] private ExecuteInOrderAnim m_disappearAnim;

        [Header("References VFX")]
        [SerializeField] private List<SpriteRenderer> m_dissolveRenderers = new List<SpriteRenderer>();

        [Header("Audio")]
		[FormerlySerializedAs("_audioPlayer")]
		[SerializeField] private CardAudioPlayer m_audioPlayer;

        /// <summary>
        /// Invoked with the mission config, the pack position and false. ResetInstance removes
        /// every listener.
        /// </summary>
        [HideInInspector] public UnityEvent<MissionDataConfig, Vector3, bool> onRequestMissionCreation;

		private PackDataConfig m_packDataConfig;

		/// <summary>
		/// Ordered rewards this pack hands out. The same list is saved and restored under the
		/// _ALL_REWARDS key.
		/// </summary>
		[SerializeField][ReadOnly] private List<RandomReward> m_allRewards = new List<RandomReward>();
        /// <summary>
        /// Pack cards whose condition passed, rebuilt by CopyPackCards.
        /// </summary>
        public RandomReward[] m_packCards;

		private Vector3 m_grabPosition;
		private float m_clickTime;

		/// <summary>
		/// Draws left. The next reward is m_allRewards[Count - m_remainingCards].
		/// </summary>
		[ReadOnly] [SerializeField] private int m_remainingCards;

		private int m_cardQuantity;
		private bool m_sequential;
		private bool m_despawning = false;

		public PackDataConfig PackDataConfig => m_packDataConfig;
		public Bounds Bounds => m_packGraphics.Bounds;
		/// <summary>
		/// Reports empty as soon as Despawn starts, even if draws remain.
		/// </summary>
		public bool IsEmpty => m_despawning || m_remainingCards <= 0;
        public Action<Pack, bool> onDespawn;
		/// <summary>
		/// Static, so it fires after a successful draw from any pack.
		/// </summary>
		public static Action OnCardDrawn;

        #endregion

        #region METODOS
        private void Start()
		{
			// Dragging stays off until the appear animation's completion callback turns it on.
			m_draggable.SetEnabled(false);
			PlayAppearAnimation();
			AddEventListeners();
		}
        private void OnEnable()
        {
	        // Runs on every enable: it restarts the idle shake and hides the dissolve renderers
	        // again.
	        m_loopShakeBehaviour.PlayLoopShake();
	        ResetDissolveRenderers();
        }

        private void ResetDissolveRenderers()
        {
            // Resets the _Dissolve shader value to 0 and deactivates each renderer. Null list
            // entries are skipped. Accessing .material gives each renderer its own material
            // instance.
            for (int i = 0; i < m_dissolveRenderers.Count; i++)
            {
                if(m_dissolveRenderers[i] != null)
                {
					m_dissolveRenderers[i].material.SetFloat("_Dissolve", 0);
					m_dissolveRenderers[i].gameObject.SetActive(false);
                }
            }
        }

        public void PlayBoughtPack() => m_audioPlayer.Play(SFX.BoosterPackBuy);

        private void AddEventListeners()
		{
			m_draggable.onHover.AddListener(DragHoverEventListener);
			m_draggable.onUnhover.AddListener(DragUnhoverEventListener);
			m_draggable.onGrab.AddListener(DragGrabEventListener);
			m_draggable.onRelease.AddListener(DragReleaseEventListener);
            // onMove is null-checked, unlike the other four events.
            m_draggable.onMove?.AddListener(DragMoveEventListener);
		}

		private void DragHoverEventListener()
        {
            UIManager.Instance.HoverHint.ShowPackHint(m_packDataConfig);
        }

        private void DragUnhoverEventListener() => UIManager.Instance.HoverHint.HideWindow(null);

		private void DragGrabEventListener()
        {
	        // The idle shake stops while the pack is held. DragReleaseEventListener restarts it.
	        m_loopShakeBehaviour.StopLoopShake();
	        
			if (m_wobbleEffectBehaviour != null)
            {
				m_wobbleEffectBehaviour.OnStartGrab(false);
			}

			m_audioPlayer?.Play(SFX.BoosterPack);
			// DragReleaseEventListener reads the time stored here, and OnClick reads the grab
			// position stored below.
			m_clickTime = Time.time;
			// Collision stays off while the pack is held and is turned back on at release.
			m_collision.Active = false;
			m_packGraphics.RepositionShadowToDrag();
			m_grabPosition = transform.position;
        }

		private void DragMoveEventListener()
        {
			if(m_wobbleEffectBehaviour != null)
            {
				m_wobbleEffectBehaviour.OnGrabbing();
			}
        }

		private void DragReleaseEventListener(bool p_forcedDrop)
        {
	        m_loopShakeBehaviour.PlayLoopShake();
			m_audioPlayer?.Play(SFX.BoosterPack);
			m_collision.Active = true;
			m_packGraphics.RepositionShadowToDefault();

			// With a limit of 0.2, a 0.15 s hold goes down the click path to OnClick. A 0.5 s hold
			// counts as a drag, and the wobble release gets true instead of false.
			if(Time.time - m_clickTime < m_clickTimeLimit)
            {

				if (m_wobbleEffectBehaviour != null)
                {
					m_wobbleEffectBehaviour.OnReleaseGrab(false);
				}

				OnClick();
			}
            else
            {
				if (m_wobbleEffectBehaviour != null)
                {
					m_wobbleEffectBehaviour.OnReleaseGrab(true);
				}
			}
		}

		/// <summary>
		/// The pack's conditional cards are filtered first. PackDataConfig.GetRewards then builds
		/// the reward list, using the current idea-card spawn chance, the blueprints not yet
		/// revealed and the first-purchase data. Fresh packs may also get an info card. The draw
		/// count is set and clamped before the graphics update.
		/// </summary>
		public void DefinePackData(PackDataConfig p_packDataConfig, bool p_loaded, bool p_firstBoughtPack, CardDataConfig p_firstIdeaCard)
        {
			m_packDataConfig = p_packDataConfig;

			m_packCards = CopyPackCards(m_packDataConfig.packCards);
			m_allRewards = PackDataConfig.GetRewards(m_packCards, 
													  m_packDataConfig.cardsQuantity, 
													  m_packDataConfig.sequential,
													  GameDataManager.Instance.CurrentIdeaCardSpawnChance,
													  HasUnreveleadIdeas(m_packCards),
													  p_firstBoughtPack,
													  p_firstIdeaCard);
			
			m_sequential = m_packDataConfig.sequential;
			// A sequential pack hands out each of its rewards once: the filtered pack cards and the
			// idea or always-drop cards added to them. Otherwise the configured quantity sets how
			// many clicks the pack gives.
			m_remainingCards = m_packDataConfig.sequential ? m_allRewards.Count : m_packDataConfig.cardsQuantity;

			// An info card is only considered for new packs, not loaded ones. Because it is
			// appended at the end and the count is raised by one, it is always drawn last.
			if(!p_loaded)
            {
				if (InfoCardsManager.Instance.IsToSpawnCardFromPack(m_packDataConfig))
                {
					l_infoCard = InfoCardsManager.Instance.GetCardToSpawnFromList(m_packDataConfig.infoCards);

                    if (l_infoCard != null)
                    {
						m_allRewards.Add(new RandomReward { rewardData = l_infoCard });
						m_remainingCards++;
                    }
				}
			}

			// Clamp so DrawCard never indexes before the list start. Example: non-sequential,
			// quantity 3, five rewards gives remaining 3, so draws hit indices 2, 3 and 4, and the
			// first two rewards are skipped. If an info card is then added, there are six rewards
			// and remaining is 4, so draws hit indices 2 to 5.
			if (m_remainingCards > m_allRewards.Count)
				m_remainingCards = m_allRewards.Count;

			m_packGraphics.ChangeGraphics(p_packDataConfig);
			m_packGraphics.ChangeRemainingCards(m_remainingCards);

			// If the entry animation exists and is idle, it is replayed and dragging is turned on
			// when it completes. Otherwise dragging is turned on right away.
			if (m_appearAnim != null && !m_appearAnim.Animating)
            {
				m_draggable.SetEnabled(false);
				m_appearAnim?.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY, () => { m_draggable.SetEnabled(true); });
			}
            else
            {
				m_draggable.SetEnabled(true);
			}
		}

		public void PlayAppearAnimation(bool p_reset = false)
        {
            if (!p_reset)
            {
				// Both branches play the entry animation and turn dragging on when it ends.
				m_appearAnim?.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY, () => { m_draggable.SetEnabled(true); });
			}
            else
            {
				m_appearAnim?.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY, () => { m_draggable.SetEnabled(true); });
			}
		}

		private void OnClick()
        {
			// Clicks that arrive after the despawn has started are ignored.
			if (m_despawning) return;

			// A quick release only draws if the pack barely moved from where it was grabbed.
			if(Vector2.Distance(transform.position, m_grabPosition) < m_clickDisambiguationDistance)
            {
				DrawCard();
			}
		}

		public void DrawCard()
        {
			// An out-of-range count (zero or less, or more than the reward list holds) despawns
			// the pack instead of drawing. The m_despawning check keeps the disappear sequence
			// from starting twice.
			if(m_remainingCards <= 0 || m_remainingCards > m_allRewards.Count)
            {
                if (!m_despawning)
				    Despawn();
				return;
			}

			// Example: with four rewards, remaining 4 reads index 0 and remaining 1 reads index 3.
			l_reward = m_allRewards[m_allRewards.Count - m_remainingCards];
			SpawnCard(l_reward.rewardData, l_reward.soot, RandomRewardBase.GetRarity(l_reward, 0f), l_reward.pacified, l_reward.levelRange, l_reward.equipmentLevel);
			m_remainingCards--;

			m_packGraphics.ChangeRemainingCards(m_remainingCards);

            // The last draw starts Despawn. Any other draw plays the take-out animation.
            if (m_remainingCards <= 0)
                Despawn();
            else
				m_takeoutCardAnim?.PlayEnteryAnimations();

			OnCardDrawn?.Invoke();
        }

		/// <summary>
		/// Collects blueprints in the pack that are neither known cards nor have a known revealed
		/// recipe. The returned list is a reused field, so it is cleared and overwritten on every
		/// call.
		/// </summary>
		private List<CardDataConfig> HasUnreveleadIdeas(RandomReward[] l_packCards)
        {
			l_hasUnreveleadIdeas.Clear();

			for (int i = 0; i < l_packCards.Length; i++)
			{
				l_blueprint = l_packCards[i].rewardData as BlueprintCardDataConfig;

				if (l_blueprint != null && !GameDataManager.Instance.HasKnownCard(l_blueprint) && !GameDataManager.Instance.ContainsRecipe(l_blueprint.recipeRevealed))
				{
					l_hasUnreveleadIdeas.Add(l_blueprint);
				}
			}

			return l_hasUnreveleadIdeas;
		}

		/// <summary>
		/// m_despawning is set first so OnClick, DrawCard and IsEmpty stop further draws. Dragging
		/// is turned off, and only after the disappear animation ends is onDespawn invoked with
		/// true.
		/// </summary>
		public void Despawn()
        {
			m_despawning = true;
			m_draggable.SetEnabled(false);

			m_disappearAnim.PlayListCoroutine(() => 
			{ 
				onDespawn?.Invoke(this, true);
				// Cleared so that ResetInstance, which invokes onDespawn with false, cannot notify
				// the same listeners again.
				onDespawn = null;
				InstantiatorManager.Instance.Destroy(this, gameObject);
			});
        }

        /// <summary>
        /// Spawns reward models on scene
        /// </summary>
        /// <param name="p_reward">Reward to be spawned</param>
		private void SpawnCard(ScriptableObject p_reward, bool p_soot, CardRarity p_rarity, bool p_pacified, Range p_levelRange, int p_equipmentLevel)
        {
			l_tempSpawnedCard = null;

			// Drawing a blueprint resets the idea-card spawn chance. Every other reward type
			// raises it, including types that match none of the branches below.
			if (p_reward.GetType() == typeof(BlueprintCardDataConfig))
			{
				GameDataManager.Instance.ResetIdeaCardSpawnChance();
			}
			else
            {
				GameDataManager.Instance.IncrementIdeaCardSpawnChance();
			}

			// The exact type is compared, so subclasses such as BlueprintCardDataConfig and
			// BattleCardDataConfig skip this branch and reach their own.
			if (p_reward.GetType() == typeof(CardDataConfig))
			{
				l_cardDataConfig = (CardDataConfig)p_reward;
				l_tempSpawnedCard = CardCreator.Instance.Create(l_cardDataConfig, transform.position, m_createCardMinOffset, m_createCardMaxOffset,
					p_forceSoot: p_soot, p_fromPack: true, p_forceShiny: p_rarity == CardRarity.SHINY,
                                                            p_forceGolden: p_rarity == CardRarity.GOLDEN);

				// The equipment level is applied only to cards carrying the Equipment tag flag.
				if ((l_tempSpawnedCard.CardBehavior.Config.Tag & CardTag.Equipment) != 0)
                {
					l_tempSpawnedCard.Equipment?.SetLevel(p_equipmentLevel);
                }

				RegisterRevealedCard(l_cardDataConfig);
			}
            else if(p_reward.GetType() == typeof(CardsCatalogueConfig))
            {
				l_cardsCatalogueConfig = (CardsCatalogueConfig)p_reward;
				// One card is picked at random from the catalogue. The int overload of
				// Random.Range excludes the upper bound, so every index is valid.
				l_cardDataConfig = (CardDataConfig)l_cardsCatalogueConfig.cardsData[UnityEngine.Random.Range(0, l_cardsCatalogueConfig.cardsData.Length)];
				CardCreator.Instance.Create(l_cardDataConfig, transform.position, m_createCardMinOffset, m_createCardMaxOffset, 
											p_forceSoot: p_soot, p_fromPack: true, p_forceShiny: p_rarity == CardRarity.SHINY,
                                     p_forceGolden: p_rarity == CardRarity.GOLDEN);
				RegisterRevealedCard(l_cardDataConfig);
			}
            else if(p_reward.GetType() == typeof(MissionDataConfig))
            {
				l_missionDataConfig = (MissionDataConfig)p_reward;
				onRequestMissionCreation?.Invoke(l_missionDataConfig, transform.position, false);
				// Mission creation is left to onRequestMissionCreation listeners, and the
				// known-card record uses m_missionCard.
				RegisterRevealedCard(m_missionCard);
			}
			else if(p_reward.GetType() == typeof(RouteChallengeDataConfig))
			{
				l_missionDataConfig = (MissionDataConfig)p_reward;
				onRequestMissionCreation?.Invoke(l_missionDataConfig, transform.position, false);
				RegisterRevealedCard(m_missionCard);
			}
            else if(p_reward.GetType() == typeof(BlueprintCardDataConfig))
            {
				l_blueprintCardDataConfig = (BlueprintCardDataConfig)p_reward;
				// Blueprints are spawned without a rarity and are not registered as known here.
				CardCreator.Instance.Create(l_blueprintCardDataConfig, transform.position, m_createCardMinOffset, m_createCardMaxOffset, 
											p_forceSoot: p_soot, p_fromPack: true);
            }
            else if(p_reward.GetType() == typeof(BattleCardDataConfig))
            {
				l_battleCardDataConfig = (BattleCardDataConfig)p_reward;
				// The battle card's level is rolled from p_levelRange. The FOIL, SHINY and GOLDEN
				// flags come from the single rarity, so at most one of them is true.
				CardCreator.Instance.Create(l_battleCardDataConfig, null, 
												p_pacified,
												transform.position, 
												m_createCardMinOffset, 
												m_createCardMaxOffset, 
												p_levelRange.RandomizeInt(),
												true,
												null,
                                                true, p_soot, p_rarity == CardRarity.FOIL,
                                                default(Card.EggStats),
                                                p_rarity == CardRarity.SHINY,
                                                false, false, false,
                                                p_rarity == CardRarity.GOLDEN);
				RegisterRevealedCard(l_battleCardDataConfig);
            }
            else if(p_reward.GetType() == typeof(StackaCardDataConfig))
            {
				l_battleCardDataConfig = (BattleCardDataConfig)p_reward;
				CardCreator.Instance.Create(l_battleCardDataConfig, null,
                                                p_pacified,
                                                transform.position,
                                                m_createCardMinOffset,
                                                m_createCardMaxOffset,
                                                p_levelRange.RandomizeInt(),
                                                true,
                                                null,
                                                true, p_soot, p_rarity == CardRarity.FOIL,
                                                default(Card.EggStats),
                                                p_rarity == CardRarity.SHINY,
                                                false, false, false,
                                                p_rarity == CardRarity.GOLDEN);
				RegisterRevealedCard(l_battleCardDataConfig);
			}
		}

		/// <summary>
		/// The known card is recorded against this pack's config.
		/// </summary>
		private void RegisterRevealedCard(CardDataConfig p_cardDataConfig)
        {
			GameDataManager.Instance.AddKnownCard(m_packDataConfig, p_cardDataConfig);
		}

		/// <summary>
		/// Keeps entries whose condition is null or evaluates true, building new RandomReward
		/// entries field by field. The array is then shrunk to fit. Example: five entries with two
		/// failing conditions gives an array of three.
		/// </summary>
		private RandomReward[] CopyPackCards(RandomReward[] p_packCards)
        {
			l_count = 0;
			l_result = new RandomReward[p_packCards.Length];

			for (int i = 0; i < p_packCards.Length; i++)
			{
				if(p_packCards[i].condition == null || p_packCards[i].condition.Result())
                {
					l_result[l_count] = new RandomReward();
					l_result[l_count].rewardData = p_packCards[i].rewardData;
					l_result[l_count].chance = p_packCards[i].chance;
					l_result[l_count].condition = p_packCards[i].condition;
					l_result[l_count].soot = p_packCards[i].soot;
					l_result[l_count].foilChance = p_packCards[i].foilChance;
					l_result[l_count].shinyChance = p_packCards[i].shinyChance;
					l_result[l_count].goldenChance = p_packCards[i].goldenChance;
					l_result[l_count].alwaysDrop = p_packCards[i].alwaysDrop;
					l_result[l_count].pacified = p_packCards[i].pacified;
					l_result[l_count].levelRange = p_packCards[i].levelRange;
					l_result[l_count].equipmentLevel = p_packCards[i].equipmentLevel;
					l_count++;
				}
			}

			if(l_count != l_result.Length)
				Array.Resize(ref l_result, l_count);

			return l_result;
		}

		[Button]
		private void LogRewards()
        {
            for (int i = 0; i < m_allRewards.Count; i++)
            {
				Debug.Log(m_allRewards[i].rewardData.name);
			}
        }

		#endregion

		#region INTERFACES
		/// <summary>
		/// Prepares the instance for reuse. It notifies any remaining despawn listener with false,
		/// clears the despawn flag and mission listeners, and resets rotation, pack graphics and
		/// dissolve renderers.
		/// </summary>
		public void ResetInstance()
        {
			onDespawn?.Invoke(this, false);
			onDespawn = null;
			m_despawning = false;

			onRequestMissionCreation.RemoveAllListeners();

			m_wobbleEffectBehaviour.ResetRotation();
			m_packGraphics.ResetInstance();
			ResetDissolveRenderers();
        }

		public GameObject GetPrefab() => gameObject;
        #endregion

        #region SAVE/LOAD

        /// <summary>
        /// Each key is p_index plus a fixed suffix, and Load reads the same four suffixes.
        /// </summary>
        public void Save(string p_index)
        {
			SaveHandlerManager.Instance.Save(p_index + "_REMAINING_CARDS", m_remainingCards);
			SaveHandlerManager.Instance.Save(p_index + "_CARD_QUANTITY", m_packDataConfig.cardsQuantity);
			SaveHandlerManager.Instance.Save(p_index + "_SEQUENTIAL", m_packDataConfig.sequential);
			SaveHandlerManager.Instance.Save(p_index + "_ALL_REWARDS", m_allRewards);
        }

		/// <summary>
		/// Restores the count and reward list saved under p_index and rebuilds m_packCards from
		/// p_cards. A pack saved with no draws left despawns at once.
		/// </summary>
		public void Load(string p_index, RandomReward[] p_cards)
        {
			SaveHandlerManager.Instance.Load(p_index + "_REMAINING_CARDS", ref m_remainingCards);
			SaveHandlerManager.Instance.Load(p_index + "_CARD_QUANTITY", ref m_cardQuantity);
			SaveHandlerManager.Instance.Load(p_index + "_SEQUENTIAL", ref m_sequential);
			SaveHandlerManager.Instance.Load(p_index + "_ALL_REWARDS", ref m_allRewards);

			m_packCards = CopyPackCards(p_cards);
			m_packGraphics.ChangeRemainingCards(m_remainingCards);

			if (m_remainingCards <= 0)
				Despawn();
        }
        #endregion

        /// <summary>
        /// Scratch fields reused by the methods above. Their values carry over between calls.
        /// </summary>
        private RandomReward[] l_result;
		private List<CardDataConfig> l_hasUnreveleadIdeas = new List<CardDataConfig>();
		private CardDataConfig l_infoCard;
		private RandomReward l_reward;
		private BlueprintCardDataConfig l_blueprint; 
		private CardDataConfig l_cardDataConfig;
		private CardsCatalogueConfig l_cardsCatalogueConfig;
		private MissionDataConfig l_missionDataConfig;
		private BlueprintCardDataConfig l_blueprintCardDataConfig;
		private BattleCardDataConfig l_battleCardDataConfig;
		private Card l_tempSpawnedCard;

		private int l_count;
    }
}
