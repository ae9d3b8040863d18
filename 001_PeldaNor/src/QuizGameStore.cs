using Flux;
using PeldaNor;
using PeldaNor.StoryPlayer;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Generates when score is changed
/// </summary>
public class MGScoreChanged : IFluxEvent
{
}

/// <summary>
/// Generates when game is ended, so the behaviour
/// prefab is free to disable the animations
/// </summary>
public class MGGameEnded : IFluxEvent
{
}

/// <summary>
/// Generates when asset loads have ended.
/// So the animation can start
/// </summary>
public class MGAssetsLoaded : IFluxEvent
{
}
