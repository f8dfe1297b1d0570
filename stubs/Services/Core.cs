// Stand-in for Unity Gaming Services Core (UnityServices, RequestFailedException): initialization is an in-process flag.
using System;
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState
    {
        Uninitialized,
        Initializing,
        Initialized
    }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; }

        public static Task InitializeAsync()
        {
            // State goes straight to Initialized, never through Initializing as in Unity.
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }
    }

    public class RequestFailedException : Exception
    {
        public RequestFailedException(string message)
            : base(message)
        {
        }
    }

    public class ServicesInitializationException : Exception
    {
        public ServicesInitializationException(string message) : base(message)
        {
        }
    }
}
