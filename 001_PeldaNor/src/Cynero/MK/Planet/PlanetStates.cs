namespace Cynero.MK.Planet
{
    /// <summary>
    /// Which screen is up: the opening view, the globe, a question, the finish screen with restart,
    /// or the intro step that decides between the welcome pages and a saved trip.
    /// </summary>
    public enum PlanetUIState
    {
        Branch,
        Planet,
        Question,
        Restart,
        Finish
    }

    /// <summary>
    /// NewGame: the trip is being set up; Resume: waiting at a stop for the child to continue;
    /// InGame: the vehicle is travelling; Question: a question is shown.
    /// </summary>
    public enum PlanetGameState
    {
        None,
        NewGame,
        Resume,
        InGame,
        Question
    }

    public enum PlanetPlayerState
    {
        None
    }

    public enum PlanetMascotState
    {
        Idle,
        Blink,
        Wave,
        Sleep,
        Jump,
        Talk,
        Shut,
        Spaceship
    }

    /// <summary>
    /// The first six values are the six continents; ALL stands for the whole globe.
    /// </summary>
    public enum Continents
    {
        EU,
        AS,
        NA,
        AF,
        OC,
        SA,
        ALL
    }

    public enum CameraState
    {
        Scroll,
        Zoom
    }

    public enum TerrainType
    {
        Land,
        Water
    }

    public enum VehicleType
    {
        Car,
        Boat,
        Airplane
    }
}
