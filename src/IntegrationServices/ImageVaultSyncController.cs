/*
 * Serves a GET route that signs in to the ImageVault core service with the SDK key and secret from
 * client configuration, fetches one media file from its media stream service and returns it as an
 * octet-stream download. GetToken turns the credentials into a token, which GetMediaStream sends
 * as the Authorization header. Sign-in failure, a non-200 fetch or a path outside the media folder
 * gives a 200 response carrying only an ErrorMessage.
 */
using ImageVault.Client.Authentication;
using ImageVault.Client.Configuration;
using ImageVault.Common.Security;
using log4net;
using PELSALIA.Framework.Models.Services;
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace PELSALIA.ImageVault.IntegrationServices
{
    [RoutePrefix("nisapi")]
    public class ImageVaultSyncController : ApiController
    {
        private ILog _logger;
        public ImageVaultSyncController()
        {
            _logger = LogManager.GetLogger(GetType());
        }
        [HttpGet]
        [Route("{version}/imagevault/{siteId}/media/{mediaContentRefId}/{name}", Name = "GetMediaStream")]
        public HttpResponseMessage GetMediaStream(string siteId, string mediaContentRefId, string name)
        {
            try
            {
                using var client = new HttpClient();
                var user = ClientConfigurationSection.Instance.Authentication.SdkIdentity.Key;
                var pass = ClientConfigurationSection.Instance.Authentication.SdkIdentity.Secret;
                var url = ClientConfigurationSection.Instance.ImageVaultCore.Address;
                // GetToken returns an empty string on any failure, so the check below is how
                // sign-in errors reach the caller.
                var token = GetToken(user, pass, url);
                // The status stays 200 here, so callers must read the body's ErrorMessage to
                // detect failure.
                if (string.IsNullOrEmpty(token))
                    return Request.CreateResponse<ResponseContentMessage<string>>(HttpStatusCode.OK,
                        new ResponseContentMessage<string>()
                        {
                            ErrorMessage = "Get auth token from image vault failed. Invalid username/password or server connection"
                        });
                client.BaseAddress = new Uri(ClientConfigurationSection.Instance.ImageVaultCore.Address);
                client.DefaultRequestHeaders.Add("Authorization", token);
                // Relative resolution replaces the base's last segment unless the configured
                // address ends with a slash.
                var mediaBase = new Uri(client.BaseAddress, "mediastreamservice/media/");
                // Each value is escaped as one segment, so a name like "a/b" becomes "a%2Fb" and
                // cannot add path levels.
                var mediaUri = new Uri(mediaBase, $"{Uri.EscapeDataString(mediaContentRefId)}/{Uri.EscapeDataString(name)}");
                // Rejects any resolved address that falls outside the media folder.
                if (!mediaBase.IsBaseOf(mediaUri))
                    return Request.CreateResponse<ResponseContentMessage<string>>(HttpStatusCode.OK, new ResponseContentMessage<string>()
                    {
                        ErrorMessage = "Get media file from image vault failed"
                    });
                var mediaStreamResponse = client.GetAsync(mediaUri).Result;
                // Only exactly 200 counts as success; any other status, including other 2xx codes,
                // falls through to the error body.
                if (mediaStreamResponse.StatusCode == HttpStatusCode.OK)
                {
                    var mediaStream = mediaStreamResponse.Content.ReadAsStreamAsync().Result;
                    var response = new HttpResponseMessage(HttpStatusCode.OK);
                    response.Content = new StreamContent(mediaStream);
                    // The upstream content type is replaced, so every file is served as a generic
                    // binary download.
                    response.Content.Headers.ContentType =
                        new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
                    return response;
                }
                mediaStreamResponse.Dispose();
                return Request.CreateResponse<ResponseContentMessage<string>>(HttpStatusCode.OK, new ResponseContentMessage<string>()
                {
                    ErrorMessage = "Get media file from image vault failed"
                });
            }
            catch (ImageVaultForbiddenException ex)
            {
                _logger.Error(ex);
                // Access denied by ImageVault becomes a 403 error response; any other exception
                // becomes a 500.
                return Request.CreateErrorResponse(HttpStatusCode.Forbidden, ex);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
            }
        }
        /// <summary>
        /// Builds a fresh configuration from the arguments rather than reading the shared instance,
        /// and converts any exception into an empty string.
        /// </summary>
        public string GetToken(string user, string pass, string address)
        {
            try
            {
                var configuration = new ClientConfigurationSection();
                configuration.Authentication.SdkIdentity.Key = user;
                configuration.Authentication.SdkIdentity.Secret = pass;
                configuration.ImageVaultCore.Address = address;
                var authTokenProvider = new IvOAuthTokenUtil(configuration, null, null);
                return authTokenProvider.GetAuthToken();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return string.Empty;
            }
        }
    }
}
