/*
 * Marker actions with no data; the store's OnDispatch tells them apart by type alone.
 */
using FluxUnity;

namespace StoryPlayer.MemoryGame {
#region Actions
public class MEM_UNLOCKED_CARD : IFluxAction {
}

public class MEM_UNLOCK_FAILED : IFluxAction {
}

public class MEM_CHOOSE_CARD : IFluxAction {
}
#endregion
}
