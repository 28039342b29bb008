// Stand-in for FFImageLoading.Forms.CachedImage: a plain Forms Image.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
    }
}
