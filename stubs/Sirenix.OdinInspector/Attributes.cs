// Stand-in for Odin Inspector (Sirenix.OdinInspector): the inspector attributes the project marks members with; no editor behaviour.
using System;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public partial class ShowInInspectorAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public partial class ReadOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public partial class ButtonAttribute : Attribute
    {
        public string Name;
        public ButtonAttribute() { }
        public ButtonAttribute(string name) { Name = name; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public partial class ShowIfAttribute : Attribute
    {
        public string Condition;
        public object Value;
        public bool Animate;
        public ShowIfAttribute(string condition, bool animate = true) { Condition = condition; Animate = animate; }
        public ShowIfAttribute(string condition, object optionalValue, bool animate = true) { Condition = condition; Value = optionalValue; Animate = animate; }
    }
}
