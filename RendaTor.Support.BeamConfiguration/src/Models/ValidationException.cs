/*
 * Exception type whose message MainWindowViewModel shows to the user when the save-all step fails.
 */
using System;

namespace RendaTor.Support.BeamConfiguration.Models
{
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message) {}
    }
}
