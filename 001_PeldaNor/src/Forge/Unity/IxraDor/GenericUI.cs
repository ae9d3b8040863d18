/*
 * Base for screen UIs that reports each instance to one static pair of listeners: Start runs
 * InternalInit and then onInit, and OnDestroy runs InternalUninit and then onUninit.
 */
using System;

namespace Forge.Unity.IxraDor
{
  public abstract class GenericUI : UIObject
  {
    private static event Action<GenericUI> onInit, onUninit;


    public static void RegisterListener(Action<GenericUI> _onInit, Action<GenericUI> _onUninit)
    {
      // Assignment replaces earlier listeners, so the last registration wins.
      onInit = _onInit;
      onUninit = _onUninit;
    }

    private void Start()
    {
      InternalInit();

      if (onInit != null) onInit(this);
    }

    protected virtual void InternalInit()
    {

    }

    protected virtual void InternalUninit()
    {

    }

    private void OnDestroy()
    {
      InternalUninit();

      if (onUninit != null) onUninit(this);
    }
  }
}
