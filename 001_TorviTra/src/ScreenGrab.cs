using System.Drawing;
using System.IO;

namespace TorviTra
{
    public class ScreenGrab
    {
        /// <summary>
        /// The caller owns and must dispose the returned bitmap. Bytes that are not a readable
        /// image make the Bitmap constructor throw.
        /// </summary>
        public static Bitmap ScreenGrabFromBytes(byte[] bytes)
        {
            Bitmap theBitmap;
            using (MemoryStream m = new System.IO.MemoryStream(bytes))
            using (Bitmap streamed = new Bitmap(m))
            {
                // A copy, since a bitmap read from a stream needs that stream for its lifetime.
                theBitmap = new Bitmap(streamed);
            }
            return theBitmap;

        }
    }
}
