/*
 * Computes where the image's sprite sits inside its texture, in UV units, and passes that to the
 * material as _UVRemap whenever the component is enabled, either on the existing material or on a
 * new one built from m_shinyShader.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio.UI
{
    public class SpriteLocalCoords : MonoBehaviour
    {
        [Header("Config")] 
        [SerializeField]
        private bool m_createMaterialInstance;

        [Header("Components")]
        [SerializeField]
        private Image m_image;
        [SerializeField]
        private Shader m_shinyShader;

        private Vector4 l_uvRemap;

        void OnEnable()
        {
            // Replaces the serialized reference with the Image on this object.
            m_image = GetComponent<Image>();

            // texelSize is one over the texture size, so a rect 128 wide at x 256 in a 1024
            // texture gives an offset of 0.25 and a width of 0.125.
            l_uvRemap = new Vector4(m_image.sprite.textureRect.x * m_image.sprite.texture.texelSize.x, 
                    m_image.sprite.textureRect.y * m_image.sprite.texture.texelSize.y,
                        m_image.sprite.textureRect.width * m_image.sprite.texture.texelSize.x,
                        m_image.sprite.textureRect.height * m_image.sprite.texture.texelSize.y);

            if (!m_createMaterialInstance)   //Used for reusing existing shaders
            {
                m_image.material.SetVector("_UVRemap", l_uvRemap);
            }
            else    //Used for creating a new material only for this use
            {
                // A new material is created on every enable.
                m_image.material = new Material(m_shinyShader);
                m_image.material.SetVector("_UVRemap", l_uvRemap);
            }
        }
    }
}
