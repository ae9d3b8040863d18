/*
 * Static logging hook that accepts one message string and returns.
 */
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public static class CustomLog
    {
        public static void Log(string log)
        {
        }
    }
}
