// Stand-in for the ImageCircle plug-in (not served here): its renderer can't run here, so a plain Image.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image
    {
    }
}
