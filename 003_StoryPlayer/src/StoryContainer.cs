using UnityEngine;

namespace StoryPlayer {
  [CreateAssetMenu]
  public class StoryContainer : ScriptableObject {
    public Story Story;
  }
}
