/*
 * Contract for a command object: Execute runs it and returns an untyped result.
 */
namespace Infinario.Commands
{
    internal interface Command
    {
        object Execute();
    }
}
