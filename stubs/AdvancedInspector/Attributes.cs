// Stand-in for AdvancedInspector: the inspector attributes and the serialisable UDictionary the project uses; no editor behaviour.
using System;
using System.Collections.Generic;

namespace AdvancedInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public partial class InspectAttribute : Attribute
    {
        public string MethodName;
        public InspectAttribute() { }
        public InspectAttribute(string methodName) { MethodName = methodName; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public partial class GroupAttribute : Attribute
    {
        public string Name;
        public GroupAttribute(string name) { Name = name; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public partial class DescriptorAttribute : Attribute
    {
        public string Name;
        public string Description;
        public DescriptorAttribute(string name, string description) { Name = name; Description = description; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public partial class ConstructorAttribute : Attribute
    {
        public string MethodName;
        public ConstructorAttribute(string methodName) { MethodName = methodName; }
    }

    [Serializable]
    public partial class UDictionary<TKey, TValue> : Dictionary<TKey, TValue> { }
}
