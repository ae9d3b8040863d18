// Stand-in for UnityEngine (engine core): UnityException, the engine's own exception type.
using System;

namespace UnityEngine
{
    public partial class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }
}
