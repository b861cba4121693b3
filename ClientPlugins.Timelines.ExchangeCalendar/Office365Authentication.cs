/*
 * Gets an Office 365 access token for the Calendars.Read scope through MSAL and stores it in a
 * shared Office365Credentials object, together with the serialized MSAL token cache.
 * RefreshTokenSilentlyAsync first loads the saved cache bytes into m_TokenCache. It then either
 * signs in interactively or asks MSAL for a token without prompting, using the cached account. Two
 * cache callbacks move the cache between MSAL and m_TokenCache: the before-access one reads the
 * bytes in, and the after-access one captures changes. Because of this, the bytes passed to
 * SetGlobalCredentials reflect the cache as it stood after the token call.
 */
using System.Linq;
using Microsoft.Identity.Client;
using Finkit.ManicTime.Shared.Logging;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365Authentication
    {
        private readonly Office365Credentials m_GlobalCredentials;
        /// <summary>
        /// Serialized cache bytes shared by both cache callbacks and the credentials object; null
        /// means there is nothing to load into MSAL.
        /// </summary>
        private byte[] m_TokenCache;

        // These values are version about TokenCache format version in MSAL/ADAL library.
        private const string MsalV3FormatIdentifier = "MsalV3";

        public Office365Authentication(Office365Credentials globalCredentials)
        {
            this.m_GlobalCredentials = globalCredentials;
        }

        public async Task AuthenticateAsync()
        {
            const string authority = "https://login.microsoftonline.com/common";
            const string redirectUri = "http://localhost";
            string[] scopes = { "Calendars.Read" };

            IPublicClientApplication pca = PublicClientApplicationBuilder.Create(Office365Settings.ClientId).WithAuthority(authority).WithRedirectUri(redirectUri).Build();
            // Only the after-access callback is registered here, so this new client starts with an
            // empty in-memory cache and m_TokenCache is replaced by whatever the sign-in produces.
            pca.UserTokenCache.SetAfterAccess(this.AfterCacheAccessWrite);
            AuthenticationResult authResult = await pca.AcquireTokenInteractive(scopes).ExecuteAsync();
            // ExecuteAsync has finished by now, so the after-access callback has already stored
            // any changed cache in m_TokenCache.
            this.m_GlobalCredentials.SetGlobalCredentials(authResult, this.m_TokenCache, MsalV3FormatIdentifier);
        }

        public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate)
        {
            try
            {
                // Loaded first so that BeforeCacheAccessRead has the saved bytes to deserialize;
                // if MSAL reports no change, these same bytes are saved again.
                this.m_TokenCache = this.m_GlobalCredentials.SerializedTokenCache;

                const string authority = "https://login.microsoftonline.com/common";
                const string redirectUri = "https://login.microsoftonline.com/common/oauth2/nativeclient";
                string[] scopes = { "Calendars.Read" };

                if (shouldAuthenticate)
                {
                    await this.AuthenticateAsync().ConfigureAwait(false);
                }
                else
                {
                    IPublicClientApplication pca = PublicClientApplicationBuilder.Create(Office365Settings.ClientId).WithAuthority(authority).WithRedirectUri(redirectUri).Build();

                    // Registered before GetAccountsAsync so that call reads the saved cache and
                    // can find the previously signed-in account.
                    pca.UserTokenCache.SetBeforeAccess(this.BeforeCacheAccessRead);

                    IEnumerable<IAccount> accounts = (await pca.GetAccountsAsync().ConfigureAwait(false));

                    pca.UserTokenCache.SetAfterAccess(this.AfterCacheAccessWrite);

                    // If the cache holds no account, FirstOrDefault passes null; failures that
                    // need user interaction go to the MsalUiRequiredException handler below.
                    AuthenticationResult authResult = await pca.AcquireTokenSilent(scopes, accounts.FirstOrDefault()).ExecuteAsync();
                    this.m_GlobalCredentials.SetGlobalCredentials(authResult, this.m_TokenCache, MsalV3FormatIdentifier);
                }
            }
            catch (MsalUiRequiredException)
            {
                // User needs to reauthorize for some reason, authenticate explicitly.
                await this.AuthenticateAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Logged here, then rethrown so the caller still sees the failure.
                ApplicationLog.WriteError(ex);
                throw;
            }
        }

        /// <summary>
        /// Merges m_TokenCache into MSAL's cache without clearing it. If the bytes are not MSAL v3,
        /// it retries them as ADAL v3. If both attempts fail, the errors are only logged and the
        /// cache lacks the saved entries.
        /// </summary>
        private void BeforeCacheAccessRead(TokenCacheNotificationArgs args)
        {
            if (this.m_TokenCache != null)
            {
                try
                {
                    args.TokenCache.DeserializeMsalV3(this.m_TokenCache, shouldClearExistingCache: false);
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                    try
                    {
                        // Maybe this is leftover from ADAL era... try it too
                        args.TokenCache.DeserializeAdalV3(this.m_TokenCache);
                    }
                    catch (Exception ex2)
                    {
                        ApplicationLog.WriteError(ex2);
                    }
                }
            }
        }

        private void AfterCacheAccessWrite(TokenCacheNotificationArgs args)
        {
            // Serializes only when MSAL reports a change, so read-only accesses leave m_TokenCache
            // as it was loaded.
            if (args.HasStateChanged)
            {
                this.m_TokenCache = args.TokenCache.SerializeMsalV3();
            }
        }
    }
}
