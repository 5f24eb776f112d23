namespace GaldaLor.RecoveryManager.Config.Util
{
    /// <summary>
    /// Copies a value between a control and an object where a plain reflective copy does not fit,
    /// for example a conversion between text and a number.
    /// </summary>
    public delegate void PropertySetter();
}
