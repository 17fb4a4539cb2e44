/*
 * Adds width and height projected by the cosine and sine of an angle, with each term weighted by
 * an integer factor that selects and signs it; for example, cosW=1 with the others 0, radians 0
 * and width 4 gives 4.
 */
using System;

namespace NovaPDFComponent.LayoutComponentNamespace
{
    public class Utils
    {
        public static double GetAnchorUpdate( int cosW, int cosH, int sinW, int sinH, double width, double height, double radians )
        {
            return cosW * (Math.Cos(radians) * width) + cosH * (Math.Cos(radians) * height) + sinW * (Math.Sin(radians) * width) + sinH * (Math.Sin(radians) * height);
        }
    }
}
