// Stands in for the old Google API client's OAuth2 sign-in: the authenticator hands the access token through to the service.
using System;
using DotNetOpenAuth.OAuth2;

namespace Google.Apis.Authentication
{
    public interface IAuthenticator
    {
        /// <summary>The access token that a request carries; null or empty when there is none.</summary>
        string GetAccessToken();
    }
}

namespace Google.Apis.Authentication.OAuth2
{
    public static class GoogleAuthenticationServer
    {
        public static AuthorizationServerDescription Description
        {
            get { return new AuthorizationServerDescription(); }
        }
    }

    public class OAuth2Authenticator<TClient> : IAuthenticator
    {
        private readonly TClient client;
        private readonly Func<TClient, IAuthorizationState> authProvider;

        public OAuth2Authenticator(TClient client, Func<TClient, IAuthorizationState> authProvider)
        {
            this.client = client;
            this.authProvider = authProvider;
        }

        public string GetAccessToken()
        {
            var state = this.authProvider(this.client);
            return state == null ? null : state.AccessToken;
        }
    }
}

namespace Google.Apis.Authentication.OAuth2.DotNetOpenAuth
{
    public class NativeApplicationClient
    {
        public NativeApplicationClient(AuthorizationServerDescription server)
        {
        }

        public string ClientIdentifier { get; set; }
        public string ClientSecret { get; set; }
    }
}
