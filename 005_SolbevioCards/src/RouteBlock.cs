/*
 * Pooled marker that links itself to a route card together with an unlocker value, storing itself
 * on the card as a back-reference. Unlink clears that back-reference, while ResetInstance clears
 * only this side.
 */
using Solbevio.Adaptors;
using Solbevio.SO;
using UnityEngine;

namespace Solbevio.Cards
{
    public class RouteBlock : MonoBehaviour, IInstance
    {
        Card m_route;
        RouteUnlocker m_unlocker;
        public RouteUnlocker Unlocker => m_unlocker;

        public void LinkTo(Card p_other, RouteUnlocker p_unlocker)
        {
            m_route = p_other;
            m_unlocker = p_unlocker;
            m_route.RouteBlockComponent = this;
        }

        /// <summary>
        /// Must follow LinkTo, because it dereferences the linked card. The unlocker value stays
        /// until ResetInstance.
        /// </summary>
        public void Unlink()
        {
            m_route.RouteBlockComponent = null;
            m_route = null;
        }

        public void ResetInstance()
        {
            m_route = null;
            m_unlocker = RouteUnlocker.None;
        }

        public GameObject GetPrefab()
        {
            return this.gameObject;
        }
    }
}
