/*
 * Challenge asset that extends mission data with main art and the route it belongs to.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_RouteChallengeData",
        menuName = "ScriptableObjects/Interactables/Challenge Data", order = 0)]
    public class RouteChallengeDataConfig : MissionDataConfig
    {
        public Texture challengeMainArtTexture;
        [NaughtyAttributes.ReadOnly]
        [SerializeField, NaughtyAttributes.ShowAssetPreview(256, 256)]
        private UnityEngine.Sprite m_mainArt;
        public RouteDataConfig routeDataConfig;

        /// <summary>
        /// In the editor, a texture wider than 2048 is cut into a sprite taken from its second
        /// quarter. For a 4096-pixel texture, the rect starts at x 1024, is 1024 wide and full
        /// height, with a centred pivot and 100 pixels per unit. If there is no texture but a
        /// stored sprite exists, the sprite's texture is put back.
        /// </summary>
        private void OnValidate()
        {
            if (challengeMainArtTexture != null &&
            challengeMainArtTexture.width > 2048)
            {
                m_mainArt = Sprite.Create((Texture2D)challengeMainArtTexture,
                    new Rect(challengeMainArtTexture.width / 4.0f, 0.0f, challengeMainArtTexture.width / 4.0f,
                    challengeMainArtTexture.height), new Vector2(0.5f, 0.5f), 100.0f);
            }
            else if (challengeMainArtTexture == null && m_mainArt != null)
            {
                challengeMainArtTexture = m_mainArt.texture;
            }
        }
    }
}
