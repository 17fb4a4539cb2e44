/*
 * Six downsampling filters; with no explicit values Box is 0 and Lanczos is 5.
 */
using System;

namespace NovaPDFComponent.ImageDownsamplingComponentNamespace
{
    // downsampling filter values
    [Serializable]
    public enum DownsampleType
    {
        Box,
        Bilinear,
        BSpline,        
        Bicubic,       
        CatmullRom,
        Lanczos
    }

}
