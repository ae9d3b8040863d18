namespace FlyAngry
{
    /// <summary>
    /// Bird types. The order is saved data (FlierData.FlierID) and the child order of portrait
    /// lists, so new values go at the end.
    /// </summary>
    public enum FlierType
    {
        Hatchling,
        Red,
        Yellow,
        Blue,
        BigRed,
        Pink,
        Orange,
        White,
        PigAviator
    }

    /// <summary>
    /// Bonuses the physical toy can grant, picked by weight from the BonusListing.
    /// </summary>
    public enum ToyBonusType
    {
        DecreaseGravity5,
        DecreaseGravity10,
        DecreaseGravity15,
        ExtraEggToPower15,
        ExtraEggToPower20,
        ExtraEggToPower25,
        FillBar50,
        FillBar75,
        FillBar100,
        AddLockedBird,
        OneExtraSlot,
        TwoExtraSlot
    }

    /// <summary>
    /// Phases of one round, in the order FlyAngryStore moves through them.
    /// </summary>
    public enum GameState
    {
        Starting,
        TeamSelection,
        Aiming,
        Flying,
        Result
    }

    public enum FlyAngryStartMenuState
    {
        Logo,
        Main,
        CollectionView,
        CampainView,
        StartingGame
    }

    /// <summary>
    /// In-game tips, keys of GameOnboardingRenderer's info dictionary.
    /// </summary>
    public enum OnboardingType
    {
        Slingshot,
        Buildings
    }

    /// <summary>
    /// What a spawn point places; keys of PrefabListing.PList and of the level spawn rules. none
    /// marks a challenge chunk that needs no rule.
    /// </summary>
    public enum SpawnType
    {
        none,
        Barrier,
        BirdCage,
        BuildingTower,
        CrashControl,
        EggBasket,
        Fan,
        NerfAAGun,
        PigBuilding,
        PigChoppa,
        SwatterTrap,
        VacuumMachine,
        ZeppelinPig,
        FighterPig,
        GloveTrap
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

    /// <summary>
    /// Groups whose clocks TimeManager scales together.
    /// </summary>
    public enum ClockGroup
    {
        Flier,
        World
    }

    public enum CollectableType
    {
        Egg,
        EggBasket
    }

    /// <summary>
    /// Localisation keys of the game's own texts.
    /// </summary>
    public enum ABTranslationCode
    {
        BuildingsOnboarding,
        ToyOnboarding,
        ToyOnboardingCooldown
    }
}
