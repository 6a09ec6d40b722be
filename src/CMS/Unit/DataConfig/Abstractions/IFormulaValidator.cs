/*
 * Validates a formula string and returns a success flag paired with a string.
 */
namespace CMS.Unit.DataConfig.Abstractions
{
    public interface IFormulaValidator
    {
        (bool, string) Validate(string formula);
    }
}
