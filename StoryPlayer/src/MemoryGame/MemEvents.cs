/*
 * Events the store emits; only MemPickedPower carries data, and it doubles as the action the
 * power-up dispatches, forwarded unchanged.
 */
using FluxUnity;

namespace StoryPlayer.MemoryGame {
#region Events
public class MemScoreChanged : IFluxEvent {
}

public class MemGameEnded : IFluxEvent {
}

public class MemGameStarted : IFluxEvent {
}

public class MemAssetsLoaded : IFluxEvent {
}

public class MemChooseCard : IFluxEvent {
}

public class MemPickedPower : IFluxAction, IFluxEvent {
    public MemGamePowerUp.PowerUpType Type;
}
#endregion
}
