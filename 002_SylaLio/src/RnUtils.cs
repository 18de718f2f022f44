/*
 * Converts a JPEG XR file to BMP or JPEG with WPF imaging for COM callers: each method decodes the
 * source's first frame and re-encodes it into the target.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;

namespace SylaLio
{
    [Guid("31A25AFE-6B42-4433-8F59-CD68B7EF8938")]
    [ComVisible(true)]  
    public class RnUtils : MarshalByRefObject, IRnUtils
    {
        public void JxrToBmp(string source, string target)
        {
            using (var inputStream = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read)) {
              // With BitmapCacheOption.Default pixels may be read lazily, so encoding stays inside
              // this using block while the source stream is open.
              var decoder = new WmpBitmapDecoder(inputStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
              // Any frames after the first are dropped.
              var bSource = decoder.Frames[0];

              var encoder = new BmpBitmapEncoder();
              encoder.Frames.Add(BitmapFrame.Create(bSource));
              // FileMode.Create overwrites an existing target file.
              using (var outputFile = new FileStream(target, FileMode.Create)) {
                encoder.Save(outputFile);
              }
            }
        }

        public void JxrToJpeg(string source, string target)
        {
            using (var inputStream = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read)) {
              var decoder = new WmpBitmapDecoder(inputStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
              var bSource = decoder.Frames[0];

              // Default encoder settings apply; no quality level is set.
              var encoder = new JpegBitmapEncoder();
              encoder.Frames.Add(BitmapFrame.Create(bSource));
              using (var outputFile = new FileStream(target, FileMode.Create)) {
                encoder.Save(outputFile);
              }
            }
        }
    }
}
