/*
 * At Unity's Awake, finds this component's methods marked with FactorySetter and calls each one,
 * which here installs a VuforiaBehaviourComponentFactory as the shared
 * BehaviourComponentFactory.Instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

namespace Vuforia
{
    public class ComponentFactoryStarterBehaviour : MonoBehaviour
    {
        private void Awake()
        {
            // DeclaredOnly limits the scan to methods declared on the runtime type itself, so
            // marked methods inherited from a base class are not found.
            var methods = GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly).ToList();
            methods.AddRange(GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            foreach (var method in methods)
            {
                var attrs = method.GetCustomAttributes(true);
                foreach (var attr in attrs)
                {
                    if (attr as FactorySetter != null)
                    {
                        // The delegate is bound to this instance, and CreateDelegate needs a
                        // parameterless void method: a marked method with any other signature
                        // makes it throw.
                        var action = Delegate.CreateDelegate(typeof(Action), this, method) as Action;
                        if (action != null)
                        {
                            action();
                        }
                    }
                }
            }
        }

        [FactorySetter]
        private void SetBehaviourComponentFactory()
        {
            Debug.Log("Setting BehaviourComponentFactory");
            BehaviourComponentFactory.Instance = new VuforiaBehaviourComponentFactory();
        }
    }
}
