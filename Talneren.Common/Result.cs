/*
 * Outcome type for operations: Ok gives success, Fail gives failure with an error text, and
 * Result<T> adds a payload.
 */
using System.Collections.Generic;

namespace Talneren.Common
{
    public class Result
    {
        public bool Success { get; protected set; }

        public string Error { get; protected set; }

        // The names the Processing controllers read.
        public bool IsSuccess => Success;

        public string ErrorCode => Error;

        public IList<string> Warnings { get; protected set; }

        public static Result Ok() => new Result { Success = true };

        /// <summary>
        /// Success stays false, so IsSuccess is false and ErrorCode returns the given text.
        /// </summary>
        public static Result Fail(string error) => new Result { Error = error };

        public static Result<T> Fail<T>(string error) => new Result<T> { Error = error };
    }

    public class Result<T> : Result
    {
        public T Data { get; protected set; }

        public T Value => Data;

        /// <summary>
        /// Lets a method typed Result&lt;T&gt; return a bare T, turning it into a success that
        /// carries it.
        /// </summary>
        public static implicit operator Result<T>(T data) => new Result<T> { Success = true, Data = data };
    }
}
