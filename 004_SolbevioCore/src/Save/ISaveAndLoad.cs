using System.Collections;

namespace Solbevio.Save
{
    /// <summary>
    /// An object whose state goes into the save. <see cref="SaveHandlerManager"/> finds it among
    /// the scene's objects.
    /// </summary>
    public interface ISaveAndLoad
    {
        /// <summary>
        /// Loads run from the lowest order to the highest.
        /// </summary>
        int LoadOrder { get; }

        void Save();

        IEnumerator Load();
    }
}
