using System.Collections;
using UnityEngine;

/// <summary>
/// A coroutine that hands back a value: it runs the routine until it yields a T, keeps that as
/// Value and ends there. Other yields (null, waits, nested coroutines) pass on to the engine.
/// Callers wait on `coroutine`, then read Value.
/// </summary>
public class Coroutine<T>
{
    public T Value { get; private set; }
    public Coroutine coroutine;

    readonly IEnumerator _Target;

    public Coroutine(MonoBehaviour owner, IEnumerator target)
    {
        _Target = target;
        coroutine = owner.StartCoroutine(Run());
    }

    IEnumerator Run()
    {
        while (_Target.MoveNext())
        {
            object yielded = _Target.Current;
            if (yielded is T)
            {
                Value = (T)yielded;
                yield break;
            }
            yield return yielded;
        }
    }
}

public static class MonoBehaviorExt
{
    public static Coroutine<T> StartCoroutine<T>(this MonoBehaviour owner, IEnumerator coroutine)
    {
        return new Coroutine<T>(owner, coroutine);
    }
}
