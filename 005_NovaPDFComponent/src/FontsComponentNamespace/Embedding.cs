/*
 * Two embedding values, Always and Never, stored as 0 and 1.
 */
namespace NovaPDFComponent.FontsComponentNamespace
{
    // embedding values
    public enum Embedding
    {
        Always,
        Never
    }

}
