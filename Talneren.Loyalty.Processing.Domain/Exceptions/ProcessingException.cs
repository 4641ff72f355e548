/*
 * An exception that carries only a string error code; the base gets no message.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain.Exceptions
{
    public class ProcessingException : Exception
    {
        public string Code { get; }

        public ProcessingException(string code)
        {
            Code = code;
        }
    }
}
