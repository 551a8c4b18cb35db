using Assets.game.commands;
using DraneTro.Async;

namespace Assets.game.scenes {
    internal interface IAppContext {
        Future ExecuteCommand(ICommand command);
        Future<T> ExecuteCommand<T>(ICommand<T> command);
    }

    /// <summary>
    /// Runs commands for the scenes; a command that throws gives a failed future.
    /// </summary>
    internal class AppContext : IAppContext {
        public Future ExecuteCommand(ICommand command) {
            return Future.Run(() => command.Execute());
        }

        public Future<T> ExecuteCommand<T>(ICommand<T> command) {
            return Future.Run(() => command.Execute());
        }
    }
}
