/*
 * Holds a single Story in a ScriptableObject asset, creatable from Unity's Create menu.
 */
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer {
  [CreateAssetMenu]
  public class StoryContainer : ScriptableObject {
    public Story Story;
  }
}
