/*
 * ScrollView subtype with an empty constructor, adding no behavior of its own.
 */
using Xamarin.Forms;

namespace Cyritia.Main.Mobile.Driver.Renderers
{
    public class HardStopScrollView : ScrollView
    {
        public HardStopScrollView()
        {
        }
    }
}
