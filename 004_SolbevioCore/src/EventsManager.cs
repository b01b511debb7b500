/*
 * Schedules timed map events from a catalogue of event pools and keeps the radio's event text up
 * to date. CheckManagerSpawned hooks the day cycle: at the end of each day VerifyNewEvent may pick
 * an event and an exploration point, and at the start of the next day StartSelectedEvent creates
 * the event on that point. Badge gains can move the manager to a later pool. While events are
 * unlocked, a per-frame coroutine builds the hover text from m_activeEvents and the corrupted
 * points. Save and Load persist the pool, the pending pick and the counters, and a successful Load
 * sets m_loaded so Start does not reset the pool.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Solbevio.Audio;
using Solbevio.Cards;
using Solbevio.GameMechanics;
using Solbevio.SO;
using Solbevio.Save;
using Solbevio.UI;
using Solbevio.Utilities;
using UnityEngine;
using NaughtyAttributes;
using I2.Loc;
using ButtonAttribute = NaughtyAttributes.ButtonAttribute;
using System.Text;

namespace Solbevio.Core
{
    public class EventsManager : Singleton<EventsManager>, ISaveAndLoad
    {
        /// <summary>
        /// Ordered list of pools, each with its own badge threshold, day-count range and event
        /// configs; m_currentEventPoolIndex selects the pool in use.
        /// </summary>
        [SerializeField] private EventCatalogue m_eventCatalogue;
        /// <summary>
        /// Localized format terms, one per event type; the soot term is used for corrupted points
        /// rather than for events.
        /// </summary>
        [SerializeField] private LocalizedString m_foilEventLoc;
        [SerializeField] private LocalizedString m_shinyEventLoc;
        [SerializeField] private LocalizedString m_trainerEventLoc;
        [SerializeField] private LocalizedString m_traderEventLoc;
        [SerializeField] private LocalizedString m_sootEventLoc;

        [Header("DEBUG")]
        [SerializeField] private bool m_startUnlocked;

        /// <summary>
        /// Event picked at the end of a day and waiting to be started on the next day, or null when
        /// nothing is pending.
        /// </summary>
        private EventDataConfig m_selectedEvent;
        private ExplorationPointBehaviour m_selectedEventPoint;
        /// <summary>
        /// Excluded from the next pick unless the pool holds a single config.
        /// </summary>
        private EventDataConfig m_lastSelectedEvent;
        /// <summary>
        /// Configs that can still be picked; InitializePool appends to it and RemoveEventFromPool
        /// takes entries out.
        /// </summary>
        private List<EventDataConfig> m_currentEventPool = new List<EventDataConfig>();
        /// <summary>
        /// Events currently on the map, read each frame by UpdateEventsDescription.
        /// </summary>
        private List<EventDataBehavior> m_activeEvents = new List<EventDataBehavior>();
        private bool m_unlocked;
        private bool m_loaded;
        private int m_currentEventPoolIndex;
        /// <summary>
        /// Days since the last successful pick.
        /// </summary>
        private int m_dayCount;
        /// <summary>
        /// Scratch fields are reused across calls instead of being allocated each time.
        /// </summary>
        private ExplorationPointBehaviour l_selectedEventPoint;
        private EventDataBehavior l_event;

        private StringBuilder l_description = new StringBuilder();
        private (string, string) l_deliveryItems = ("", "");
        private List<(EventDataConfig, ExplorationPointBehaviour)> l_possibleEvents = new List<(EventDataConfig, ExplorationPointBehaviour)>();
        private List<ExplorationPointBehaviour> l_possiblePoints = new List<ExplorationPointBehaviour>();

        public EventDataConfig m_debugEvent;
        public RouteDataConfig m_debugRoute;
        private ExplorationPointBehaviour m_debugPoint;
        private SaveReference l_eventReference;
        private SaveReference l_pointReference;

        /// <summary>
        /// Creates the radio card only if none exists yet, then starts the description coroutine.
        /// </summary>
        public void UnlockEvents()
        {
            m_unlocked = true;

            if (!CardCreator.Instance.RadioCard)
                CardCreator.Instance.CreateRadioCard();

            StartCoroutine(UpdateEventsDescription());
        }

        /// <summary>
        /// Waits for the base Start first; without saved data the game begins at pool 0 with no
        /// days counted.
        /// </summary>
        protected override System.Collections.IEnumerator Start()
        {
            yield return base.Start();

            if (m_startUnlocked)
                UnlockEvents();

            if (!m_loaded)
            {
                m_dayCount = 0;
                InitializePool(0);
            }
        }

        /// <summary>
        /// Subscribes to day and badge callbacks as each manager appears: pre-end-day picks an
        /// event, start-day places it, and a new badge can advance the pool.
        /// </summary>
        protected override void CheckManagerSpawned(Type p_managerType, Singleton p_class)
        {
            base.CheckManagerSpawned(p_managerType, p_class);

            if (p_managerType == typeof(GameTime))
            {
                ((GameTime)p_class).onPreEndDay += VerifyNewEvent;
                ((GameTime)p_class).onStartDay += StartSelectedEvent;
            }

            if (p_managerType == typeof(BadgesManager))
                ((BadgesManager)p_class).onAddBadge += VerifyNewEventPool;
        }

        /// <summary>
        /// Runs without end, one pass per frame, and rebuilds the text only while the radio hint is
        /// showing; each entry is followed by a blank line, and the same text goes to both hint
        /// views.
        /// </summary>
        public System.Collections.IEnumerator UpdateEventsDescription()
        {
            while (true)
            {
                if (UIManager.Instance.HoverHint.RadioShowing)
                {
                    l_description.Clear();

                    for (int i = 0; i < m_activeEvents.Count; i++)
                    {
                        // Null entries in the active list are skipped rather than removed.
                        if (m_activeEvents[i] == null)
                            continue;

                        l_description.AppendLine(GetEventDescription(m_activeEvents[i].Config, m_activeEvents[i].RouteName, m_activeEvents[i].TimeLeft));
                        l_description.AppendLine(" ");
                    }

                    for (int i = 0; i < Singleton<ExplorationManager>.Instance.CorruptedPoints.Count; i++)
                    {
                        l_description.AppendLine(string.Format(LocalizationManager.GetTranslation(m_sootEventLoc.mTerm), Singleton<ExplorationManager>.Instance.CorruptedPoints[i].FormatedRouteName));
                        l_description.AppendLine(" ");
                    }

                    UIManager.Instance.HoverHint.EventsDescription = l_description.ToString();
                    UIManager.Instance.InspectCardUI.StaticHint.EventsDescription = l_description.ToString();
                }

                yield return null;
            }
        }

        /// <summary>
        /// Picks the format term by event type and fills it with the route name and time left; a
        /// delivery inserts the item count and item name first, and an unknown type yields an empty
        /// string.
        /// </summary>
        public string GetEventDescription(EventDataConfig p_event, string p_routeName, float p_timeLeft)
        {
            switch (p_event.m_type)
            {
                case EventDataConfig.EventType.TrainerBattle:
                    return string.Format(LocalizationManager.GetTranslation(m_trainerEventLoc.mTerm),p_routeName, p_timeLeft);
                case EventDataConfig.EventType.Delivery:
                    l_deliveryItems = GetDeliveryItemsText(p_event);
                    return string.Format(LocalizationManager.GetTranslation(m_traderEventLoc.mTerm), l_deliveryItems.Item2, l_deliveryItems.Item1, p_routeName, p_timeLeft);
                case EventDataConfig.EventType.ShinyChance:
                    return string.Format(LocalizationManager.GetTranslation(m_shinyEventLoc.mTerm), p_routeName, p_timeLeft);
                case EventDataConfig.EventType.FoilChance:
                    return string.Format(LocalizationManager.GetTranslation(m_foilEventLoc.mTerm), p_routeName, p_timeLeft);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Counts the recipe entries that differ from the trader card and keeps the last one seen.
        /// For a recipe [A, T, A] with trader card T, the result is (A's name, "2"). Any missing
        /// input, or a recipe made only of the trader card, gives two empty strings.
        /// </summary>
        private (string, string) GetDeliveryItemsText( EventDataConfig p_event)
        {
            if (p_event?.m_traderCard == null)
                return ("","");
            
            if (p_event.m_traderRecipeConfig == null)
                return ("", "");

            CardDataConfig l_cardData = null;
            int l_index = 0;
            for (int i = 0; i < p_event.m_traderRecipeConfig.recipe.Length; i++)
            {
                if (p_event.m_traderRecipeConfig.recipe[i] != p_event.m_traderCard)
                {
                    l_cardData = p_event.m_traderRecipeConfig.recipe[i];
                    l_index++;
                }
            }

            if (l_cardData == null)
                return ("", "");

            return (l_cardData.NewCardName, l_index.ToString());
        }

        /// <summary>
        /// Moves only forward: it takes the highest later pool whose badge threshold is met. For
        /// example, with the current pool at 0, thresholds [0, 2, 4] and 3 badges, it picks pool 1;
        /// with 5 badges it jumps straight to pool 2.
        /// </summary>
        private void VerifyNewEventPool(int p_badgeCount)
        {
            int l_gatePoolIndex = m_currentEventPoolIndex;
            for (int i = m_currentEventPoolIndex + 1; i < m_eventCatalogue.m_eventPools.Count; i++)
            {
                if (m_eventCatalogue.m_eventPools[i].m_badgesToUnlockPool <= p_badgeCount)
                    l_gatePoolIndex = i;
            }

            if (l_gatePoolIndex != m_currentEventPoolIndex)
                InitializePool(l_gatePoolIndex);
        }

        /// <summary>
        /// Appends without clearing, so configs left over from earlier pools stay pickable
        /// alongside the new ones.
        /// </summary>
        private void InitializePool(int p_poolIndex)
        {
            m_currentEventPoolIndex = p_poolIndex;
            for (int i = 0; i < m_eventCatalogue.m_eventPools[m_currentEventPoolIndex].m_eventDataConfigs.Count; i++)
            {
                m_currentEventPool.Add(m_eventCatalogue.m_eventPools[m_currentEventPoolIndex].m_eventDataConfigs[i]);
            }
        }

        /// <summary>
        /// Does nothing until events are unlocked. The threshold is rolled again on every call, and
        /// the integer Random.Range excludes its upper bound: for a range of (2, 5) the roll is 2,
        /// 3 or 4, so a day count of 3 passes on a roll of 2 or 3.
        /// </summary>
        private void VerifyNewEvent()
        {
            if (!m_unlocked)
                return;

            m_dayCount++;
            m_selectedEvent = null;
            int l_dayCountToSpawnEvent = UnityEngine.Random.Range(m_eventCatalogue.m_eventPools[m_currentEventPoolIndex].m_dayCountToSpawnEventRange.x, m_eventCatalogue.m_eventPools[m_currentEventPoolIndex].m_dayCountToSpawnEventRange.y);
            if (m_dayCount >= l_dayCountToSpawnEvent && m_currentEventPool.Count > 0)
            {
                l_possibleEvents.Clear();
                for (int i = 0; i < m_currentEventPool.Count; i++)
                {
                    l_selectedEventPoint = SelectExplorationPoint(m_currentEventPool[i]);
                    // With a single config in the pool, the repeat rule is waived so the pool
                    // never stalls.
                    if (m_currentEventPool.Count == 1 && l_selectedEventPoint != null)
                    {
                        l_possibleEvents.Add((m_currentEventPool[i], l_selectedEventPoint));
                        break;
                    }

                    // Otherwise the last picked config is excluded, and so is any config with no
                    // free point on its routes.
                    if(m_currentEventPool[i] != m_lastSelectedEvent && l_selectedEventPoint != null)
                        l_possibleEvents.Add((m_currentEventPool[i], l_selectedEventPoint));
                }

                if (l_possibleEvents.Count > 0)
                {
                    // The threshold variable is reused here as a random index into the candidates.
                    l_dayCountToSpawnEvent = UnityEngine.Random.Range(0, l_possibleEvents.Count);
                    m_selectedEvent = l_possibleEvents[l_dayCountToSpawnEvent].Item1;
                    m_selectedEventPoint = l_possibleEvents[l_dayCountToSpawnEvent].Item2;
                    m_lastSelectedEvent = m_selectedEvent;
                    ScreenText.Instance.DisplayNewEvent = true;
                    // The counter resets only after a pick; when nothing qualifies it keeps
                    // growing into the next day.
                    m_dayCount = 0;
                }
            }
        }

        /// <summary>
        /// Keeps the map points whose route is listed in the config and that accept an event, and
        /// returns one of them at random, or null when none qualify. It also overwrites
        /// m_selectedEventPoint, which VerifyNewEvent sets again after choosing.
        /// </summary>
        private ExplorationPointBehaviour SelectExplorationPoint(EventDataConfig p_config)
        {
            l_possiblePoints.Clear();
            m_selectedEventPoint = null;
            for(int i =0; i < Singleton<ExplorationMapManager>.Instance.Points.Count; i++)
            {
                if (p_config.m_possibleRoutes.Contains(Singleton<ExplorationMapManager>.Instance.Points[i].RouteData) && Singleton<ExplorationMapManager>.Instance.Points[i].CanAddEventToPoint())
                    l_possiblePoints.Add(Singleton<ExplorationMapManager>.Instance.Points[i]);
            }

            if (l_possiblePoints.Count > 0)
                 m_selectedEventPoint = l_possiblePoints[UnityEngine.Random.Range(0, l_possiblePoints.Count)];
           

            return m_selectedEventPoint;
        }

        /// <summary>
        /// Skipped when the start of the day comes from a loaded save; otherwise it attaches a new
        /// event to the chosen point, plays the radio effects and clears the pending pick.
        /// </summary>
        public void StartSelectedEvent(bool p_loadedStartDay)
        {
            if (!m_unlocked || m_selectedEvent == null || p_loadedStartDay)
                return;

            l_event = new EventDataBehavior();
            l_event.CreateEvent(m_selectedEvent, m_selectedEventPoint);
            m_selectedEventPoint.AddEvent(l_event);
            RadioEffects();
            m_selectedEvent = null;
            m_selectedEventPoint = null;
        }

        public void RadioEffects()
        {
            // There may be no radio card or component yet, in which case no effects play.
            if (CardCreator.Instance.RadioCard?.RadioComponent == null)
                return;

            CardCreator.Instance.RadioCard.RadioComponent.PlayNewEventEffects();
        }

        /// <summary>
        /// Once removed, a config cannot be picked again unless a later InitializePool call appends
        /// it.
        /// </summary>
        public void RemoveEventFromPool(EventDataConfig p_event)
        {
            m_currentEventPool.Remove(p_event);
        }

        /// <summary>
        /// Rebuilds a saved event and registers it as active, without attaching it to a point or
        /// playing radio effects.
        /// </summary>
        public EventDataBehavior LoadEvent(EventDataConfig p_event, ExplorationPointBehaviour p_point)
        {
            l_event = new EventDataBehavior();
            l_event.CreateEvent(p_event, p_point);
            AddActiveEvent(l_event);
            return l_event;
        }

        public void AddActiveEvent(EventDataBehavior p_event)
        {
            m_activeEvents.Add(p_event);
        }

        public void RemoveActiveEvent(EventDataBehavior p_event)
        {
            m_activeEvents.Remove(p_event);
        }

        [Button]
        private void DebugAddEvent()
        {
            for (int i = 0; i < Singleton<ExplorationMapManager>.Instance.Points.Count; i++)
            {
                if (Singleton<ExplorationMapManager>.Instance.Points[i].RouteData == m_debugRoute)
                    m_debugPoint = Singleton<ExplorationMapManager>.Instance.Points[i];
            }

            l_event = new EventDataBehavior();
            l_event.CreateEvent(m_debugEvent, m_debugPoint);
            m_debugPoint.AddEvent(l_event);

            if (CardCreator.Instance.RadioCard != null)
                CardCreator.Instance.RadioCard.RadioComponent.PlayNewEventEffects();
        }

        [Button]
        private void DebugUnlockEvents()
        {
            UnlockEvents();
        }

        public int LoadOrder => 10;

        /// <summary>
        /// The pending point is stored as its route data, so on load it resolves to the first map
        /// point with that route; active events are not written here.
        /// </summary>
        public void Save()
        {
            SaveHandlerManager.Instance.Save("EVENTS_CURRENT_POOL", m_currentEventPool);
            SaveHandlerManager.Instance.Save("EVENTS_SELECTED", new SaveReference(m_selectedEvent));
            SaveHandlerManager.Instance.Save("EVENTS_SELECTED_POINT", new SaveReference(m_selectedEventPoint?.RouteData));
            SaveHandlerManager.Instance.Save("EVENTS_LAST_SELECTED", new SaveReference(m_lastSelectedEvent));
            SaveHandlerManager.Instance.Save("EVENTS_UNLOCKED", m_unlocked);
            SaveHandlerManager.Instance.Save("EVENTS_POOL_INDEX", m_currentEventPoolIndex);
            SaveHandlerManager.Instance.Save("EVENTS_DAY_COUNT", m_dayCount);
        }

        /// <summary>
        /// Without the pool key nothing is read, and Start initializes pool 0 instead.
        /// </summary>
        public System.Collections.IEnumerator Load()
        {
            if (SaveHandlerManager.Instance.HasKey("EVENTS_CURRENT_POOL"))
            {
                m_loaded = true;
                SaveHandlerManager.Instance.Load("EVENTS_UNLOCKED", ref m_unlocked);
                SaveHandlerManager.Instance.Load("EVENTS_DAY_COUNT", ref m_dayCount);
                SaveHandlerManager.Instance.Load("EVENTS_CURRENT_POOL", ref m_currentEventPool);
                SaveHandlerManager.Instance.Load("EVENTS_POOL_INDEX", ref m_currentEventPoolIndex);
                SaveHandlerManager.Instance.Load("EVENTS_SELECTED", ref l_eventReference);
                SaveHandlerManager.Instance.Load("EVENTS_SELECTED_POINT", ref l_pointReference);

                if (m_unlocked)
                    StartCoroutine(UpdateEventsDescription());               

                if (l_eventReference?.Reference != null && l_pointReference?.Reference != null)
                {
                    m_selectedEvent = l_eventReference.Reference as EventDataConfig;

                    for (int i = 0; i < Singleton<ExplorationMapManager>.Instance.Points.Count; i++)
                    {
                        if (Singleton<ExplorationMapManager>.Instance.Points[i].RouteData == l_pointReference.Reference)
                        {
                            m_selectedEventPoint = Singleton<ExplorationMapManager>.Instance.Points[i]; break;
                        }
                    }

                    if (m_selectedEvent != null && m_selectedEventPoint != null)
                        StartSelectedEvent(false);
                }
                else
                {
                    // The last selected event is read only when no pending event and point pair
                    // was restored.
                    SaveHandlerManager.Instance.Load("EVENTS_LAST_SELECTED", ref l_eventReference);
                    if (l_eventReference?.Reference != null)
                        m_lastSelectedEvent = l_eventReference.Reference as EventDataConfig;
                }
            }

            yield return null;
        }
    }
}
