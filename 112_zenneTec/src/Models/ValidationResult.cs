/*
 * Outcome of a validation check. The private constructor forces callers to use Success, whose
 * message is null, or Fail, which carries the error text.
 */
namespace zenneTec.Models;

public class ValidationResult
{
    private ValidationResult(bool isValid, string errorMessage)
    {
        IsValid = isValid;
        ErrorMessage = errorMessage;
    }

    public bool IsValid { get; }

    public string ErrorMessage { get; }

    public static ValidationResult Success()
    {
        return new ValidationResult(true, null);
    }

    public static ValidationResult Fail(string errorMessage)
    {
        return new ValidationResult(false, errorMessage);
    }
}
