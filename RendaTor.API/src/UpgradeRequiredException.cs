using System.Web;

namespace RendaTor.API
{
    public class UpgradeRequiredException : HttpException
    {
        public UpgradeRequiredException(string message) : base(message)
        {
        }

        /// <summary>
        /// Error code string that identifies this condition.
        /// </summary>
        public const string Error = "upgrade_required";
    }
}
