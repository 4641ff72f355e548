/*
 * Routes a command to its handler by building the closed ICommandHandler type from the command's
 * type and TResult. It resolves that type through the injected ServiceFactory and calls Handle by
 * dynamic dispatch.
 */
using Talneren.Common.CQRS;

namespace Talneren.Common.WebApi.CQRS
{
    public class CommandDispatcher : ICommandDispatcher
    {
        private readonly ServiceFactory _services;

        public CommandDispatcher(ServiceFactory services)
        {
            _services = services;
        }

        public TResult Execute<TResult>(ICommand<TResult> command)
        {
            // The runtime type is used rather than the static one, so the handler registered for
            // the concrete command class is the one found.
            var commandType = command.GetType();
            var handlerType = typeof(ICommandHandler<,>).MakeGenericType(commandType, typeof(TResult));
            dynamic handler = _services(handlerType);
            return (TResult)handler.Handle((dynamic)command);
        }
    }
}
