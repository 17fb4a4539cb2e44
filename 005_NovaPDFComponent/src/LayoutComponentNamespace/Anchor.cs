/*
 * Describes one layout anchor: whether it is used, its Offset, and whether that offset is a
 * percentage. The copy constructor copies the three values into a separate object, so later
 * changes to one anchor never reach the other.
 */
using System;


namespace NovaPDFComponent.LayoutComponentNamespace
{
    [Serializable]
    public class Anchor
    {
        public bool IsUsed;
        public double Offset;
        public bool UsedPercentage;

        public Anchor()
        {
            IsUsed = false;
            UsedPercentage = false;
            Offset = 0.0;
        }

        public Anchor(bool isUsed, bool usePercentage, double value)
        {
            IsUsed = isUsed;
            UsedPercentage = usePercentage;
            Offset = value;
        }

        public Anchor(Anchor anchor)
        {
            IsUsed = anchor.IsUsed;
            UsedPercentage = anchor.UsedPercentage;
            Offset = anchor.Offset;
        }
    }
}
