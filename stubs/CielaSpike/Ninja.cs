// Stand-in for CielaSpike Thread Ninja: a coroutine whose steps run on a pool thread until it yields Ninja.JumpToUnity, then on the main thread until Ninja.JumpBack.
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;

namespace CielaSpike
{
    public static partial class Ninja
    {
        public static readonly object JumpToUnity = new object();
        public static readonly object JumpBack = new object();
    }

    public static partial class ThreadNinjaMonoBehaviourExtensions
    {
        /// <summary>Starts the routine in the background; other yields than the two jumps go to the engine as usual.</summary>
        public static Coroutine StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine)
        {
            return behaviour.StartCoroutine(Drive(routine));
        }

        static IEnumerator Drive(IEnumerator routine)
        {
            bool background = true;
            while (true)
            {
                bool more;
                if (background)
                {
                    var step = Task.Run(() => routine.MoveNext());
                    while (!step.IsCompleted) yield return null;
                    more = step.GetAwaiter().GetResult();
                }
                else
                {
                    more = routine.MoveNext();
                }
                if (!more) yield break;

                var yielded = routine.Current;
                if (yielded == Ninja.JumpToUnity) background = false;
                else if (yielded == Ninja.JumpBack) background = true;
                else yield return yielded;
            }
        }
    }
}
