/// <summary>
/// Pairs a user string with a command string in a mutable value type.
/// </summary>
public struct UserCommand
{
    public string user;
    public string command;
}
