/*
 * Generic contract for checking an object of type T and returning a ValidationResult.
 */
namespace GaldaLor.RecoveryManager.Data.Config.Validators
{
    public interface IValidator<T>
    {
        ValidationResult Validate(T obj);
    }
}
