using System;
using System.IO;
using UnityEngine;

namespace Solbevio.Save
{
    /// <summary>
    /// Writes what made a save fail into <see cref="FOLDER"/>.
    /// </summary>
    public static class SaveErrorLogger
    {
        /// <summary>
        /// Raised once for a save that failed.
        /// </summary>
        public static Action OnSaveError;

        public static string FOLDER => Application.persistentDataPath + "/SaveErrors";

        public static void Log(Exception p_exception)
        {
            Debug.LogError("Save failed: " + p_exception);

            Directory.CreateDirectory(FOLDER);
            File.AppendAllText(FOLDER + "/SaveErrors.log", DateTime.Now.ToString("u") + " " + p_exception + Environment.NewLine);
        }
    }
}
