namespace Solbevio.Core
{
    // Defines types of exploration points 
    public enum ExplorationPointType
    { 
        /// <summary>
        /// None is zero, so an unassigned point defaults to it.
        /// </summary>
        None,
        Default,
        Blocker,
        Hub
    }
}
