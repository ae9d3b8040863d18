namespace DummyAdvancedInspectorAttributes
{
    /// <summary>
    /// Marks a member to show in the inspector; it has no effect at run time.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public class InspectAttribute : System.Attribute
    {
    }

}
