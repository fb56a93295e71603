/// <summary>
/// Parses raw IRC lines. For example, ":bob!bob@host PRIVMSG #chan :!lv2 now" gives user "bob" and
/// command "lv2".
/// </summary>
public class TwitchMessageConverter
{
    public string ExtractCommand(string message)
    {
        // Position just after the last colon, where the chat text begins; 0 means the line has no
        // colon.
        int firstColonIndex = message.LastIndexOf(':') + 1;
        if (firstColonIndex > 0 && message.Length > firstColonIndex && message[firstColonIndex] == '!')
        {
            int startIndex = firstColonIndex + 1;
            // The command ends at the first space or, if there is none, at the end of the line.
            int endIndex = message.IndexOf(' ', startIndex);
            if (endIndex == -1)
                endIndex = message.Length;

            string command = message.Substring(startIndex, endIndex - startIndex);
            return command;
        }
        return string.Empty;
    }

    public UserCommand ExtractUserCommand(string message)
    {
        UserCommand userCommand = new UserCommand();

        int userEndIndex = message.IndexOf('!');
        if (userEndIndex != -1)
        {
            // The user is the text between the leading colon and the first '!'; it is left unset
            // when there is no '!'.
            userCommand.user = message.Substring(1, userEndIndex - 1);
        }

        int firstColonIndex = message.LastIndexOf(':') + 1;
        if (firstColonIndex > 0 && message.Length > firstColonIndex && message[firstColonIndex] == '!')
        {
            int startIndex = firstColonIndex + 1;
            int endIndex = message.IndexOf(' ', startIndex);
            if (endIndex == -1)
                endIndex = message.Length;

            userCommand.command = message.Substring(startIndex, endIndex - startIndex);   
        }

        return userCommand;
    }

    /// <summary>
    /// Uses the same test as ExtractUserCommand, so a true result means a command will be
    /// extracted.
    /// </summary>
    public bool IsCommand(string message)
    {
        if (string.IsNullOrEmpty(message))
        {
            return false;
        }

        int firstColonIndex = message.LastIndexOf(':') + 1;
        if (firstColonIndex > 0 && message.Length > firstColonIndex && message[firstColonIndex] == '!')
        {
           return true;
        }

        return false;
    }
}
