/*
 * Base component for a scroller cell: an identifier set in the inspector, runtime indices and an
 * active flag, with RefreshCellView for subclasses to override.
 */
namespace StoryPlayer.EnhancedUI.EnhancedScroller {

  using System;
  using UnityEngine;
  using UnityEngine.UI;


  public class EnhancedScrollerCellView : MonoBehaviour {

    public string cellIdentifier;
    [NonSerialized]
    public int cellIndex;
    [NonSerialized]
    public int dataIndex;
    [NonSerialized]
    public bool active;

    public virtual void RefreshCellView() {}
  }

}
