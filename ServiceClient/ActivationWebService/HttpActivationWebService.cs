namespace ServiceClient.HttpActivationWebService
{
    /// <summary>
    /// The same activation web service reached at its plain-HTTP address (the programs' "use HTTP
    /// connection" fallback): the application setting "HttpActivationWebServiceUrl".
    /// </summary>
    public class ActivationAPIService : ActivationWebService.ActivationAPIService
    {
        public ActivationAPIService() : base("HttpActivationWebServiceUrl")
        {
        }
    }
}
