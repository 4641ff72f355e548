/*
 * Accepts null or any value whose string form parses as a Guid. Any other value fails with a
 * message that names the Id field, whichever member is being validated.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Talneren.Loyalty.Processing.Application.Validation
{
    public class GuidValidation : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if(value == null) return ValidationResult.Success;
            
            if(Guid.TryParse(value.ToString(), out _))
                return ValidationResult.Success;
            
            return new ValidationResult($"The Id field is not a Guid.");
        }
    }
}
