/*
 * A page that supplies its image, taken from Resources here.
 */
using System.Drawing;

namespace GaldaLor.RecoveryManager.Config.View
{
    public interface IImageGetter
    {
        Image Image { get; }
    }
}
