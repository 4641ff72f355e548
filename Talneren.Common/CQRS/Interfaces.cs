/*
 * Each query or command type names its result type through these markers, so a dispatcher can take
 * the request alone, find the matching handler and hand back that handler's typed result.
 */
namespace Talneren.Common.CQRS
{
    public interface IQuery<TResult>
    {
    }

    public interface ICommand<TResult>
    {
    }

    public interface IQueryHandler<in TQuery, TResult> where TQuery : IQuery<TResult>
    {
        TResult Ask(TQuery query);
    }

    public interface ICommandHandler<in TCommand, TResult> where TCommand : ICommand<TResult>
    {
        TResult Handle(TCommand command);
    }

    public interface IQueryDispatcher
    {
        TResult Ask<TResult>(IQuery<TResult> query);
    }

    public interface ICommandDispatcher
    {
        TResult Execute<TResult>(ICommand<TResult> command);
    }
}
