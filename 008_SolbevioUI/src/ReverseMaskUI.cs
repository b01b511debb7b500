/*
 * Places a mask image and a dashed outline image over a target so both match its on-screen
 * rectangle plus padding. One overload takes a UI RectTransform and projects its centre through
 * Camera.main. The other takes world Bounds and projects their min, max and centre through
 * MainCamera.CAMERA. Both convert screen points into canvas-local points, set size and anchored
 * position on both images, then shift each image back inside the canvas. TurnOff hides the outline
 * and collapses the mask, and inspector buttons run either overload on debug references.
 */
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio.UI
{
    public class ReverseMaskUI : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private Image m_maskImage;
        [SerializeField] private Image m_dashesImage;
        [SerializeField] private Vector2 m_defaultPadding;
        [SerializeField] private RectTransform m_canvasRect;
        
        [NaughtyAttributes.Button]
        public void TurnOff()
        {
            m_dashesImage.gameObject.SetActive(false);
            m_maskImage.sprite = null;
            m_maskImage.rectTransform.sizeDelta = Vector2.zero;
        }

        /// <summary>
        /// Sets the size of the UI to match the bounds but do not affects its original transform
        /// </summary>
        public void SetImageSize(RectTransform p_source, Vector2 p_padding = new())
        {
            // A null source leaves both images as they were.
            if (p_source == null)
            {
                return;
            }
            this.m_dashesImage.gameObject.SetActive(true);
            
            // A zero padding, including the default argument, means m_defaultPadding, so an exact
            // zero padding cannot be requested.
            l_padding = p_padding == Vector2.zero ? this.m_defaultPadding : p_padding;
            
            // The source's local rect size is used as the image size with no scale conversion.
            Vector2 l_imageSize = p_source.rect.size;

            Vector2 l_finalImageSize = new Vector2(l_imageSize.x + l_padding.x, l_imageSize.y + l_padding.y);

            m_dashesImage.rectTransform.sizeDelta = l_finalImageSize;
            m_maskImage.rectTransform.sizeDelta = l_finalImageSize;
            
            // This overload converts against the mask's own canvas rect, while the Bounds overload
            // uses m_canvasRect.
            RectTransform l_canvasRect = m_maskImage.canvas.GetComponent<RectTransform>();
        
            // The rect centre is local to the source, so it is moved to world space before being
            // projected to the screen.
            Vector3 l_meshWorldCenter = p_source.TransformPoint(p_source.rect.center);
        
            Vector3 l_meshScreenCenter = Camera.main.WorldToScreenPoint(l_meshWorldCenter);

            Vector2 l_localPointInRect;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(l_canvasRect, l_meshScreenCenter, m_maskImage.canvas.worldCamera, out l_localPointInRect);

            m_maskImage.rectTransform.anchoredPosition = l_localPointInRect;
            m_dashesImage.rectTransform.anchoredPosition = l_localPointInRect;   
            
            KeepInsideCanvas(m_maskImage.rectTransform);
            KeepInsideCanvas(m_dashesImage.rectTransform);
        }

        public void SetImageSize(Bounds p_bounds, Vector2 p_padding = default)
        {
            m_dashesImage.gameObject.SetActive(true);
            l_tempPadding = p_padding == Vector2.zero ? this.m_defaultPadding : p_padding;
            
            // Converte o min e o max para coordenadas de tela
            l_minScreen = MainCamera.CAMERA.WorldToScreenPoint(p_bounds.min);
            l_maxScreen = MainCamera.CAMERA.WorldToScreenPoint(p_bounds.max);

            // Converte as coordenadas de tela para coordenadas locais do Canvas
            RectTransformUtility.ScreenPointToLocalPointInRectangle(m_canvasRect, l_minScreen, m_maskImage.canvas.worldCamera, out l_minLocal);
            // Only min and max are projected, and Abs keeps the size positive if projection flips
            // an axis. For example, local min (-50,-30), max (50,30) and padding (20,20) give a
            // size of (120,80).
            RectTransformUtility.ScreenPointToLocalPointInRectangle(m_canvasRect, l_maxScreen, m_maskImage.canvas.worldCamera, out l_maxLocal);

            // Calcula o novo tamanho do RectTransform com base nos pontos min e max projetados
            l_finalSize = new Vector2(Mathf.Abs(l_maxLocal.x - l_minLocal.x) + l_tempPadding.x, Mathf.Abs(l_maxLocal.y - l_minLocal.y) + l_tempPadding.y);

            // Converte o centro do Bounds para coordenadas locais no Canvas
            Vector2 l_centerScreenPoint = MainCamera.CAMERA.WorldToScreenPoint(p_bounds.center);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(m_canvasRect, l_centerScreenPoint, m_maskImage.canvas.worldCamera, out Vector2 l_localPointInRect);

            // Ajusta a posição do RectTransform para o ponto central do Canvas
            m_dashesImage.rectTransform.anchoredPosition = l_localPointInRect;
            m_maskImage.rectTransform.anchoredPosition = l_localPointInRect;
            
            // Aplica o tamanho calculado ao RectTransform
            m_dashesImage.rectTransform.sizeDelta = l_finalSize;
            m_maskImage.rectTransform.sizeDelta = l_finalSize;
            
            // Each image is clamped separately after its size and position are set, because the
            // clamp reads their final corners.
            KeepInsideCanvas(m_maskImage.rectTransform);
            KeepInsideCanvas(m_dashesImage.rectTransform);
        }

        private void KeepInsideCanvas(RectTransform p_target)
        {
            // Forces a canvas update so GetWorldCorners reflects the size and position just
            // assigned.
            Canvas.ForceUpdateCanvases();
            
            
            l_targetCorners = new Vector3[4];
            l_canvasCorners = new Vector3[4];

            // In GetWorldCorners, corner 0 is bottom-left and corner 2 is top-right.
            p_target.GetWorldCorners(l_targetCorners);
            m_canvasRect.GetWorldCorners(l_canvasCorners);
            l_tempOffset = Vector3.zero;

            // For example, a target left edge at -5 with the canvas left edge at 0 gives an x
            // offset of 5.
            if (l_targetCorners[0].x < l_canvasCorners[0].x)
            {
                l_tempOffset.x = l_canvasCorners[0].x - l_targetCorners[0].x;
            }

            // Checked after the left edge, so when the target is wider than the canvas the
            // right-edge correction wins; likewise top wins over bottom.
            if (l_targetCorners[2].x > l_canvasCorners[2].x)
            {
                l_tempOffset.x = l_canvasCorners[2].x - l_targetCorners[2].x;
            }

            if (l_targetCorners[0].y < l_canvasCorners[0].y)
            {
                l_tempOffset.y = l_canvasCorners[0].y - l_targetCorners[0].y;
            }

            if (l_targetCorners[2].y > l_canvasCorners[2].y)
            {
                l_tempOffset.y = l_canvasCorners[2].y - l_targetCorners[2].y;
            }

            
            // Only the world position shifts; sizeDelta is left unchanged.
            p_target.position += l_tempOffset;
        }
        
        [Header("Debug")]
        [SerializeField] private ReverseMaskShape m_debugShape;
        
        [SerializeField] private SpriteRenderer m_debugSpriteRenderer;
        
        [SerializeField] private RectTransform m_debugRectTransform;
        
        /// <summary>
        /// Scratch values reused across calls instead of locals.
        /// </summary>
        private Vector2 l_padding;
        private Vector3 l_minScreen;
        private Vector3 l_maxScreen;
        private Vector2 l_tempPadding;
        private Vector2 l_finalSize;
        private Vector2 l_minLocal;
        private Vector2 l_maxLocal;
        private Vector3 l_tempOffset;
        private Vector3[] l_targetCorners;
        private Vector3[] l_canvasCorners;

        /// <summary>
        /// Inspector button that runs the Bounds overload on the debug sprite renderer's bounds.
        /// </summary>
        [NaughtyAttributes.Button]
        private void SetupBounds()
        {
            SetImageSize(m_debugSpriteRenderer.bounds);
        }
        
        /// <summary>
        /// Inspector button that runs the RectTransform overload on the debug rect with default
        /// padding.
        /// </summary>
        [NaughtyAttributes.Button]
        private void SetupBoundsUI()
        {
            SetImageSize(m_debugRectTransform);
        }
    }
}
