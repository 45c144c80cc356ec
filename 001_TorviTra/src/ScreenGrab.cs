using System.Drawing;
using System.IO;

namespace TorviTra
{
    public class ScreenGrab
    {
        public static Bitmap ScreenGrabFromBytes(byte[] bytes)
        {
            Bitmap theBitmap;
            using (MemoryStream m = new System.IO.MemoryStream(bytes))
            {
                theBitmap = new Bitmap(m);
            }
            return theBitmap;

        }
    }
}
