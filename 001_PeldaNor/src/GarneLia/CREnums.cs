namespace GarneLia
{
    /// <summary>
    /// The racing vehicles. Saved as int in PersistentData's vehicle list, so new values go at the
    /// end; Other marks traffic.
    /// </summary>
    public enum VehicleType
    {
        Muscle,
        BlitzSpeeder,
        BoneSpeeder,
        Dawgzilla,
        Futurismo,
        GTHunter,
        NightShifter,
        WinningFormula,
        Other
    }

    /// <summary>
    /// What a spawn point places; keys of PrefabDatabase.ActorList and of the level spawn rules.
    /// </summary>
    public enum ActorType
    {
        Boulder,
        BrokenTruck,
        Buldozer,
        CarWreck,
        Cloud,
        DangerCones,
        Excavator,
        Farmer,
        Fossil,
        Geyzer,
        Highway,
        HippiePickup,
        Hole,
        IndianTents,
        OilDerrick,
        OilSpill,
        PetrolCan,
        Redneck,
        Tornado,
        Train,
        UFO
    }

    /// <summary>
    /// Phases of one race, in the order CRGameStore moves through them.
    /// </summary>
    public enum GameState
    {
        Starting,
        Coundown,
        Driving,
        Result
    }

    public enum CRStartMenuState
    {
        CollectionView,
        CampainView,
        StartingGame
    }

    public enum VehicleState
    {
        Idle,
        Racing,
        PreCrash,
        Crashed,
        Parked,
        OutOfFuel,
        Waiting
    }

    /// <summary>
    /// How a hit ends: always a crash, a crash half the time, or a slide into another lane.
    /// </summary>
    public enum HitForceType
    {
        AlwaysCrash,
        MayCrash,
        Slides
    }

    public enum CollectableType
    {
        Petrol
    }

    public enum ChunkType
    {
        Start,
        Pathway,
        Checkpoint,
        Challenge,
        End
    }

    /// <summary>
    /// Chunk lengths: (value + 1) * 250 units.
    /// </summary>
    public enum LengthType
    {
        Single,
        Double,
        Triple,
        Quadruple
    }

    public enum SceneryType
    {
        Default
    }
}
