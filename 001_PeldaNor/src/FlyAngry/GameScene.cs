/*
 * Scene names that the navigation store passes to the host when opening each screen. They are
 * static fields and can be reassigned.
 */
namespace FlyAngry
{
    public static class GameScene
    {
        public static string MainMenuSceneName = "FlyAngry_StartMenuScene";
        public static string GameSceneName = "FlyAngry_GameScene";
        public static string FlierUnlockSceneName = "FlyAngry_FlierUnlockScene";
        public static string EndGameSceneName = "FlyAngry_EndGameScene";
    }
}
