using WAFramework;

namespace NovaPDFComponent.AfterSaveCopyComponentNamespace
{
    /// <summary>Page of the after-save copy action; the atoms use its global values and macro menus.</summary>
    public class AfterSaveCopyComponent : Component
    {
    }
}
