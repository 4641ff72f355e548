/*
 * Rejects a DateTime equal to DateTime.MinValue, which is the value an unset non-nullable DateTime
 * holds and which a plain Required check accepts. The value is unboxed directly, so the attribute
 * suits DateTime members only, and the message names the validated member.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Talneren.Loyalty.Processing.Application
{
    public class DateTimeRequiredAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if ((DateTime) value == DateTime.MinValue)
            {
                return new ValidationResult(GetErrorMessage(validationContext.MemberName));
            }

            return ValidationResult.Success;
        }
        
        // Default error message
        public string GetErrorMessage(string fieldName) =>
            $"The {fieldName} field is required.";
    }
}
