/* Stand-in for the ImageVault client SDK: only the members the controller calls. */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Text;

namespace ImageVault.Client.Configuration
{
    public class ClientConfigurationSection : ConfigurationSection
    {
        public static ClientConfigurationSection Instance => (ClientConfigurationSection)ConfigurationManager.GetSection("imageVault.client");
        [ConfigurationProperty("authentication")]
        public AuthenticationElement Authentication => (AuthenticationElement)this["authentication"];
        [ConfigurationProperty("imageVaultCore")]
        public ImageVaultCoreElement ImageVaultCore => (ImageVaultCoreElement)this["imageVaultCore"];
    }

    public class AuthenticationElement : ConfigurationElement
    {
        [ConfigurationProperty("sdkIdentity")]
        public SdkIdentityElement SdkIdentity => (SdkIdentityElement)this["sdkIdentity"];
    }

    public class SdkIdentityElement : ConfigurationElement
    {
        [ConfigurationProperty("key")]
        public string Key { get => (string)this["key"]; set => this["key"] = value; }
        [ConfigurationProperty("secret")]
        public string Secret { get => (string)this["secret"]; set => this["secret"] = value; }
    }

    public class ImageVaultCoreElement : ConfigurationElement
    {
        [ConfigurationProperty("address")]
        public string Address { get => (string)this["address"]; set => this["address"] = value; }
    }
}

namespace ImageVault.Client.Authentication
{
    using ImageVault.Client.Configuration;

    public class IvOAuthTokenUtil
    {
        private readonly ClientConfigurationSection _configuration;
        public IvOAuthTokenUtil(ClientConfigurationSection configuration, string user, IList<string> roles)
        {
            _configuration = configuration;
        }
        /// <summary>Asks the core for a token with the SDK key and secret; throws when refused or unreachable.</summary>
        public string GetAuthToken()
        {
            using (var web = new WebClient())
            {
                var identity = _configuration.Authentication.SdkIdentity;
                web.Headers[HttpRequestHeader.Authorization] = BasicCredentials(identity.Key, identity.Secret);
                return web.UploadString(new Uri(new Uri(_configuration.ImageVaultCore.Address), "token"), "");
            }
        }
        internal static string BasicCredentials(string key, string secret) =>
            "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(key + ":" + secret));
    }
}

namespace ImageVault.Common.Security
{
    public class ImageVaultForbiddenException : Exception { }
}
