/*
 * Authorable tutorial step asset. It names prerequisite steps and the instructions to run, the
 * trigger event along with its card, pack, day, level, leader or route, how the camera focuses,
 * which BlockElements apply before and after the step, and what it opens or unlocks. Conditional
 * inspector fields hang off Trigger through ShowIf, either by a direct enum match or through the
 * computed Is*Related properties near the end. Moving a trigger between those groups therefore
 * changes which fields designers can edit. Hidden fields keep their serialized values.
 */
using System.Collections.Generic;
using I2.Loc;
using NaughtyAttributes;
using Solbevio.Audio;
using Solbevio.SO;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Tutorial_Step_", menuName = "ScriptableObjects/Tutorial/Step")]
    public class TutorialStepConfig : ScriptableObject
    {
        /// <summary>
        /// Starts as an empty list, so a fresh instance yields an empty list rather than null;
        /// Unity replaces it with serialized data on load. Entries are other step assets, so steps
        /// can form a dependency graph.
        /// </summary>
        [field: SerializeField] public List<TutorialStepConfig> PreRequisites { get; private set; } = new();
        [field: SerializeField] public List<InstructionConfig> Instructions { get; private set; } = new();
        [field: SerializeField] public bool SkippableBySetting { get; private set; }
        [field: SerializeField, Tooltip("When the step is triggered, wait before the first instruction is called")] public float DelayAfterTriggering { get; private set; }

        [field: SerializeField] public TutorialTrigger Trigger { get; private set; }
        /// <summary>
        /// ShowIf with an enum value shows the field only when Trigger equals that value, here
        /// CARD_APPEAR.
        /// </summary>
        [field: SerializeField, ShowIf(nameof(Trigger), TutorialTrigger.CARD_APPEAR)] public CardDataConfig TriggerCard { get; private set; }

        /// <summary>
        /// Each trigger-specific field shows for its one trigger only. If Trigger is changed later,
        /// the now-hidden fields keep their old values.
        /// </summary>
        [field: SerializeField, ShowIf(nameof(Trigger), TutorialTrigger.START_TRAINER_BATTLE)] public CardDataConfig TriggerTrainerCard { get; private set; }
        [field: SerializeField, ShowIf(nameof(Trigger), TutorialTrigger.CARD_WITH_TAG_APPEAR)] public CardTag TriggerCardTag { get; private set; }
        /// <summary>
        /// This shows for any trigger in the card, pack or fighter groups combined by
        /// IsTriggerCardPackOrFighterRelated.
        /// </summary>
        [field: SerializeField, ShowIf(nameof(IsTriggerCardPackOrFighterRelated))] public bool FocusCameraOnTrigger { get; private set; }
        /// <summary>
        /// This shows only for the four card triggers, not for pack or fighter ones.
        /// </summary>
        [field: SerializeField, ShowIf(nameof(IsTriggerCardRelated))] public bool WaitForAppearAnim { get; private set; }
        /// <summary>
        /// UIHighlightOnTriggerCard and FocusOffset appear only while FocusCameraOnTrigger is on;
        /// by its tooltip, CombatHighlightZoom also relies on FocusOffset.
        /// </summary>
        [field: SerializeField, ShowIf(nameof(FocusCameraOnTrigger))] public bool UIHighlightOnTriggerCard { get; private set; }
        [field: SerializeField, ShowIf(nameof(FocusCameraOnTrigger))] public Vector3 FocusOffset { get; private set; }

        [field: SerializeField] public bool HoldsPreviousFocus { get; private set; }

        // When set, this step does NOT clear its camera highlight/zoom/vignette on completion —
        // it stays applied through the next step (or until something else changes it). Use this on
        // consecutive steps that highlight the same element (e.g. Arena → Solbevio dialogue → Reveal)
        // so the tutorial doesn't blink between the board frame and the overworld between each step.
        // Leave it off on the LAST step of the chain so it clears.
        [field: SerializeField, Tooltip("Keeps the current highlight/zoom active when this step ends, " +
                                        "instead of clearing it. Use on consecutive steps that highlight the same " +
                                        "thing (e.g. the arena) to avoid blinking between them. Leave off on the " +
                                        "last step of the chain so it clears.")]
        public bool KeepHighlightAfterStep { get; private set; }
        /// <summary>
        /// This shows for PACK_APPEAR and FINISH_OPENING_PACK through IsTriggerPackRelated.
        /// </summary>
        [field: SerializeField, ShowIf(nameof(IsTriggerPackRelated))] public PackDataConfig TriggerPack { get; private set; }
        [field: SerializeField, ShowIf(nameof(Trigger), TutorialTrigger.DAY_PASS)] public int DayNumber { get; private set; }
        [field: SerializeField, ShowIf(nameof(Trigger), TutorialTrigger.LEVEL_UP)] public int Level { get; private set; }
        /// <summary>
        /// This shows only for DEFEAT_GYM_LEADER.
        /// </summary>
        [field: SerializeField, ShowIf(nameof(Trigger), TutorialTrigger.DEFEAT_GYM_LEADER)] public CardDataConfig GymLeaderCard { get; private set; }
        /// <summary>
        /// A null reference here is a valid setting: per the InfoBox it selects the Hub rather than
        /// meaning a missing value.
        /// </summary>
        [field: SerializeField, ShowIf(nameof(Trigger), TutorialTrigger.GO_TO_ROUTE), InfoBox("Set 'Route' null for Hub")] public RouteDataConfig Route { get; private set; }

        [field: SerializeField] public TutorialEndCondition EndCondition { get; private set; }

        /// <summary>
        /// Uses the same BlockElements type as DialogData.blocks; in each, the Set* flags decide
        /// which state fields the inspector exposes.
        /// </summary>
        [field: SerializeField, Tooltip("These blocks are set before the first instruction")] public BlockElements BlockElementsBeforeStepStarts { get; private set; }
        [field: SerializeField, Tooltip("These blocks are set after the last instruction")] public BlockElements BlockElementsAfterStepEnd { get; private set; }
        [field: SerializeField] public bool UnblockAllAfterStepEndIfTutorialSkipped { get; private set; }

        [field: SerializeField] public bool ShouldOpenWishlistScreen { get; private set; }
        [field: SerializeField] public bool ShouldUnlockEvents { get; private set; }
        [field: SerializeField] public bool ShouldUnlockSoot { get; private set; }
        /// <summary>
        /// Also starts as an empty list, like PreRequisites and Instructions.
        /// </summary>
        [field: SerializeField] public List<StackpediaTutorialEntryConfig> UnlocksStackpediaEntries { get; private set; } = new();

        [field: SerializeField] public bool SetCameraZoomAfterTutorial { get; private set; }
        /// <summary>
        /// Both zoom settings show only while SetCameraZoomAfterTutorial is on;
        /// CameraZoomAfterTutorial defaults to 0.
        /// </summary>
        [field: SerializeField, ShowIf(nameof(SetCameraZoomAfterTutorial))] public float CameraZoomAfterTutorial { get; private set; }
        [field: SerializeField, ShowIf(nameof(SetCameraZoomAfterTutorial))] public bool CameraZoomAfterTutorialReturnToLastPosition { get; private set; }

        /// <summary>
        /// Expression-bodied, so it is computed from Trigger on every access and never serialized.
        /// The or pattern matches four card triggers.
        /// </summary>
        public bool IsTriggerCardRelated => Trigger is TutorialTrigger.CARD_APPEAR or TutorialTrigger.CARD_WITH_TAG_APPEAR or TutorialTrigger.CARD_WITH_VALUE_APPEAR or TutorialTrigger.BLUEPRINT_CARD_APPEAR;
        public bool IsTriggerPackRelated => Trigger is TutorialTrigger.PACK_APPEAR or TutorialTrigger.FINISH_OPENING_PACK;
        /// <summary>
        /// Ten fighter triggers match. LEVEL_UP is among them, so a LEVEL_UP step shows both Level
        /// and FocusCameraOnTrigger.
        /// </summary>
        public bool IsTriggerFighterRelated => Trigger is
            TutorialTrigger.CAPTURE_SOLBEVIO or
            TutorialTrigger.WILD_SOLBEVIO_APPEAR or
            TutorialTrigger.WILD_SOLBEVIO_DEFEATED or
            TutorialTrigger.LEVEL_UP or
            TutorialTrigger.EVOLVE or
            TutorialTrigger.LEARN_ABILITY or
            TutorialTrigger.START_BATTLE or
            TutorialTrigger.STATUS_EFFECT_APPLIED or
            TutorialTrigger.LOSE_BATTLE or
            TutorialTrigger.REACH_LEVEL_CAP;
        /// <summary>
        /// Union of the three groups. For example, PACK_APPEAR fails the card and fighter tests but
        /// passes the pack test, so this returns true.
        /// </summary>
        public bool IsTriggerCardPackOrFighterRelated => IsTriggerCardRelated || IsTriggerPackRelated || IsTriggerFighterRelated;

        /// <summary>
        /// The initializer sets 3 on new instances; saved assets keep whatever value they stored.
        /// </summary>
        [field: SerializeField, Tooltip("Ortho size used when a combat-element highlight (attack speed bar, KO timer, status icon) " +
                                        "focuses the camera. Uses FocusOffset for positioning.")]
        public float CombatHighlightZoom { get; private set; } = 3f;

        /// <summary>
        /// Defaults to true on newly created step assets.
        /// </summary>
        [field: Header("Editor Config")]
        [field: SerializeField] public bool AutomaticallyAddToCatalogue { get; private set; } = true;
    }
}
