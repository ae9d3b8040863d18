/*
 * Extension that reports whether an Animator has a parameter with exactly the given name.
 */
using System.Linq;
using UnityEngine;

namespace PriteVik
{
    public static class MPAnimatorExtensions {
        public static bool ContainsParam(this Animator a, string pName) {
            return a.parameters.Any (param => param.name == pName);
        }
    }
}
