/*
 * Wraps each sprite in a single-frame AnimatedSprite with zero delay and keeps the list's order,
 * so still images can be passed wherever animated sprites are expected.
 */
using System.Collections.Generic;
using System.Linq;
using StoryPlayer;
using StoryPlayer.MemoryGame;
using UnityEngine;

namespace PeldaNor
{
    public static class MiniGamesExtensions
    {
        public static List<AnimatedSprite> ToAnimatedSprites(this List<Sprite> sprites)
        {
            return sprites.Select
            (
                sprite => new AnimatedSprite
                          {
                               Delay      = 0f
                             , SpriteList = new List<Sprite>{sprite}.ToList()
                          }
            )
                        .ToList();
        }
    }
}
