/*
 * Batches pixel writes to a bitmap as 32bpp ARGB. The constructor locks the whole bitmap and
 * copies its bytes into a managed array; SetPixel edits that array. EndAccess copies the array
 * back and unlocks, so writes appear only then. Until EndAccess is called, the bitmap stays
 * locked.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace DTPlusCameraCommon.H264
{
    /// <summary>
    /// LockBits でビットマップの画素に直接書き込むクラス。EndAccess で書込みを反映する。
    /// </summary>
    internal class BitmapUtil
    {
        private readonly Bitmap bitmap;
        private readonly BitmapData data;
        private readonly byte[] pixels;

        /// <summary>
        /// コンストラクタ。ビットマップ全体をロックする。
        /// </summary>
        internal BitmapUtil(Bitmap bitmap_)
        {
            bitmap = bitmap_;
            data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            pixels = new byte[data.Stride * data.Height];
            Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
        }

        /// <summary>
        /// 画素を設定する。メモリ上の並び（B, G, R）の順で渡す。
        /// </summary>
        internal void SetPixel(int x_, int y_, byte b_, byte g_, byte r_)
        {
            // Each pixel is 4 bytes and each row is Stride bytes. For x=2, y=1 and Stride 400, the
            // offset is 408. Coordinates are not range-checked.
            int pos = y_ * data.Stride + x_ * 4;
            pixels[pos] = b_;
            pixels[pos + 1] = g_;
            pixels[pos + 2] = r_;
            // Alpha is forced to 255, so every written pixel is fully opaque.
            pixels[pos + 3] = 0xFF;
        }

        /// <summary>
        /// 書込みを反映してロックを解除する。
        /// </summary>
        internal void EndAccess()
        {
            Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            bitmap.UnlockBits(data);
        }
    }
}
