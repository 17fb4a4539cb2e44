namespace WAFServicePlugin
{
    /// <summary>A special operation that WafService.ExecuteSpecialOp runs by name.</summary>
    public interface IPlugin
    {
        string GetName();

        object Run(object[] parameters);
    }
}
