/*
 * Pairs a service call's result value of type T with an error flag.
 */
namespace GaldaLor.RecoveryManager.Data.Service
{
    public class ServiceResponse<T>
    {
        public bool Error { get; set; }
        public T Value { get; set; }
    }
}
