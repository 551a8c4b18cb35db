/*
 * Commands run through Execute and report completion, or a result of type T, as a Future.
 */
using DraneTro.Async;

namespace Assets.game.commands
{
    public interface ICommand
    {
        Future Execute();
    }

    public interface ICommand<T>
    {
        Future<T> Execute();
    }
}
