/*
 * Wraps an API response in a Success flag, an error text, optional warnings and, in the generic
 * form, a data value, and lets MVC turn it into an action result. Only the Ok factories and the
 * implicit conversion from a value set Success; the Fail paths leave it false. Convert answers
 * with the instance itself, with status 200 when Success is set and 400 otherwise, and declares
 * its runtime type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;

namespace Talneren.Common.WebApi
{
    public class ApiResult : IConvertToActionResult
    {
        [JsonPropertyOrder(0)]
        public bool Success { get; set; }

        [JsonPropertyOrder(1)]
        public string Error { get; set; }

        /// <summary>
        /// Written after Data (order 2) and left out of the JSON when null.
        /// </summary>
        [JsonPropertyOrder(3)]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public IList<string> Warnings { get; set; }

        public static ApiResult Ok() => new ApiResult { Success = true };

        /// <summary>
        /// A null sequence leaves Warnings null, so it is omitted; otherwise the items are copied
        /// into a new list.
        /// </summary>
        public static ApiResult Ok(IEnumerable<string> warnings) => new ApiResult { Success = true, Warnings = warnings?.ToList() };

        public static ApiResult<T> Ok<T>(T value, IEnumerable<string> warnings) =>
            new ApiResult<T> { Success = true, Data = value, Warnings = warnings?.ToList() };

        public static ApiResult Fail(string error) => new ApiResult { Error = error };

        public static ApiResult<T> Fail<T>(string error) => new ApiResult<T> { Error = error };

        public static ApiResult<T> Fail<T>(string error, T value) => new ApiResult<T> { Error = error, Data = value };

        public IActionResult Convert() => new ObjectResult(this)
        {
            StatusCode = Success ? StatusCodes.Status200OK : StatusCodes.Status400BadRequest,
            DeclaredType = GetType()
        };
    }

    public class ApiResult<T> : ApiResult
    {
        [JsonPropertyOrder(2)]
        public T Data { get; set; }

        /// <summary>
        /// Hides the base Fail so that ApiResult&lt;T&gt;.Fail(error) returns the generic type,
        /// with Data at its default.
        /// </summary>
        public new static ApiResult<T> Fail(string error) => new ApiResult<T> { Error = error };

        public static implicit operator ApiResult<T>(T value) => new ApiResult<T> { Success = true, Data = value };
    }
}
