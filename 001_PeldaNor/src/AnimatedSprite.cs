/*
 * Plain data holder pairing an ordered list of sprites with a delay value.
 */
using System.Collections. Generic;
using UnityEngine;

public class AnimatedSprite
{
	public List<Sprite> SpriteList;
	public float Delay;
}
