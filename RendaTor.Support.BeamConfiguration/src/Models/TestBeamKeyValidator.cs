/*
 * Returns an empty BeamKeyValidateResponse after a two-second delay, whatever key is given.
 */
using System.Threading.Tasks;
using RendaTor.Common.DTO;

namespace RendaTor.Support.BeamConfiguration.Models
{
    public class TestBeamKeyValidator : IBeamKeyValidator
    {
        public Task<BeamKeyValidateResponse> Validate(string groupKey)
        {
            return Task.Delay(2000).ContinueWith(_ => new BeamKeyValidateResponse());
        }
    }
}
