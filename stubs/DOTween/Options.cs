// Stand-in for DOTween (DG.Tweening.Plugins.Options): three game files import this namespace but name none of its types.
namespace DG.Tweening.Plugins.Options
{
    public struct VectorOptions { }
}
