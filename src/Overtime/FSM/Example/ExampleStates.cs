/*
 * Declares paired state ID and transition enums, two members each.
 */
namespace Overtime.FSM.Example
{
    public enum ExampleStateID
    {
        IDLE,
        RUN
    }

    public enum ExampleStateTransition
    {
        START_RUN,
        STOP_RUN
    }
}
