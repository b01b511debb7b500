using UnityEngine;

namespace Solbevio.Utilities
{
    /// <summary>
    /// Keeps a mouse-trail render texture at the screen's aspect, redrawn every frame with
    /// m_drawShader and published as the global texture _MousePos.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class MousePosToTexture : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField] private int m_textureResolution = 512;
        [SerializeField] private float m_brushSize = 0.05f;
        [SerializeField] private float m_fadeAmount = 0.95f;
        /// <summary>
        /// Smoothing time in seconds for SmoothDamp on the mouse direction; smaller values follow
        /// the mouse faster.
        /// </summary>
        [SerializeField] private float m_smoothDirection = 0.1f;

        [Header("References")]
        [SerializeField] private Shader m_drawShader;
        /// <summary>
        /// Replaced in Awake, so any texture assigned in the inspector is overwritten.
        /// </summary>
        [HideInInspector][SerializeField] private RenderTexture m_outputTexture;

        private float m_textureAspect = 0;
        /// <summary>
        /// Replaced in Awake with a new material built from m_drawShader.
        /// </summary>
        [SerializeField] private Material m_drawMaterial;
        private Vector2Int m_textureSize;

        private RenderTexture m_previousFrame;
        private RenderTexture m_bufferTexture;

        private Camera m_cam;

        private Vector2Int l_textureSize;

        void Awake()
        {
            m_cam = GetComponent<Camera>();

            // The size is fixed at Awake; later window resizes keep this texture size and aspect.
            m_textureSize = CalculateTextureSize(m_textureResolution);

            // Width over height; 512x288 gives about 1.78.
            m_textureAspect = (float)m_textureSize.x / (float)m_textureSize.y;

            m_outputTexture = new RenderTexture(m_textureSize.x, m_textureSize.y, 0, RenderTextureFormat.ARGB32);
            m_outputTexture.wrapMode = TextureWrapMode.Repeat;
            m_outputTexture.Create();

            m_bufferTexture = new RenderTexture(m_textureSize.x, m_textureSize.y, 0, RenderTextureFormat.ARGB32);
            m_previousFrame = new RenderTexture(m_textureSize.x, m_textureSize.y, 0, RenderTextureFormat.ARGB32);
            m_previousFrame.wrapMode = TextureWrapMode.Repeat;
            m_previousFrame.Create();

            // Clear all textures
            ClearTexture(m_outputTexture);
            ClearTexture(m_bufferTexture);
            ClearTexture(m_previousFrame);

            // Set-up material
            m_drawMaterial = new Material(m_drawShader);
            m_drawMaterial.SetFloat("_TextureAspect", m_textureAspect);
        }

        /// <summary>
        /// The longer side equals p_baseResolution and the shorter side is scaled by the screen
        /// aspect: 1920x1080 at 512 gives 512x288, and 1080x1920 gives 288x512.
        /// </summary>
        private Vector2Int CalculateTextureSize(int p_baseResolution)
        {
            float screenAspect = (float)Screen.width / (float)Screen.height;

            if (screenAspect >= 1.0f)
            {
                // Landscape mode, adjust height based on aspect ratio
                return l_textureSize = new Vector2Int(p_baseResolution, Mathf.RoundToInt(p_baseResolution / screenAspect));
            }
            else
            {
                // Portrait mode, adjust width based on aspect ratio
                return l_textureSize = new Vector2Int(Mathf.RoundToInt(p_baseResolution * screenAspect), p_baseResolution);
            }
        }

        void OnDestroy()
        {
            if (m_outputTexture != null) 
                m_outputTexture.Release();

            if (m_previousFrame != null)
                m_previousFrame.Release();

            // This material was created at runtime in Awake, so it is destroyed along with this
            // component.
            if (m_drawMaterial != null)
                Destroy(m_drawMaterial);
        }

        /// <summary>
        /// Clears colour and depth to transparent black, then resets the active target so later
        /// rendering isn't redirected here.
        /// </summary>
        private void ClearTexture(RenderTexture p_target)
        {
            RenderTexture.active = p_target;
            GL.Clear(true, true, Color.clear);
            RenderTexture.active = null;
        }

        Vector3 l_direction;
        Vector3 l_directionVelocityRef;
        Vector3 l_mousePos;
        Vector3 l_mouseCurrentPos, l_mousePreviousPos;
        void Update()
        {
            // The old position has to be saved before the new one is read, or movement would
            // always read as zero.
            l_mousePreviousPos = l_mouseCurrentPos;
            l_mousePos = Input.mousePosition;

            // The pixel position is kept for movement and direction; _MousePos gets x and y as
            // 0..1 of the screen, with z as a moving flag (1 moving, 0 still).
            l_mouseCurrentPos = l_mousePos;

            // Get normalize mouse position
            l_mousePos.x /= Screen.width;
            l_mousePos.y /= Screen.height;
            // Check if the mouse move
            if (l_mouseCurrentPos != l_mousePreviousPos)
            {
                // Mouse is moving
                l_mousePos.z = 1;
            } 
            else
            {
                // Mouse is NOT moving
                l_mousePos.z = 0;
            }

            // Smooth direction
            l_direction = Vector3.SmoothDamp(l_direction, l_mouseCurrentPos - l_mousePreviousPos, ref l_directionVelocityRef, m_smoothDirection);

            m_drawMaterial.SetVector("_MousePos", l_mousePos);
            m_drawMaterial.SetFloat("_BrushSize", m_brushSize);
            m_drawMaterial.SetFloat("_FadeAmount", m_fadeAmount);

            // Direction is a smoothed per-frame delta in screen pixels, not normalised like
            // _MousePos.
            m_drawMaterial.SetVector("_Direction", l_direction);

            // Order matters: _PreviousFrame must hold last frame's output before the draw blit
            // reads it, and the output is only rewritten afterwards through the buffer.
            m_drawMaterial.SetTexture("_PreviousFrame", m_previousFrame);

            // Soft copy the OutputTexture to PreviousFrame, since we can't blit to the OutputTexture
            Graphics.Blit(m_outputTexture, m_previousFrame);

            // Blit the OutputTexture to the BufferTexture, with the DrawMaterial combining our inputs
            Graphics.Blit(m_outputTexture, m_bufferTexture, m_drawMaterial);

            // Blit the BufferTexture back to the OutputTexture, to avoid issues where you can't blit
            // input A -> output A, but you can blit output A -> buffer -> output A
            Graphics.Blit(m_bufferTexture, m_outputTexture);

            // Update material inputs with our new OutputTexture 
            Shader.SetGlobalTexture("_MousePos", m_outputTexture);
        }
    }
}
