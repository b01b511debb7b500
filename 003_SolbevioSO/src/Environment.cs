/*
 * Environment kinds, from Hub at zero, the default, through Soot.
 */
namespace Solbevio.SO
{
    public enum Environment
    {
        Hub,
        City,
        Forest,
        Mountain,
        Desert,
        Snow,
        Island,
        Plain,
        Soot
    }
    
}
