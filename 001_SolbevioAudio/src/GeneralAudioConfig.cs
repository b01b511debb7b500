/*
 * Holds, as a ScriptableObject asset, the FMOD event references and tuning values that audio code
 * reads; AudioManager hands out the asset assigned to it through its AudioConfig property. Every
 * property has a private setter, so values come only from the serialized asset and other code
 * cannot reassign them. The initializers are only the starting values of a newly created asset,
 * and values saved on the asset replace them when it loads.
 */
using NaughtyAttributes;
using FMODUnity;
using UnityEngine;

namespace Solbevio.Audio
{
    public class GeneralAudioConfig : ScriptableObject
    {
        /// <summary>
        /// The field: target applies the attribute to the property's backing field, which is what
        /// Unity serializes; without it, Header and SerializeField would not take effect on these
        /// auto-properties.
        /// </summary>
        [field: Header("Settings")]
        [field: SerializeField, MinValue(0), MaxValue(1)] public float SolbevioAudioChance { get; private set; } = 0.6f;
        /// <summary>
        /// Starts false on a new asset, while ShouldPlayCardSoundOnDrop below starts true.
        /// </summary>
        [field: SerializeField] public bool ShouldPlayCardSoundOnPickUp { get; private set; }
        [field: SerializeField] public bool ShouldPlayCardSoundOnDrop { get; private set; } = true;
        /// <summary>
        /// This value, MinRadioNotifPercent and PercentToPlayStackaSoundEachAttack have no
        /// inspector clamp, so nothing here keeps them between 0 and 1.
        /// </summary>
        [field: SerializeField] public float DecreaseRadioNotifPercent { get; private set; } = 0.1f;
        [field: SerializeField] public float MinRadioNotifPercent { get; private set; } = 0.1f;
        [field: SerializeField] public float PercentToPlayStackaSoundEachAttack { get; private set; } = 0.35f;

        /// <summary>
        /// Space adds a 20-pixel gap in the inspector before the event groups; the stacked Headers
        /// label the section and its first group.
        /// </summary>
        [field: Space(20)]
        [field: Header("FMOD Event References")]
        [field: Header("Cards")]
        [field: SerializeField] public EventReference BoosterPackBuy { get; private set; } 
        [field: SerializeField] public EventReference BoosterPack { get; private set; }
        [field: SerializeField] public EventReference LockCard { get; private set; }
        [field: SerializeField] public EventReference CardDrop { get; private set; }
        [field: SerializeField] public EventReference CardAppear { get; private set; }
        [field: SerializeField] public EventReference CardPickUp { get; private set; }
        [field: SerializeField] public EventReference CardSell { get; private set; }
        [field: SerializeField] public EventReference ShinyAppear { get; private set; }
        [field: SerializeField] public EventReference FoilAppear { get; private set; }
        [field: SerializeField] public EventReference FreezeCard { get; private set; }
        [field: SerializeField] public EventReference CrackFreeze { get; private set; }
        [field: SerializeField] public EventReference BreakFreeze { get; private set; }
        [field: SerializeField] public EventReference ThunderStrike { get; private set; }

        /// <summary>
        /// Headers only group fields in the inspector; grouping and order have no runtime effect,
        /// because code reads each reference by property name.
        /// </summary>
        [field: Header("Tent")]
        [field: SerializeField] public EventReference TentOpen { get; private set; }
        /// <summary>
        /// Tent open and close each have a separate UI variant, so the caller picks which reference
        /// to pass.
        /// </summary>
        [field: SerializeField] public EventReference TentOpenUI { get; private set; }
        [field: SerializeField] public EventReference TentClose { get; private set; }
        [field: SerializeField] public EventReference TentCloseUI { get; private set; }
        [field: SerializeField] public EventReference TentPickUp { get; private set; }
        [field: SerializeField] public EventReference TentDrop { get; private set; }
        [field: SerializeField] public EventReference TentInsert { get; private set; }
        [field: SerializeField] public EventReference SetSolbevioFree { get; private set; }

        [field: Header("UI")]
        [field: SerializeField] public EventReference CompassClickOpen { get; private set; }
        [field: SerializeField] public EventReference CompassOpen { get; private set; }
        [field: SerializeField] public EventReference CompassClickClosed { get; private set; }
        [field: SerializeField] public EventReference CompassClose { get; private set; }
        [field: SerializeField] public EventReference AddRemoveFromBackpack { get; private set; }
        [field: SerializeField] public EventReference GymWonNotif { get; private set; }
        [field: SerializeField] public EventReference StackaDefeatedNotif { get; private set; }
        [field: SerializeField] public EventReference BattleWonNotif { get; private set; }
        [field: SerializeField] public EventReference BattleLostNotif { get; private set; }
        [field: SerializeField] public EventReference DayStartNotif { get; private set; }
        [field: SerializeField] public EventReference NightStartNotif { get; private set; }
        [field: SerializeField] public EventReference LevelUpNotif { get; private set; }
        [field: SerializeField] public EventReference TaskFinishedNotif { get; private set; }
        [field: SerializeField] public EventReference StartTrainerBattleNotif { get; private set; }
        [field: SerializeField] public EventReference Save { get; private set; }

        /// <summary>
        /// These route and map references have no Header of their own, so the inspector lists them
        /// under UI.
        /// </summary>
        [field: SerializeField] public EventReference FollowRoute { get; private set; }
        [field: SerializeField] public EventReference RouteSelect { get; private set; }
        [field: SerializeField] public EventReference CannotFollowRoute { get; private set; }
        [field: SerializeField] public EventReference RouteUnlock { get; private set; }
        [field: SerializeField] public EventReference BlockerRemoved { get; private set; }
        [field: SerializeField] public EventReference OpenMap { get; private set; }
        [field: SerializeField] public EventReference StackpediaNewCapture { get; private set; }
        [field: SerializeField] public EventReference SootAppearMap { get; private set; }
        [field: SerializeField] public EventReference CharAppearMap { get; private set; }
        [field: SerializeField] public EventReference CharDisappearMap { get; private set; }

        [field: Header("SFX")]
        [field: SerializeField] public EventReference Heal { get; private set; }
        [field: SerializeField] public EventReference Ressurect { get; private set; }
        [field: SerializeField] public EventReference Coin { get; private set; }
        /// <summary>
        /// A one-shot reference, separate from the rockslide emitter that AudioManager starts and
        /// stops.
        /// </summary>
        [field: SerializeField] public EventReference RockSlideShort { get; private set; }
        [field: SerializeField] public EventReference AbilityLearn { get; private set; }
        [field: SerializeField] public EventReference AbilityUse { get; private set; }
        [field: SerializeField] public EventReference ExpGain { get; private set; }
        [field: SerializeField] public EventReference SootRiftEffect { get; private set; }

        [field: Header("Combat SFX")]
        [field: SerializeField] public EventReference CriticalAttack { get; private set; }
        [field: SerializeField] public EventReference Buff { get; private set; }
        [field: SerializeField] public EventReference Debuff { get; private set; }
        /// <summary>
        /// One reference per element and strength: eight elements times Normal, Strong and Weak
        /// gives twenty-four attack events, so adding an element means adding three properties
        /// here.
        /// </summary>
        [field: SerializeField] public EventReference AttackAetherNormal { get; private set; }
        [field: SerializeField] public EventReference AttackAetherStrong { get; private set; }
        [field: SerializeField] public EventReference AttackAetherWeak { get; private set; }
        [field: SerializeField] public EventReference AttackFireNormal { get; private set; }
        [field: SerializeField] public EventReference AttackFireStrong { get; private set; }
        [field: SerializeField] public EventReference AttackFireWeak { get; private set; }
        [field: SerializeField] public EventReference AttackNeutralNormal { get; private set; }
        [field: SerializeField] public EventReference AttackNeutralStrong { get; private set; }
        [field: SerializeField] public EventReference AttackNeutralWeak { get; private set; }
        [field: SerializeField] public EventReference AttackPlantNormal { get; private set; }
        [field: SerializeField] public EventReference AttackPlantStrong { get; private set; }
        [field: SerializeField] public EventReference AttackPlantWeak { get; private set; }
        [field: SerializeField] public EventReference AttackRockNormal { get; private set; }
        [field: SerializeField] public EventReference AttackRockStrong { get; private set; }
        [field: SerializeField] public EventReference AttackRockWeak { get; private set; }
        [field: SerializeField] public EventReference AttackThunderNormal { get; private set; }
        [field: SerializeField] public EventReference AttackThunderStrong { get; private set; }
        [field: SerializeField] public EventReference AttackThunderWeak { get; private set; }
        [field: SerializeField] public EventReference AttackWaterNormal { get; private set; }
        [field: SerializeField] public EventReference AttackWaterStrong { get; private set; }
        [field: SerializeField] public EventReference AttackWaterWeak { get; private set; }
        [field: SerializeField] public EventReference AttackSootNormal { get; private set; }
        [field: SerializeField] public EventReference AttackSootStrong { get; private set; }
        [field: SerializeField] public EventReference AttackSootWeak { get; private set; }
    }
}
