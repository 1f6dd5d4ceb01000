/*
 * Builds a square thumbnail from a bitmap no wider than 128 pixels. The constructor computes a
 * centred square crop, then a Bgra32 stride for that crop width, then copies the cropped pixels
 * into a byte buffer. The order matters because each step reads the field the previous one set.
 * GenerateThumbnail turns the buffer, rect and stride back into an image, and the public
 * properties expose the same three values so a caller can fill them directly.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;
using System.IO;

namespace DataRecovery.DataCenter.DataBaseParse
{
    public class ThumbnailData
    {
        public const int ThumbnailWidth = 128;

        private byte[] _imageBytes = null;

        private Int32Rect _sourceRect;

        private int _stride = 0;


        public ThumbnailData(BitmapImage sourceBitmap)
        {
            if (sourceBitmap == null)
            {
                throw new ArgumentNullException();
            }

            // Only width is limited; a taller image passes and is cropped to its width.
            if (sourceBitmap.PixelWidth > ThumbnailWidth)
            {
                throw new ArgumentException();
            }

            CreateCropedSquareRect(sourceBitmap);  // crop the image
            GetStride(sourceBitmap);
            GetPixelData(sourceBitmap);
        }


        private void GetPixelData(BitmapImage sourceBitmap)
        {
            // Buffer size is rows times bytes per row; a 96-pixel square with stride 384 needs
            // 36,864 bytes.
            _imageBytes = new byte[_sourceRect.Height * _stride];

            // Converting to Bgra32 first makes the copied bytes match the 4-bytes-per-pixel stride
            // whatever the source format.
            new FormatConvertedBitmap(sourceBitmap, PixelFormats.Bgra32, null, 0).CopyPixels(_sourceRect, _imageBytes, _stride, 0);
        }

        private void GetStride(BitmapImage sourceBitmap)
        {
            // Bgra32 has 32 bits per pixel, so a 96-pixel-wide crop gives 32*96/8 = 384 bytes per
            // row.
            _stride = PixelFormats.Bgra32.BitsPerPixel * _sourceRect.Width / 8;
        }


        private void CreateCropedSquareRect(BitmapImage sourceBitmap)
        {
            _sourceRect = new Int32Rect();

            if (sourceBitmap.PixelWidth > sourceBitmap.PixelHeight)
            {
                // The difference is integer-divided before it becomes a double, so 128x95 gives
                // offset 33/2 = 16; 128x96 gives X=16, Y=0, 96x96.
                double offset = (sourceBitmap.PixelWidth - sourceBitmap.PixelHeight) / 2;
                _sourceRect.X = Convert.ToInt32(offset);
                _sourceRect.Y = 0;
                _sourceRect.Width = Convert.ToInt32(sourceBitmap.PixelHeight);
                _sourceRect.Height = Convert.ToInt32(sourceBitmap.PixelHeight);
            }
            else
            {
                // Covers portrait and square images; a square gives offset 0 and the whole image.
                double offset = (sourceBitmap.PixelHeight - sourceBitmap.PixelWidth) / 2;
                _sourceRect.X = 0;
                _sourceRect.Y = Convert.ToInt32(offset);
                _sourceRect.Width = Convert.ToInt32(sourceBitmap.PixelWidth);
                _sourceRect.Height = Convert.ToInt32(sourceBitmap.PixelWidth);
            }
           
        }


        public BitmapSource GenerateThumbnail()
        {
            // Throws when no pixels were captured or set; if BitmapSource.Create rejects the
            // values, null is returned instead.
            if ( (_imageBytes == null) || (_stride == 0))
            {
                throw new ArgumentException();
            }
            
            try
            {
                // The pixels are captured as Bgra32, so they are read back in the same format.
                return BitmapSource.Create(_sourceRect.Width, _sourceRect.Height, 0, 0, PixelFormats.Bgra32, null, _imageBytes, _stride);
            }
            catch
            { 
                return null;
            }
        }

        public byte[] ImageBytes
        {
            set { _imageBytes = value; }
            get { return _imageBytes; }
        }

        public Int32Rect SourceRect
        {
            set { _sourceRect = value; }
            get { return _sourceRect; }
        }

        public int Stride
        {
            set { _stride = value; }
            get { return _stride; }
        }
    }
}
