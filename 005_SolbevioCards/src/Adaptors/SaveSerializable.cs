using System;

namespace Solbevio.Adaptors
{
    /// <summary>
    /// Marks a field, private ones included, that the save writes and reads with its owner.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SaveSerializable : Attribute
    {
    }
}
