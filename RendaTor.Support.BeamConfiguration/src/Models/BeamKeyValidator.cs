/*
 * Checks a group key by calling the API client's ValidateBeamKey, using a client built from the
 * application state each time Validate is called.
 */
using System.Net.Http;
using System.Threading.Tasks;
using NLog;
using RendaTor.API;
using RendaTor.Common;
using RendaTor.Common.DTO;

namespace RendaTor.Support.BeamConfiguration.Models
{
    public class BeamKeyValidator : IBeamKeyValidator
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private IApplicationState ApplicationState { get; }

        public BeamKeyValidator(IApplicationState applicationState)
        {
            ApplicationState = applicationState;
        }

        public Task<BeamKeyValidateResponse> Validate(string groupKey)
        {
            // A new ApiClient is created for every validation, so no client is reused between
            // calls.
            var client = new ApiClient(ApplicationState);
            return client.ValidateBeamKey(groupKey);
        }
    }
}
