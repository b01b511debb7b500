/*
 * Tilts a UI element toward the mouse pointer, either all the time or only while the pointer is
 * over it, and returns it to flat when tracking stops. Rotation is rebuilt from zero each frame
 * from the viewport offset between pointer and element.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIRotateFollowMouse : MonoBehaviour,
    IPointerEnterHandler,
    IPointerExitHandler
{
    [SerializeField] private RectTransform m_rectTransform;

    [SerializeField] private float m_rotationSpeed = 0.5f;
    [SerializeField] private float m_rotationHighlightStrength;
    [SerializeField] private Vector3 m_multiplyAxis = Vector3.one;
    [SerializeField] private bool m_normalizedRotation;

    [SerializeField] private bool m_detectMouseInside;
    private bool m_isMouseInside;
    [SerializeField] private bool m_useSmoothRotation;

    Vector2 l_tempMousePosition, l_tempObjectPosition;
    Vector3 l_tempRotation = new Vector3();

    private void Update()
    {
        l_tempRotation = Vector3.zero;

        // With detection off the element always follows; with it on, the pointer handlers gate it,
        // and outside the target stays zero.
        if ((m_detectMouseInside && m_isMouseInside) || !m_detectMouseInside)
        {
            l_tempMousePosition = Camera.main.ScreenToViewportPoint(Input.mousePosition);
            l_tempObjectPosition = Camera.main.WorldToViewportPoint(m_rectTransform.position);

            // Viewport coordinates run 0 to 1, so with the element at x 0.5, the pointer at 0.7
            // and strength 20, the y rotation is (0.5-0.7)*20 = -4 degrees.
            l_tempRotation.y = (l_tempObjectPosition.x - l_tempMousePosition.x) * m_rotationHighlightStrength;
            l_tempRotation.x = (l_tempMousePosition.y - l_tempObjectPosition.y) * m_rotationHighlightStrength;

            if (m_normalizedRotation)
            {
                // Scales by the side ratio: a 100x200 element multiplies its y rotation by 200/100
                // = 2.
                if (m_rectTransform.sizeDelta.y > m_rectTransform.sizeDelta.x)
                {
                    l_tempRotation.y *= m_rectTransform.sizeDelta.y / m_rectTransform.sizeDelta.x;
                }
                else if (m_rectTransform.sizeDelta.x > m_rectTransform.sizeDelta.y)
                {
                    l_tempRotation.x *= m_rectTransform.sizeDelta.x / m_rectTransform.sizeDelta.y;
                }
            }

            l_tempRotation.z = 0;
        }

        l_tempRotation.x *= m_multiplyAxis.x;
        l_tempRotation.y *= m_multiplyAxis.y;
        l_tempRotation.z *= m_multiplyAxis.z;

        if (m_useSmoothRotation)
        {
            // Covers a fraction deltaTime*speed of the remaining angle each frame, so it
            // approaches the target without exactly reaching it.
            m_rectTransform.rotation = Quaternion.Slerp(
                m_rectTransform.rotation,
                Quaternion.Euler(l_tempRotation),
                Time.deltaTime * m_rotationSpeed
            );
        }
        else
        {
            m_rectTransform.rotation = Quaternion.Euler(l_tempRotation);
        }
    }

    private void OnDisable()
    {
        l_tempRotation = Vector3.zero;
        m_rectTransform.rotation = Quaternion.Euler(l_tempRotation);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (m_detectMouseInside)
            m_isMouseInside = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (m_detectMouseInside)
            m_isMouseInside = false;
    }
}
