/*
 * Four rule types numbered 0 to 3; UseRegularExpression is 3.
 */
namespace NovaPDFComponent.SaveRulesComponentNamespace
{
    /// <summary>
    /// rule types
    /// </summary>
    public enum RuleType
    {
        RemoveAtBeginning,
        RemoveAtEnd,
        RemoveAll,
        UseRegularExpression
    }
}
