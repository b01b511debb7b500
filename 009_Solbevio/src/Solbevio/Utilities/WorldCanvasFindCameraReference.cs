/*
 * Sets the canvas's world camera to Camera.main in Awake; call FindCameraReference again if the
 * main camera changes.
 */
using UnityEngine;

namespace Solbevio.Utilities
{
    public class WorldCanvasFindCameraReference : MonoBehaviour
    {
        [SerializeField] private Canvas m_canvas;

        private void Awake()
        {
            FindCameraReference();
        }

        public void FindCameraReference()
        {
            m_canvas.worldCamera = Camera.main;
        }
    }
}
