/*
 * Integration tests that start the service in memory through WebApplicationFactory<Startup>, call
 * it over HTTP, and seed or read comments directly through the app's own CommentDbContext. xUnit
 * makes a new class instance for each test, so each test gets a fresh application id. That id is
 * sent as the ApplicationId header on every request, which keeps other tests' rows out of the
 * listing counts.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.Communication.Business;
using GALREVAN.Communication.Entities;
using GALREVAN.Framework.Constants;
using GALREVAN.Identity.Business;
using Xunit;

namespace GALREVAN.CommentService.PublicApis.Tests
{
    public class PublicCommentTests : IClassFixture<WebApplicationFactory<Startup>>
    {
        private readonly Guid _applicationId = Guid.NewGuid();
        private readonly HttpClient _client;
        private readonly CommentDbContext _context;
        private readonly WebApplicationFactory<Startup> _factory;

        public PublicCommentTests(WebApplicationFactory<Startup> factory)
        {
            _client = (_factory = factory).CreateClient();
            _client.DefaultRequestHeaders.Add("ApplicationId", _applicationId.ToString());
            // The scope is never disposed, so this context stays usable for seeding and lookups
            // for the whole test.
            _context = factory.Services.CreateScope().ServiceProvider.GetRequiredService<CommentDbContext>();
        }

        [Fact]
        public async Task ListsPublishedCommentsOfTheObjectPagedWithAvatar()
        {
            var objectId = Guid.NewGuid();
            var userId = Guid.NewGuid();
            _context.Users.Add(new UserEntity { Id = userId, ApplicationId = _applicationId, AvatarUrl = "a.png" });
            // Days 1 to 3 belong to objectId, day 3 is unpublished and day 4 has no object, so
            // only days 1 and 2 match. Listed newest first with size=1, the single item is day 2,
            // whose author resolves to the seeded avatar.
            for (var day = 1; day < 5; day++)
            {
                _context.Comments.Add(new CommentEntity { ApplicationId = _applicationId, ObjectId = day < 4 ? objectId : null, IsPublish = day != 3, CreatedByUserId = userId, CreatedOnDate = new DateTime(2026, 1, day), Content = $"{day}" });
            }
            await _context.SaveChangesAsync();
            var data = (await _client.GetFromJsonAsync<JsonNode>($"/api/v1/public-comments?objectId={objectId}&size=1"))["data"];
            Assert.Equal((2, "2", "a.png"), ((int)data["totalRecords"], (string)data["content"][0]["content"], (string)data["content"][0]["userAvatarUrl"]));
        }

        [Fact]
        public async Task SubmitsUnpublishedAnonymousCommentAndRequiresUserdisplay()
        {
            var response = await _client.PostAsJsonAsync("/v1/public-comments", new { content = "hi", userdisplay = "Ann" });
            var stored = await _context.Comments.FindAsync((Guid)(await response.Content.ReadFromJsonAsync<JsonNode>())["data"]["id"]);
            Assert.Equal(("Ann", false, Constants.UserConstants.AnonymousUserId), (stored.UserDisplay, stored.IsPublish, stored.CreatedByUserId));
            // Without userdisplay the call is expected to fail with 400 and that message, the
            // status and body ApiControllerBase gives an ArgumentException.
            var missing = await _client.PostAsJsonAsync("/v1/public-comments", new { content = "hi" });
            Assert.Equal((400, "UserDisplayIsRequired"), ((int)missing.StatusCode, (string)(await missing.Content.ReadFromJsonAsync<JsonNode>())["message"]));
        }

        [Fact]
        public async Task DocsListBothRoutes()
        {
            Assert.Equal(2, (await _client.GetFromJsonAsync<JsonNode>("/swagger/v1/swagger.json"))["paths"].AsObject().Count);
            (await _client.GetAsync("/swagger/index.html")).EnsureSuccessStatusCode();
        }

        [Fact]
        public async Task DashboardOpensOnlyLocally()
        {
            // SendAsync lets the test set the connection's remote address to loopback. The plain
            // client request, to which the test gives no address, is expected to get 401.
            var local = await _factory.Server.SendAsync(c => { c.Request.Path = "/hangfire"; c.Connection.RemoteIpAddress = IPAddress.Loopback; });
            Assert.Equal((200, 401), (local.Response.StatusCode, (int)(await _client.GetAsync("/hangfire")).StatusCode));
        }
    }
}
