/*
 * Holds scene names and build folder and file names as static strings shared across the code;
 * AssetBundlesFolder forms part of the StreamingAssets path from which asset singletons load their
 * prefab bundles.
 */
namespace PeldaNor
{
    public class MKConstants
    {
		public MKConstants(){}
		public static string BootstrapSceneName = "Bootstrapscene";
        public static string UserManagerScene = "UserManagerScene";
        public static string BootstrapDependenciesSceneName = "BootstrapDependenciesScene";
        public static string TransitionScene = "MKTransitionScene";
        public static string SurpriseryScene = "SurpriseryScene";
        public static string MachineScene = "MachineScene";

        public static string AssetBundlesFolder = "Asset_Bundles";
        public static string CIBuildFolder = "CI Build";
        public static string CIBuildRemoveBundlesFile = "asset_bundles_not_build.txt";
	}

}
