// Stand-in for Vuforia (AR tracking SDK): DatabaseLoadARController keeps the dataset folders it is given; no tracking.
using System.Collections.Generic;

namespace Vuforia
{
    public partial class DatabaseLoadARController
    {
        static DatabaseLoadARController s_Instance;

        public static DatabaseLoadARController Instance { get { return s_Instance ?? (s_Instance = new DatabaseLoadARController()); } }

        public List<string> ExternalDatasetSearchDirs { get; } = new List<string>();

        public void AddExternalDatasetSearchDir(string searchDir)
        {
            if (!ExternalDatasetSearchDirs.Contains(searchDir)) ExternalDatasetSearchDirs.Add(searchDir);
        }
    }
}
