/*
 * Names the preparation screens the UI can show, with None first.
 */
using Solbevio.Data;

namespace Solbevio.UI
{
    public enum PreparationUIType
    {
        None,
        RouteDiscovered,
        StartAdventure,
        ReturnToHub,
        GameOver,
        Pause,
        SootRift,
        NoAPLeft,
        RockSlide
    }
    
}
