/*
 * Wraps an undo command in a NamedUndoCommand carrying a description, but returns the command
 * itself unchanged when the description is null or empty.
 */
namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class IUndoCommandExtensionMethods
    {
        public static IUndoCommand WithDescription(this IUndoCommand command, string description) 
        {
            if (string.IsNullOrEmpty(description)) 
            {
                return command;
            }

            return new Commands.NamedUndoCommand(command, description);
        }
    }
}
