// Stand-in for the Windows Runtime's image decoding, which exists only on
// Windows: StbImageSharp decodes the image into BGRA pixels.
using System;
using StbImageSharp;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Graphics.Imaging
{
    public enum BitmapPixelFormat
    {
        Bgra8
    }

    public enum BitmapAlphaMode
    {
        Premultiplied
    }

    public sealed class BitmapDecoder
    {
        private readonly ImageResult image;

        private BitmapDecoder(ImageResult image)
        {
            this.image = image;
        }

        public static IAsyncOperation<BitmapDecoder> CreateAsync(IRandomAccessStream stream)
        {
            return new AsyncOperation<BitmapDecoder>(() =>
                new BitmapDecoder(ImageResult.FromStream(stream.Content, ColorComponents.RedGreenBlueAlpha)));
        }

        /// <summary>
        /// Both arguments are ignored in this stub, which always gives premultiplied BGRA, unlike
        /// Windows, where the decoder converts to the pixel format and alpha mode asked for.
        /// </summary>
        public IAsyncOperation<SoftwareBitmap> GetSoftwareBitmapAsync(BitmapPixelFormat pixelFormat, BitmapAlphaMode alphaMode)
        {
            return new AsyncOperation<SoftwareBitmap>(() =>
            {
                // RGBA becomes BGRA, each colour multiplied by its alpha.
                byte[] rgba = image.Data;
                var pixels = new byte[rgba.Length];
                for (int index = 0; index < rgba.Length; index += 4)
                {
                    int alpha = rgba[index + 3];
                    pixels[index] = (byte)(rgba[index + 2] * alpha / 255);
                    pixels[index + 1] = (byte)(rgba[index + 1] * alpha / 255);
                    pixels[index + 2] = (byte)(rgba[index] * alpha / 255);
                    pixels[index + 3] = (byte)alpha;
                }
                return new SoftwareBitmap(image.Width, image.Height, pixels);
            });
        }
    }

    public sealed class SoftwareBitmap : IDisposable
    {
        internal SoftwareBitmap(int pixelWidth, int pixelHeight, byte[] pixels)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = pixels;
        }

        public int PixelWidth { get; }
        public int PixelHeight { get; }

        // BGRA, four bytes a pixel, row after row.
        internal byte[] Pixels { get; private set; }

        public void Dispose()
        {
            Pixels = null;
        }
    }
}
