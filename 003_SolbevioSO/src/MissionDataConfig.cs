/*
 * Defines a mission asset: localized name, description and flavour text, a mission type with
 * type-specific fields, a target score, a time limit and rewards. Results merges the two
 * serialized reward arrays into one cached array. GetMissionDescription fills the description's
 * format placeholders with the values that suit the mission type.
 */
using Solbevio.Adaptors;
using System;
using UnityEngine;

namespace Solbevio.SO
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "MissionData",
    menuName = "ScriptableObjects/Interactables/Mission Data", order = 0)]
    public class MissionDataConfig : ScriptableObject
    {
        public LocalizedString newMissionName;
        public LocalizedString newDescription;
        public LocalizedString newFlavourText;
        public MissionType missionType;
        [NaughtyAttributes.ShowIf("missionType", MissionType.Capture)]
        public Element captureElement;
        [NaughtyAttributes.ShowIf("missionType", MissionType.BattleTrainer)]
        public CardDataConfig trainerCard;
        public RecipeConfig recipe;
        public CardDataConfig relatedCard;
        public CardTag relatedTag;
        public LocalizedString relatedTagName;
        public float targetScore;
        public float timeToComplete;
        public bool hasTimeLimit = true;
        public int adventurePointsRewarded;
        public bool randomizeReward;
        public int amountOfRewards;
        [SerializeField]
        private RandomCard[] rewards;
        [SerializeField]
        private RandomReward[] packReward;
        /// <summary>
        /// Cache filled on the first non-empty read of Results. l_lenght holds the size while the
        /// cache is built.
        /// </summary>
        private RandomRewardBase[] l_results;
        private int l_lenght;
        /// <summary>
        /// Builds the array once, cards first and pack rewards after, then returns the same
        /// instance on every later read. Edits to rewards or packReward after that first read are
        /// therefore not reflected. With two cards and one pack, the result has three entries and
        /// the pack sits at index 2. When both arrays are null or empty, a fresh empty array is
        /// returned and nothing is cached.
        /// </summary>
        public RandomRewardBase[] Results
        {
            get
            {
                if (l_results == null)
                {
                    l_lenght = 0;

                    if (rewards != null)
                    {
                        l_lenght += rewards.Length;
                    }
                    if (packReward != null)
                    {
                        l_lenght += packReward.Length;
                    }

                    if (l_lenght == 0)
                    {
                        return Array.Empty<RandomRewardBase>();
                    }

                    l_results = new RandomRewardBase[l_lenght];

                    int curInd = 0;
                    if (rewards != null)
                    {
                        for (int i = 0; i < rewards.Length; i++)
                        {
                            l_results[curInd] = rewards[i];
                            curInd++;
                        }
                    }
                    if (packReward != null)
                    {
                        for (int i = 0; i < packReward.Length; i++)
                        {
                            l_results[curInd] = packReward[i];
                            curInd++;
                        }
                    }
                }

                return l_results;
            }
        }

        /// <summary>
        /// Placeholders depend on the type. Stack fills {0} with targetScore and {1} with the card
        /// name, or with relatedTagName when relatedCard is unset, so "Stack {0} {1}" with 5 and
        /// "Wood" gives "Stack 5 Wood". Types not listed return the text unformatted.
        /// </summary>
        public string GetMissionDescription()
        {
            string desc = newDescription;

            switch (missionType)
            {
                case MissionType.Stack:

                    if (relatedCard != null)
                    {
                        desc = string.Format(desc, targetScore, relatedCard.NewCardName);
                    }
                    else
                    {
                        desc = string.Format(desc, targetScore, relatedTagName);
                    }
                    break;

                case MissionType.Win:
                    desc = string.Format(desc, targetScore);
                    break;

                case MissionType.Capture:
                    desc = string.Format(desc, targetScore, ItemConfigsLocalizationManager.Instance.GetSolbevioElement(captureElement));
                    break;

                // FeedSolbevio reads relatedCard without the fallback Stack uses, so it expects a
                // card to be assigned.
                case MissionType.FeedSolbevio:
                    desc = string.Format(desc, targetScore, relatedCard.NewCardName);
                    break;

                // BattleTrainer fills only {0}, with the trainer card's name.
                case MissionType.BattleTrainer:
                    desc = string.Format(desc, trainerCard.NewCardName);
                    break;
            }

            return desc;
        }
    }
}
