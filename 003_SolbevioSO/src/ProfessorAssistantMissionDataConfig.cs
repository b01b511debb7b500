/*
 * Defines a professor or assistant mission asset: its type, a localized description, a tutorial
 * step config linked to completion, type-specific goals and rewards. The type controls which goal
 * fields the inspector shows: PROFESSOR shows the solbevio count and the captured-only flag, and
 * ASSISTANT shows the badge card.
 */
using I2.Loc;
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Mission_ProfessorAssistant_", menuName = "ScriptableObjects/Interactables/Professor Assistant Mission Data", order = 0)]
    public class ProfessorAssistantMissionDataConfig : ScriptableObject
    {

        [System.Serializable]
        public enum ProfessorAssistantMissionType
        {
            NONE, PROFESSOR, ASSISTANT
        }

        [field: SerializeField] public ProfessorAssistantMissionType Type { get; private set; }
        [field: SerializeField] public LocalizedString Description { get; private set; }
        [field: SerializeField] public TutorialStepConfig NarrativeStepOnComplete { get; private set; }

        [field: SerializeField, ShowIf("Type", ProfessorAssistantMissionType.PROFESSOR)]
        public int AmountOfSolbevios { get; private set; }
        [field: SerializeField, ShowIf("Type", ProfessorAssistantMissionType.PROFESSOR)]
        public bool CapturedOnly { get; private set; }

        [field: SerializeField, ShowIf("Type", ProfessorAssistantMissionType.ASSISTANT)]
        public CardDataConfig Badge { get; private set; }

        /// <summary>
        /// The reward settings mirror MissionDataConfig's randomizeReward and amountOfRewards
        /// fields, but packs are listed as PackDataConfig assets rather than RandomReward entries.
        /// </summary>
        [field: SerializeField] public bool RandomizeReward { get; private set; }

        [field: SerializeField] public int AmountOfRewards { get; private set; }

        [field: SerializeField] public RandomCard[] Rewards { get; private set; }

        [field: SerializeField] public List<PackDataConfig> PacksToDrop { get; private set; }
    }
}
