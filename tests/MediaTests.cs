using ImageVault.Client.Configuration;
using ImageVault.Core;
using Microsoft.Owin.Hosting;
using PELSALIA.ImageVault;
using PELSALIA.ImageVault.Common;
using PELSALIA.ImageVault.IntegrationServices;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using Xunit;

public class MediaTests
{
    static readonly ClientConfigurationSection Config = ClientConfigurationSection.Instance;
    /// <summary>
    /// A new folder name per run, so files left from earlier runs are never read.
    /// </summary>
    static readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    static readonly HttpClient Http = new HttpClient();

    static MediaTests()
    {
        Directory.CreateDirectory(Path.Combine(Folder, "7"));
        // Bytes 255 and 128 are not valid UTF-8, so any text round trip would change them and fail
        // the byte comparison.
        File.WriteAllBytes(Path.Combine(Folder, "7", "a.jpg"), new byte[] { 0, 255, 1, 128 });
        File.WriteAllText(Path.Combine(Folder, "7", "b.txt"), "second file");
        WebApp.Start<Startup>("http://localhost:9109/");
    }

    /// <summary>
    /// Each listener binds the configured core address, so it must be disposed before the next
    /// call, or starting another listener on the same prefix fails.
    /// </summary>
    static HttpListener Core(string secret) =>
        CoreService.Start(new[] { Config.ImageVaultCore.Address, Config.Authentication.SdkIdentity.Key, secret, Folder });

    static HttpResponseMessage Get(string name) =>
        Http.GetAsync("http://localhost:9109" + Constants.MediaUrlBase.Replace("{APIVersion}", "v1").Replace("{siteId}", "s1") + "media/7/" + name).Result;

    [Fact]
    public void MediaUrlBaseRouteDownloadsTheFilesBytes()
    {
        using (Core(Config.Authentication.SdkIdentity.Secret))
            foreach (var name in new[] { "a.jpg", "b.txt" })
            {
                var response = Get(name);
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("application/octet-stream", response.Content.Headers.ContentType.MediaType);
                Assert.Equal(File.ReadAllBytes(Path.Combine(Folder, "7", name)), response.Content.ReadAsByteArrayAsync().Result);
            }
    }

    [Fact]
    public void WrongSecretOrMissingFileGivesErrorMessage()
    {
        using (Core("other secret"))
            Assert.Contains("Get auth token from image vault failed. Invalid username/password or server connection", Get("a.jpg").Content.ReadAsStringAsync().Result);
        using (Core(Config.Authentication.SdkIdentity.Secret))
            Assert.Contains("\"Get media file from image vault failed\"", Get("none.jpg").Content.ReadAsStringAsync().Result);
    }

    [Fact]
    public void GetTokenIsEmptyOnlyForBadCredentials()
    {
        using (Core(Config.Authentication.SdkIdentity.Secret))
        {
            var controller = new ImageVaultSyncController();
            Assert.NotEmpty(controller.GetToken(Config.Authentication.SdkIdentity.Key, Config.Authentication.SdkIdentity.Secret, Config.ImageVaultCore.Address));
            Assert.Empty(controller.GetToken(Config.Authentication.SdkIdentity.Key, "wrong", Config.ImageVaultCore.Address));
        }
    }
}
