namespace GaldaLor.RecoveryManager.Util
{
    /// <summary>
    /// Base of the fixed value sets: each subclass declares its instances as static fields, and
    /// instances are compared by reference.
    /// </summary>
    public abstract class TypeSafeEnum<T>
    {
        protected TypeSafeEnum(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
