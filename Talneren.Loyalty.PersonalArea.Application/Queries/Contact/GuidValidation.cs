/*
 * Accepts a null value or any value whose ToString() text parses as a Guid; anything else fails
 * with a fixed message that always names the Id field.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Talneren.Loyalty.PersonalArea.Application.Queries.Contact
{
    public class GuidValidation : ValidationAttribute
    {

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // Nullable
            if (value is null)
                return ValidationResult.Success;
            if (Guid.TryParse(value.ToString(), out _))
                return ValidationResult.Success;
            return new ValidationResult("The Id field is not a Guid.");

        }
    }
}
