/// <summary>
/// Each command runs through a single Execute call that returns a string.
/// </summary>
public interface IRemoteInspectorCommand
{
    string Execute();
}
