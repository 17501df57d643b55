namespace RendaTor.Common
{
    /// <summary>
    /// What a service client needs to know of the running application.
    /// </summary>
    public interface IApplicationState
    {
        string ApiUrl { get; }
    }

    public class ApplicationState : IApplicationState
    {
        public string ApiUrl => ApplicationSettings.ApiUrl;
    }
}
