/*
 * Defines a delegate that resolves a service by Type, plus a generic helper that casts the result
 * to T.
 */
using System;

namespace Talneren.Common.WebApi.CQRS
{
    public static class ServiceFactoryExtensions
    {
        public static T GetInstance<T>(this ServiceFactory factory)
        {
            return (T) factory(typeof(T));
        }
    }

    public delegate object ServiceFactory(Type serviceType);
}
