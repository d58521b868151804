/*
 * ZXingScannerView subtype with an empty constructor and no members of its own.
 */
using ZXing.Net.Mobile.Forms;

namespace Cyritia.Main.Mobile.Driver.Renderers
{
    public class ScannerView : ZXingScannerView
    {
        public ScannerView()
        {
        }
    }
}
