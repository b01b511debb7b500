/*
 * Positions the exploration player and picks its sprite. SetPlayerPosition shifts a given position
 * by a serialized offset, and SetupPlayer chooses art from the current trainer card's config.
 */
using Solbevio.Cards;
using Solbevio.SO;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.Serialization;

namespace Solbevio.Core
{
    public class ExplorationPlayerBehaviour : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField]
        private Vector3 m_positionOffset;
        [SerializeField] 
        private SpriteRenderer m_spriteRenderer;
        
        [Header("Player type")]
        [SerializeField]
        private Sprite m_femaleArt;
        [SerializeField]
        private Sprite m_maleArt;
        [SerializeField]
        private CardDataConfig m_maleTrainerConfig;
        [SerializeField]
        private CardDataConfig m_femaleTrainerConfig;
        
        [Header("Animations")]
        [SerializeField]
        private ObjectAnimationBehaviour m_teleportAnimation;

        public ObjectAnimationBehaviour TeleportAnimation => m_teleportAnimation;

        public void SetPlayerPosition(Vector3 p_position)
        {
            // Adds the offset per axis, so position (2, 3, 0) with offset (0, 0.5, -1) puts the
            // player at (2, 3.5, -1).
            transform.position = new Vector3(p_position.x + m_positionOffset.x,
                p_position.y + m_positionOffset.y,
                p_position.z + m_positionOffset.z);
        }   
        
        public void SetupPlayer()
        {
            // Only a match with the female config gives female art; any other config falls back to
            // male art.
            m_spriteRenderer.sprite = CardCreator.Instance.TrainerCard.CardBehavior.Config
                .Equals(m_femaleTrainerConfig) ? m_femaleArt : m_maleArt ;
        }
    }
}
