/*
 * Rejects a bound value whose text is null, empty or only whitespace, returning the error message
 * shown; any other value passes, judged by its ToString text.
 */
using System.Globalization;
using System.Windows.Controls;

namespace ZenbeDex.Rules
{
    //验证绑定值是否为空
    public class NotEmptyValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var str = (value ?? "").ToString();
            if (string.IsNullOrWhiteSpace(str))
            {
                return new ValidationResult(false, "值不能为空.");
            }
            return ValidationResult.ValidResult;
        }
    }
}
