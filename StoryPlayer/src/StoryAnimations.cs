/*
 * Map each animation effect type to a setup callback or to a function returning its tween.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;

namespace StoryPlayer
{
  class PrepareAnimationDict : Dictionary<StoryAnimationEffectType, Action>
  {
  }

  class PeformAnimationDict : Dictionary<StoryAnimationEffectType, Func<Tween>>
  {
  }
}
