/*
 * Outcome of a prompt to the user; None is available when no choice was made.
 */
namespace SW.Common
{
    public enum UserChoice
    {
        OK,
        Cancel,
        Yes,
        No,
        Abort,
        None,
    }
}
