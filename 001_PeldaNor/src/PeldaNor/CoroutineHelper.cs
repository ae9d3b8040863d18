/*
 * Gives static entry points for running work through the single CoroutineHelper instance: the
 * RunAsync overloads run a function off the main thread via Thread Ninja and hand its result to a
 * callback back on the Unity main thread, while Run and RunIgnoreResult start ordinary coroutines
 * on the instance so code without its own MonoBehaviour can drive them.
 */
using System;
using System.Collections;
using CielaSpike;
using UnityEngine;
using UnityEngine.Events;


namespace PeldaNor
{
    [PrefabAttribute("Prefabs/Coroutine Helper")]
    public class CoroutineHelper : UnitySingleton<CoroutineHelper>
    {
        protected override void Initialize()
        {
        }

        /// <summary>
        /// The object is captured into the routine and passed to ExecuteMe on the background
        /// thread.
        /// </summary>
        public static void RunAsync<S, T>(Func<S, T> ExecuteMe, S obj, UnityAction<T> OnRunFinishedCallback)
        {
            Instance.StartCoroutineAsync(RunRoutine(ExecuteMe, obj, OnRunFinishedCallback));
        }
        
        public static void RunAsync<T>(Func<T> ExecuteMe, UnityAction<T> OnRunFinishedCallback)
        {
            Instance.StartCoroutineAsync(RunRoutine(ExecuteMe, OnRunFinishedCallback));
        }

        public static void Run<T>(IEnumerator ExecuteMe, UnityAction<T> OnRunFinishedCallback)
        {
            Instance.StartCoroutine(RunRoutine<T>(ExecuteMe, OnRunFinishedCallback));
        }

        /// <summary>
        /// Has to be called in a coroutine
        /// </summary>
        public static IEnumerator Run(IEnumerator ExecuteMe)
        {
            // Yielding the started coroutine makes the caller's coroutine resume only once
            // ExecuteMe has finished.
            yield return Instance.StartCoroutine(ExecuteMe);
        }

        /// <summary>
        /// Can be called in a coroutine -> doesn't really wait for the coroutine !!! only get a monobehaviour for the yield !!!
        /// </summary>
        public static void RunIgnoreResult(IEnumerator ExecuteMe)
        {
            Instance.StartCoroutine(ExecuteMe);
        }

        static IEnumerator RunRoutine<T>(Func<T> ExecuteMe, UnityAction<T> OnRunFinishedCallback)
        {
            // Runs before the first yield, so on the background thread that StartCoroutineAsync
            // started it on; the callback then runs after JumpToUnity on the main thread, where
            // Unity APIs may be used.
            T executionResult = ExecuteMe();
            yield return Ninja.JumpToUnity;
            OnRunFinishedCallback(executionResult);
            yield return Ninja.JumpBack;
        }

#pragma warning disable RECS0165 // Asynchronous methods should return a Task instead of void
        static IEnumerator RunRoutine<T>(IEnumerator ExecuteMe, UnityAction<T> OnRunFinishedCallback)
#pragma warning restore RECS0165 // Asynchronous methods should return a Task instead of void
        {
            Coroutine<T> routine = Instance.StartCoroutine<T>(ExecuteMe);
            yield return routine.coroutine;
            OnRunFinishedCallback(routine.Value);
        }

        static IEnumerator RunRoutine<S, T>(Func<S, T> ExecuteMe, S obj, UnityAction<T> OnRunFinishedCallback)
        {
            T executionResult = ExecuteMe(obj);
            yield return Ninja.JumpToUnity;
            OnRunFinishedCallback(executionResult);
            yield return Ninja.JumpBack;
        }
    }
}
