using UnityEngine;

namespace Solbevio.SO
{
    /// <summary>
    /// Configuration for a trainer the player will some day do battle with
    /// </summary>
    [CreateAssetMenu(fileName = "TrainerTeam", menuName = "ScriptableObjects/Battle/Trainer Team", order = 100)]
    public class TrainerTeamConfig : ScriptableObject
    {
        /// <summary>
        /// Is the trainer a gym leader? Will give player badges upon victory
        /// </summary>
        public bool isGymLeader;

        /// <summary>
        /// Text when the player first encounters the trainer
        /// </summary>
        public TutorialStepConfig dialogOnStart;

        /// <summary>
        /// Text that will be displayed when the trainer loses the battle
        /// </summary>
        public TutorialStepConfig dialogOnDefeated;

        /// <summary>
        /// Data that defines the trainer
        /// </summary>
        public CardDataConfig trainer;

        /// <summary>
        /// Data of every Stacka the trainer owns
        /// </summary>
        public CardDataLevel[] team;

        /// <summary>
        /// Cards that may drop when this trainer is defeated.
        /// </summary>
        public RandomCard[] drops;
    }
}
