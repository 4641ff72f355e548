/*
 * An action filter that, when model binding left errors, stops the action and answers 400 with the
 * failure "invalid_model", whose warnings list each error as "key: message".
 */
using System.Linq;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Talneren.Common.WebApi
{
    public class ValidateModelStateAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            if (context.ModelState.IsValid)
                return;

            var result = ApiResult.Fail("invalid_model");
            result.Warnings = context.ModelState
                .SelectMany(x => x.Value.Errors.Select(e => $"{x.Key}: {e.ErrorMessage}"))
                .ToList();
            context.Result = result.Convert();
        }
    }
}
