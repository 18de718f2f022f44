/*
 * COM-visible contract for converting a JPEG XR file on disk to BMP or JPEG.
 */
using System;
using System.Runtime.InteropServices;

namespace SylaLio
{
    [Guid("C1C29E5A-355A-41EE-9560-C1F50F8CB286")]
    [ComVisible(true)]
    public interface IRnUtils
    {
        void JxrToBmp(string source, string target);
        void JxrToJpeg(string source, string target);
    }
}
