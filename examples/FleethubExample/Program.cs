// Example: runs each job of the Fleethub client (002) once against the server at the URL given on the command line.
using System.Text.Json;
using MivoNix.Api.Client;
using MivoNix.Api.Client.Utilities;
using MivoNix.Api.Model;
using MivoNix.Api.Model.Common;
using MivoNix.Api.Model.Requests;

// Needs the server URL; otherwise exits with code 1.
if (args.Length < 1) { Console.Error.WriteLine("usage: FleethubExample <server url>"); return 1; }
var client = new FleethubClient(new FleethubClientOptions { Url = args[0], ClientId = "example" }, new HttpClient());
// TickCount64 makes the address differ between runs, so each run registers a new one.
var email = $"pilot{Environment.TickCount64}@example.org";
const string password = "secret-1";

// Prints the job, the status, the value as JSON when one is given, and the non-null errors.
// TrimEnd drops the trailing spaces when nothing follows the status.
void Show(string job, ApiResultBase r, object? value = null) => Console.WriteLine(
    $"{job}: {r.Status} {(value is null ? "" : JsonSerializer.Serialize(value))} {string.Join(" ", r.Errors.Where(e => e != null))}".TrimEnd());

Show("register", await client.Account.Register(new RegisterRequestDto { Email = email, Password = password,
    FirstName = "Ann", LastName = "Pilot", OrganizationName = "Example Ltd", Country = "DE", PostalCode = "10115", Industry = "Survey" }));
// Logs in with the address and password just registered, passing the password as a SecureString.
var login = await client.Authenticate(email, password.ToSecureString());
Show("log in", login, login.Value);
var access = await client.CheckAccessAsUser();
Show("check access", access, access.Value);
Show("profile set", await client.Profile.Set(new ProfileDto { FirstName = "Ann", LastName = "Pilot", JobTitle = "Pilot" }));
var profile = await client.Profile.Get();
Show("profile get", profile, profile.Value);
var info = await client.UserInfo.Get();
Show("user info", info, info.Value);

var posted = await client.Mission.Post(new MissionDto { Name = "Field 7", SerializedMission = "{}", LastEdit = DateTime.UtcNow });
Show("mission post", posted, posted.Value);
// If the post returned no value, the id is empty, and get, put and delete below are sent with it.
var id = posted.Value?.Id ?? "";
var got = await client.Mission.Get(id);
Show("mission get", got, got.Value);
var all = await client.Mission.GetAll();
Show("mission get all", all, all.Value);
// Renames the posted mission under the same id.
var put = await client.Mission.Put(id, new MissionDto { Name = "Field 7b", SerializedMission = "{}", LastEdit = DateTime.UtcNow });
Show("mission put", put, put.Value);
var summary = await client.Mission.GetSummary();
Show("mission summary", summary, summary.Value);
Show("mission delete", await client.Mission.Delete(id));

// The same AircraftDto goes to create, activate and delete. Its serial is the one checked and used
// for the licence activation by UAV serial below.
var aircraft = new AircraftDto { Name = "UAV 1", SerialNumber = "SN-0001" };
Show("aircraft create", await client.Aircraft.Create(aircraft));
Show("aircraft activate", await client.Aircraft.Activate(aircraft));
var active = await client.Aircraft.CheckActivation("SN-0001");
Show("aircraft check activation", active, active.Value);
var equipment = await client.Equipment.Get();
Show("equipment", equipment, equipment.Value);
Show("aircraft delete", await client.Aircraft.Delete(aircraft));

// Gives the account just registered the Internal role.
Show("assign role", await client.Admin.AssignRole(new AssignRoleRequestDto { Email = email, Role = ApplicationRoles.Internal }));
var licence = await client.License.Create();
Show("licence create", licence, licence.Value);
Show("licence activate (key)", await client.License.Activate(new LicenseKeyDto { Key = "KEY" }));
Show("licence activate (UAV serial)", await client.License.Activate(new LicenseUAVSerialDto { UAVSerial = "SN-0001" }));

// After this call the password constant no longer matches the account.
Show("change password", await client.Account.ChangePassword(password.ToSecureString(), "secret-2".ToSecureString()));
Show("request confirmation e-mail", await client.Account.RequestConfirmationEmail(email));
// The last access check runs after Logout, so it shows the result once logged out.
client.Logout();
Show("check access after log out", await client.CheckAccessAsUser());
return 0;
