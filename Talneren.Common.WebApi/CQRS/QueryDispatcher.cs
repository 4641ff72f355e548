/*
 * Routes a query to its handler the same way commands are routed. It closes IQueryHandler<,> over
 * the query's runtime type and TResult, resolves it through ServiceFactory and calls the handler's
 * Ask method dynamically.
 */
using Talneren.Common.CQRS;

namespace Talneren.Common.WebApi.CQRS
{
    public class QueryDispatcher : IQueryDispatcher
    {
        private readonly ServiceFactory _services;

        public QueryDispatcher(ServiceFactory services)
        {
            _services = services;
        }

        public TResult Ask<TResult>(IQuery<TResult> query)
        {
            var queryType = query.GetType();
            var handlerType = typeof(IQueryHandler<,>).MakeGenericType(queryType, typeof(TResult));
            dynamic handler = _services(handlerType);
            return (TResult)handler.Ask((dynamic)query);
        }
    }
}
