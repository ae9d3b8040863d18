/*
 * Declares a property-only marker attribute that carries no data or behavior.
 */
using System;
using UnityEngine.Scripting;


namespace PeldaNor
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class NotNull : System.Attribute
    {
        public NotNull()
        {
        }
    }
}
