/*
 * Asks a delegate about an animation effect a renderer is about to perform, passing a callback
 * that performs it.
 */
using UnityEngine.Events;
using PeldaNor.StoryPlayer;

namespace StoryPlayer.CreateYourOwnStory
{
    public interface IStoryAnimationEffectRendererDelegate
    {

        bool WillPerformAnimationEffect(StoryAnimationEffectRenderer animationEffectRenderer, StoryAnimationEffect effect, UnityAction performCallback);
    }
}
