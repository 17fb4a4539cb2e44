using WAFramework;

namespace NovaPDFComponent.AfterSaveDeleteComponentNamespace
{
    /// <summary>Page of the after-save delete action; the atoms use its global values and macro menus.</summary>
    public class AfterSaveDeleteComponent : Component
    {
    }
}
