/*
 * Shows one habitat route in three exclusive states: discovered (name, icon and optional number),
 * undiscovered (exclamation marker), or no record. SetRoute and SetNoRecord each set the state
 * objects they use, so a reused slot can switch between states in any order.
 */
using Solbevio.SO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio.UI
{
    public class UIStackpediaRouteSlot : MonoBehaviour
    {

        [SerializeField]
        private GameObject m_circleBGOBJ;

        [SerializeField]
        private GameObject m_discoveredRouteOBJ;
        [SerializeField]
        private GameObject m_exclamationRouteOBJ;
        [SerializeField]
        private GameObject m_noRecordRouteOBJ;

        [SerializeField]
        private Image m_routeIconIMG;

        [SerializeField]
        private TextMeshProUGUI m_routeNameTXT;



        [SerializeField]
        private TextMeshProUGUI m_routeNumberTXT;
        
        
        public void SetRoute(Habitat p_habitat)
        {
            // Re-enables the background and hides the no-record object that SetNoRecord may have
            // turned on earlier.
            m_circleBGOBJ.SetActive(true);
            m_noRecordRouteOBJ.SetActive(false);

            // A locked habitat shows only the exclamation object. Name, icon and number texts keep
            // whatever an earlier call wrote.
            if (p_habitat.isUnlocked)
            {
                m_discoveredRouteOBJ.SetActive(true);
                m_exclamationRouteOBJ.SetActive(false);

                m_routeNameTXT.text = p_habitat.route.FormatedRouteName;
                m_routeIconIMG.sprite = p_habitat.route.icon;

                // le nombre sert uniquement à différencier certaines routes entre elles.
                if (p_habitat.route.routeNumber > 0)
                {
                    // Numbers of 1 or more are shown; for example, 3 reads "3". Zero or below
                    // hides the label.
                    m_routeNumberTXT.gameObject.SetActive(true);
                    m_routeNumberTXT.text = p_habitat.route.routeNumber.ToString();
                }
                else
                {
                    m_routeNumberTXT.gameObject.SetActive(false);
                }
            }
            else
            {
                m_discoveredRouteOBJ.SetActive(false);
                m_exclamationRouteOBJ.SetActive(true);

            }
        }

        /// <summary>
        /// The background circle is hidden too, so the no-record object stands alone.
        /// </summary>
        public void SetNoRecord()
        {
            m_noRecordRouteOBJ.SetActive(true);
            m_circleBGOBJ.SetActive(false);
            m_discoveredRouteOBJ.SetActive(false);
            m_exclamationRouteOBJ.SetActive(false);
        }
    }
}
