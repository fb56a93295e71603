/*
 * Serializable chat command holding a main command string plus optional aliases.
 */
using System;
using System.Linq;

[Serializable]
public class TwitchCommand
{
    public string command;
    public string[] aliases;

    public TwitchCommand(string command, string[] aliases)
    {
        this.command = command; ;
        this.aliases = aliases;
    }

    /// <summary>
    /// Matching is exact and case-sensitive, against the main command first and then each alias.
    /// When aliases is null or empty, only the main command matches.
    /// </summary>
    public bool IsCommandOrAlias(string command)
    {
        if (command == this.command)
        {
            return true;
        }
        if(aliases != null && aliases.Any())
        {
            foreach (var item in aliases)
            {
                if(item == command)
                {
                    return true;
                }
            }
        }

        return false;
    }
}
