/*
 * Sets one axis of a RectTransform's sizeDelta, leaving the other axis unchanged.
 */
using UnityEngine;

public class UISetDeltaSize : MonoBehaviour
{
    [SerializeField] private RectTransform m_rect;

    Vector2 m_size;

    public void SetRectDeltaSizeY(float p_y)
    {
        // sizeDelta returns a copy, so it is edited and assigned back.
        m_size = m_rect.sizeDelta;
        m_size.y = p_y;
        m_rect.sizeDelta = m_size;
    }
    public void SetRectDeltaSizeX(float p_x)
    {
        m_size = m_rect.sizeDelta;
        m_size.x = p_x;
        m_rect.sizeDelta = m_size;
    }
}
