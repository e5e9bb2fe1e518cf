// Stand-in for the Rox video player control (not served here): its renderer can't run here,
// so a plain View that holds the video's source.
using Xamarin.Forms;

namespace Rox
{
    public class VideoView : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(string), typeof(VideoView));

        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
    }
}
