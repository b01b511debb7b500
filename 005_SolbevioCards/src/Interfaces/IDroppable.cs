namespace Solbevio.Interfaces
{
    /// <summary>
    /// Marks a component that cards can be dropped on; callers tell the kinds apart by type.
    /// </summary>
    public interface IDroppable
    {
    }
}
