/*
 * Swaps a UI Image between an open-eye and a closed-eye sprite: it waits a random interval drawn
 * from m_minMaxRandTime, shows the closed sprite for m_blinkDuration seconds, then restores the
 * open sprite and draws a new interval. One timer, l_time, measures both phases and is reset at
 * each switch.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio.UI
{
    public class BlinkEyeBehaviour : MonoBehaviour
    {
        [SerializeField] private Image m_spriteRenderer;
        [SerializeField] private Vector2 m_minMaxRandTime;
        [SerializeField] private float m_blinkDuration = 0.1f;
        [SerializeField] private Sprite m_openEyeSprite;
        [SerializeField] private Sprite m_closeEyeSprite;

        private float m_rand;

        private bool  l_blink;
        private float l_time;

        private void Start()
        {
            // The float overload of Random.Range includes both ends, so with x = 2 and y = 5 the
            // first blink comes between 2 and 5 seconds after Start.
            m_rand = Random.Range(m_minMaxRandTime.x, m_minMaxRandTime.y);
        }

        private void Update()
        {
            l_time += Time.deltaTime;

            // The comparison is strict, so l_time must pass the interval rather than equal it.
            if (!l_blink && l_time > m_rand)
            {
                m_spriteRenderer.sprite = m_closeEyeSprite;

                l_time = 0;
                l_blink = true;
            }
            else if (l_blink && l_time > m_blinkDuration)
            {
                m_spriteRenderer.sprite = m_openEyeSprite;

                // A fresh interval is drawn after every blink so the gaps between blinks vary.
                m_rand = Random.Range(m_minMaxRandTime.x, m_minMaxRandTime.y);

                l_time = 0;
                l_blink = false;
            }
        }
    }
}
