// Stand-in for Unity Authentication: anonymous sign-in in this process gives a new player id (no account server).
using System;
using System.Threading.Tasks;
using Unity.Services.Core;

namespace Unity.Services.Authentication
{
    public interface IAuthenticationService
    {
        string PlayerId { get; }
        bool IsSignedIn { get; }
        Task SignInAnonymouslyAsync();
        void SignOut(bool clearCredentials = false);
    }

    public class AuthenticationException : RequestFailedException
    {
        public AuthenticationException(string message) : base(message)
        {
        }
    }

    public static class AuthenticationService
    {
        private static readonly LocalAuthentication _instance = new LocalAuthentication();

        /// <summary>Throws until UnityServices.InitializeAsync has run.</summary>
        public static IAuthenticationService Instance => UnityServices.State == ServicesInitializationState.Initialized
            ? _instance
            : throw new ServicesInitializationException("UnityServices.InitializeAsync has not run yet");

        private class LocalAuthentication : IAuthenticationService
        {
            public string PlayerId { get; private set; }

            public bool IsSignedIn => PlayerId != null;

            public Task SignInAnonymouslyAsync()
            {
                if (PlayerId != null)
                {
                    return Task.FromException(new AuthenticationException("Already signed in"));
                }

                PlayerId = Guid.NewGuid().ToString();
                return Task.CompletedTask;
            }

            public void SignOut(bool clearCredentials = false)
            {
                // clearCredentials is ignored and the id is dropped, so the next sign-in is a new
                // player; Unity keeps the session token and signs back in as the same player.
                PlayerId = null;
            }
        }
    }
}
