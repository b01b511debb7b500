/*
 * ScriptableObject holding the sprites and name colour used to draw a card's base look. Each
 * sprite field shows an 80 by 80 preview in the Inspector, and the read-only accessors expose
 * these values to other code.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Solbevio.SO
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "CardBaseData", menuName = "ScriptableObjects/Cards/Card Base Data", order = 0)]
    public class CardBaseDataConfig : ScriptableObject
    {
        [ShowAssetPreview(80, 80)]
        [SerializeField] private Sprite border;
        [ShowAssetPreview(80, 80)]
        [SerializeField] private Sprite background;
        [ShowAssetPreview(80, 80)]
        [SerializeField] private Sprite borderEffect;
        [ShowAssetPreview(80, 80)]
        [SerializeField] private Sprite floor;
        [ShowAssetPreview(80, 80)]
        [SerializeField] private Sprite nameContainer;
        [ShowAssetPreview(80, 80)]
        [SerializeField] private Sprite nameContainerShadow;
        [ShowAssetPreview(80, 80)]
        [SerializeField] private Sprite frame;
        [ShowAssetPreview(80, 80)]
        [SerializeField] private Sprite noHouseframe;
        [ShowAssetPreview(80,80)]
        [SerializeField] private Sprite nameFrame;
        [SerializeField] private Color nameColor;

        
        
        /// <summary>
        /// Border returns the frame field and NoHouseBorder returns the noHouseframe field.
        /// </summary>
        public Sprite Border => frame;
        public Sprite NoHouseBorder => noHouseframe;
        public Sprite Background => background;

        public Sprite BorderEffect => borderEffect;

        public Sprite Floor => floor;

        /// <summary>
        /// NameContainer returns the nameFrame field.
        /// </summary>
        public Sprite NameContainer => nameFrame;

        public Sprite NameContainerShadow => nameContainerShadow;
        public Color NameColor => nameColor;
    }
}
