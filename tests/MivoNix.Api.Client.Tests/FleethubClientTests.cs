using Microsoft.AspNetCore.Builder;
using MivoNix.Api.Client;
using MivoNix.Api.Client.Utilities;
using MivoNix.Api.Model;
using MivoNix.Api.Model.Common;
using MivoNix.Api.Model.Requests;
using StandInServer;
using Xunit;

namespace MivoNix.Api.Client.Tests;

public sealed class StandInFixture : IAsyncLifetime
{
    /// <summary>
    /// Port 0 lets the operating system pick a free port. App.Urls holds the real address once
    /// StartAsync has run, so NewClient reads it only inside tests.
    /// </summary>
    public WebApplication App { get; } = StandIn.Build(["--urls", "http://127.0.0.1:0"]);
    public Task InitializeAsync() => App.StartAsync();
    public Task DisposeAsync() => App.DisposeAsync().AsTask();
}

/// <summary>
/// xUnit builds this class anew for each test but hands every instance the same StandInFixture, so
/// the server is started once for the class.
/// </summary>
public class FleethubClientTests(StandInFixture server) : IClassFixture<StandInFixture>
{
    /// <summary>
    /// A new address for each test instance, so registrations on the shared server never collide.
    /// </summary>
    private readonly string email = $"{Guid.NewGuid():N}@example.org";

    private FleethubClient NewClient() =>
        new(new FleethubClientOptions { Url = server.App.Urls.First(), ClientId = "tests" }, new HttpClient());

    /// <summary>
    /// Registers the account and then logs in with the same password; tests that later change the
    /// password or delete the account start from this state.
    /// </summary>
    private async Task<FleethubClient> SignedIn()
    {
        var client = NewClient();
        var registered = await client.Account.Register(new RegisterRequestDto
            { Email = email, Password = "pw-1", FirstName = "Ann", LastName = "Pilot", OrganizationName = "Org" });
        Assert.Equal(ApiResultStatus.Ok, registered.Status);
        Assert.Equal(ApiResultStatus.Ok, (await client.Authenticate(email, "pw-1".ToSecureString())).Status);
        return client;
    }

    [Fact]
    public async Task LogInKeepsTheTokenAndLogOutDropsIt()
    {
        var client = await SignedIn();
        Assert.Equal(ApiResultStatus.Ok, (await client.CheckAccessAsUser()).Status);
        client.Logout();
        // After Logout, the access check returns Error rather than Unauthorized.
        Assert.Equal(ApiResultStatus.Error, (await client.CheckAccessAsUser()).Status);

        // A failed login must not bring access back, so the check after it still gives Error.
        Assert.NotEqual(ApiResultStatus.Ok, (await client.Authenticate(email, "wrong".ToSecureString())).Status);
        Assert.Equal(ApiResultStatus.Error, (await client.CheckAccessAsUser()).Status);
    }

    [Fact]
    public async Task AccountSelfService()
    {
        var client = await SignedIn();
        // Each step depends on the one before: the new password works only after the change, and
        // the reset sets the password the next login uses.
        Assert.Equal(ApiResultStatus.Ok, (await client.Account.ChangePassword("pw-1".ToSecureString(), "pw-2".ToSecureString())).Status);
        Assert.Equal(ApiResultStatus.Ok, (await client.Authenticate(email, "pw-2".ToSecureString())).Status);
        Assert.Equal(ApiResultStatus.Ok, (await client.Account.RequestConfirmationEmail(email)).Status);
        Assert.Equal(ApiResultStatus.Ok, (await client.Account.ResetPassword(email, "pw-3".ToSecureString())).Status);
        Assert.Equal(ApiResultStatus.Ok, (await client.Authenticate(email, "pw-3".ToSecureString())).Status);
        Assert.Equal(ApiResultStatus.Ok, (await client.Account.Delete(email)).Status);
    }

    [Fact]
    public async Task MissionsAreKeptChangedSummarisedAndDeleted()
    {
        var client = await SignedIn();
        var posted = await client.Mission.Post(new MissionDto { Name = "m1", SerializedMission = "{}" });
        Assert.Equal(ApiResultStatus.Ok, posted.Status);
        var id = posted.Value.Id;
        Assert.Equal("m1", (await client.Mission.Get(id)).Value.Name);
        // Single holds because the account was created for this test and owns only this mission.
        Assert.Single((await client.Mission.GetAll()).Value);

        var put = await client.Mission.Put(id, new MissionDto { Name = "m2", SerializedMission = "{}" });
        // A Put issues a new version id, and the summary must report that latest id for the same
        // mission.
        Assert.NotEqual(posted.Value.VersionId, put.Value.VersionId);
        var summary = Assert.Single((await client.Mission.GetSummary()).Value);
        Assert.Equal((id, put.Value.VersionId), (summary.Id, summary.VersionId));

        Assert.Equal(ApiResultStatus.Ok, (await client.Mission.Delete(id)).Status);
        Assert.Equal(ApiResultStatus.NotFound, (await client.Mission.Get(id)).Status);
    }

    [Fact]
    public async Task LicenceServerRefuses()
    {
        var client = await SignedIn();
        Assert.Equal(ApiResultStatus.Forbidden, (await client.License.Create()).Status);
        Assert.Equal(ApiResultStatus.Forbidden, (await client.License.Activate(new LicenseKeyDto { Key = "k" })).Status);
        Assert.Equal(ApiResultStatus.Forbidden, (await client.License.Activate(new LicenseUAVSerialDto { UAVSerial = "s" })).Status);
    }

    [Fact]
    public async Task ProfileIsSetAndReadAndUserInfoNamesTheUser()
    {
        var client = await SignedIn();
        Assert.Equal(ApiResultStatus.Ok, (await client.Profile.Set(new ProfileDto { JobTitle = "Surveyor" })).Status);
        Assert.Equal("Surveyor", (await client.Profile.Get()).Value.JobTitle);
        var info = (await client.UserInfo.Get()).Value;
        Assert.Equal(email, info.Email);
    }

    [Fact]
    public async Task AircraftIsCreatedActivatedListedAndDeleted()
    {
        var client = await SignedIn();
        var aircraft = new AircraftDto { Name = "uav", SerialNumber = "SN-1" };
        Assert.Equal(ApiResultStatus.Ok, (await client.Aircraft.Create(aircraft)).Status);
        // Activation reads false right after creation and true only after Activate; once the
        // aircraft is deleted, the check answers NotFound instead of false.
        Assert.False((await client.Aircraft.CheckActivation("SN-1")).Value);
        Assert.Equal(ApiResultStatus.Ok, (await client.Aircraft.Activate(aircraft)).Status);
        Assert.True((await client.Aircraft.CheckActivation("SN-1")).Value);
        Assert.Equal("SN-1", Assert.Single((await client.Equipment.Get()).Value.Aircrafts).SerialNumber);
        Assert.Equal(ApiResultStatus.Ok, (await client.Aircraft.Delete(aircraft)).Status);
        Assert.Equal(ApiResultStatus.NotFound, (await client.Aircraft.CheckActivation("SN-1")).Status);
    }

    [Fact]
    public async Task AdminAssignsRole()
    {
        var client = await SignedIn();
        // The freshly registered user assigns the Admin role to its own address and gets Ok.
        var result = await client.Admin.AssignRole(new AssignRoleRequestDto { Email = email, Role = ApplicationRoles.Admin });
        Assert.Equal(ApiResultStatus.Ok, result.Status);
    }
}
