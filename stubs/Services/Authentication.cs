// Stand-in for Unity Authentication: anonymous sign-in in this process gives a new player id (no account server).
using System;
using System.Threading.Tasks;
using Unity.Services.Core;

namespace Unity.Services.Authentication
{
    public interface IAuthenticationService
    {
        bool IsSignedIn { get; }
        string PlayerId { get; }
        Task SignInAnonymouslyAsync();
        void SignOut(bool clearCredentials = false);
    }

    public class AuthenticationException : RequestFailedException
    {
        public AuthenticationException(int errorCode, string message) : base(errorCode, message)
        {
        }
    }

    public static class AuthenticationService
    {
        private static readonly LocalAuthentication _instance = new LocalAuthentication();

        /// <summary>Throws until UnityServices.InitializeAsync has run, as the real service does.</summary>
        public static IAuthenticationService Instance => UnityServices.State == ServicesInitializationState.Initialized
            ? _instance
            : throw new ServicesInitializationException("You are trying to access a service before initializing it. Please call UnityServices.InitializeAsync().");

        private class LocalAuthentication : IAuthenticationService
        {
            public bool IsSignedIn => PlayerId != null;
            public string PlayerId { get; private set; }

            public Task SignInAnonymouslyAsync()
            {
                if (IsSignedIn)
                {
                    return Task.FromException(new AuthenticationException(10000, "Invalid state for this operation. The player is already signed in."));
                }

                PlayerId = Guid.NewGuid().ToString();
                return Task.CompletedTask;
            }

            public void SignOut(bool clearCredentials = false)
            {
                PlayerId = null;
            }
        }
    }
}
