/*
 * Checks a group key asynchronously and returns a BeamKeyValidateResponse for the caller to
 * inspect.
 */
using System.Threading.Tasks;
using RendaTor.Common.DTO;

namespace RendaTor.Support.BeamConfiguration.Models
{
    public interface IBeamKeyValidator
    {
        Task<BeamKeyValidateResponse> Validate(string groupKey);
    }
}
