/*
 * Six dither choices, numbered 0 to 5 in declared order, Floyd first.
 */
using System;

namespace NovaPDFComponent.ImageConversionComponentNamespace
{
    [Serializable]
    public enum DitherType
    {
        Floyd,
        Bayer4,
        Bayer8,
        Ordered6,
        Ordered8,
        Ordered16
    }
}
