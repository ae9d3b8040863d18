using System;

namespace Forge.Unity.IxraDor
{
    /// <summary>
    /// An object that hands its saved pieces to the SaveDataManager.
    /// </summary>
    public interface ISaveLoadRoot
    {
        void RegisterToManager(Action<SaveLoadData> onSaveLoadDataRegistered);
    }
}
