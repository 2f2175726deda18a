/*
 * Describes a minishop action that is carried out by a single parameterless run call.
 */
namespace Logic
{
    public interface IMinishopAction
    {
        void run();
    }
}
