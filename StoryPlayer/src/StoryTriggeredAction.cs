/*
 * Pairs a trigger with the action it fires, serializable as data.
 */
using System;
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
  [Serializable]
  public class StoryTriggeredAction
  {
    public StoryTrigger Trigger;
    public StoryAction Action;
  }
}
