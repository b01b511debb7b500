/*
 * Implementers expose an array of TaskSpeedModifier values that can be read and replaced through
 * the interface.
 */
namespace Solbevio.SO
{
    public interface ITaskSpeedModifier
    {
        TaskSpeedModifier[] taskSpeedModifiers { get; set; }
    }
}
