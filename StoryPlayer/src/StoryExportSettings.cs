/*
 * Serializable settings: a version defaulting to 1 and hidden from the Inspector, a debug flag,
 * and a hidden version string.
 */
using UnityEngine;

namespace StoryPlayer {

  [System.Serializable]
  public class StoryExportSettings {
    [HideInInspector] public int Version = 1;
    public bool Debug;
    [HideInInspector] [SerializeField] public string ExportedForStoryPlayerVersion;
  }
}
