// Stand-in for the Fleethub (MivoNix) server of 002, everything kept in memory. /connect/token is a plain
// sign-in stand-in: a bearer token for a user registered here with that password, refused otherwise.
// Registering needs no token; every other endpoint answers 401 without one. The licence endpoints stand
// for a licence server and always refuse (403).
using System.Security.Cryptography;
using Microsoft.AspNetCore.Mvc;
using MivoNix.Api.Model;
using MivoNix.Api.Model.Common;

namespace StandInServer;

public static class FleethubStandIn
{
    private class Account(RegisterRequestDto data)
    {
        public RegisterRequestDto Data = data;
        public ProfileDto Profile = new() { FirstName = data.FirstName, LastName = data.LastName, CompanyName = data.OrganizationName,
            Country = data.Country, PostalCode = data.PostalCode, Industry = data.Industry, FieldOfApplication = data.FieldOfApplication };
        public ApplicationRoles Role;
        public Dictionary<string, MissionDto> Missions = new();
        public Dictionary<string, (AircraftDto Aircraft, bool Active)> Aircraft = new();
    }

    public static void Map(WebApplication app)
    {
        var accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        var tokens = new Dictionary<string, Account>();
        var gate = new SemaphoreSlim(1);
        var open = app.MapGroup("").AddEndpointFilter(async (ctx, next) =>
        {
            await gate.WaitAsync();
            try { return await next(ctx); } finally { gate.Release(); }
        });
        var user = open.MapGroup("").AddEndpointFilter(async (ctx, next) =>
        {
            var header = ctx.HttpContext.Request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ") || !tokens.TryGetValue(header[7..], out var a))
                return Results.Unauthorized();
            ctx.HttpContext.Items[typeof(Account)] = a;
            return await next(ctx);
        });
        Account Me(HttpContext c) => (Account)c.Items[typeof(Account)]!;

        open.MapPost("/connect/token", async (HttpRequest req) =>
        {
            var form = await req.ReadFormAsync();
            if (form["grant_type"] != "password" || !accounts.TryGetValue(form["username"].ToString(), out var a)
                || a.Data.Password != form["password"])
                return Results.BadRequest(new { error = "invalid_grant" });
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            tokens[token] = a;
            return Results.Json(new { token_type = "Bearer", access_token = token, expires_in = 3600 });
        });
        open.MapPost("/connect/account/register", (RegisterRequestDto dto) =>
        {
            if (string.IsNullOrEmpty(dto.Email) || string.IsNullOrEmpty(dto.Password)) return Results.BadRequest();
            if (!accounts.TryAdd(dto.Email, new Account(dto))) return Results.Conflict();
            return Results.Ok();
        });

        user.MapPost("/connect/account/delete", ([FromBody] string email) =>
        {
            if (!accounts.Remove(email, out var a)) return Results.NotFound();
            foreach (var t in tokens.Where(kv => kv.Value == a).Select(kv => kv.Key).ToList()) tokens.Remove(t);
            return Results.Ok();
        });
        user.MapPost("/connect/account/resetpassword", (ResetPasswordRequestDto dto) =>
        {
            if (!accounts.TryGetValue(dto.Email ?? "", out var a)) return Results.NotFound();
            a.Data.Password = dto.NewPassword;
            return Results.Ok();
        });
        user.MapPost("/connect/account/changepassword", (ChangePasswordRequestDto dto, HttpContext c) =>
        {
            var a = Me(c);
            if (a.Data.Password != dto.CurrentPassword || string.IsNullOrEmpty(dto.NewPassword)) return Results.BadRequest();
            a.Data.Password = dto.NewPassword;
            return Results.Ok();
        });
        user.MapPost("/connect/account/requestconfirmationemail", ([FromBody] string email) =>
            accounts.ContainsKey(email) ? Results.Ok() : Results.NotFound());

        user.MapGet("/api/sample_protected/", (HttpContext c) => Results.Text($"Signed in as {Me(c).Data.Email}"));
        user.MapGet("/api/userinfo", (HttpContext c) => new UserInfoDto
            { Email = Me(c).Data.Email, FirstName = Me(c).Profile.FirstName, LastName = Me(c).Profile.LastName, IsProUser = false });
        user.MapGet("/api/profile", (HttpContext c) => Me(c).Profile);
        user.MapPost("/api/profile", (ProfileDto p, HttpContext c) => { Me(c).Profile = p; return Results.Ok(); });

        user.MapGet("/api/mission/", (HttpContext c) => Me(c).Missions.Values.ToList());
        user.MapGet("/api/mission/summary", (HttpContext c) =>
            Me(c).Missions.Values.Select(m => new MissionMetaData { Id = m.Id, VersionId = m.VersionId }).ToList());
        user.MapGet("/api/mission/{id}", (string id, HttpContext c) =>
            Me(c).Missions.TryGetValue(id, out var m) ? Results.Ok(m) : Results.NotFound());
        user.MapPost("/api/mission/", (MissionDto m, HttpContext c) =>
        {
            m.Id ??= Guid.NewGuid().ToString("N");
            m.VersionId = Guid.NewGuid();
            return Me(c).Missions.TryAdd(m.Id, m) ? Results.Ok(m) : Results.Conflict();
        });
        user.MapPut("/api/mission/{id}", (string id, MissionDto m, HttpContext c) =>
        {
            if (!Me(c).Missions.ContainsKey(id)) return Results.NotFound();
            m.Id = id;
            m.VersionId = Guid.NewGuid();
            Me(c).Missions[id] = m;
            return Results.Ok(m);
        });
        user.MapDelete("/api/mission/{id}", (string id, HttpContext c) =>
            Me(c).Missions.Remove(id) ? Results.Ok() : Results.NotFound());

        user.MapPost("/api/aircraft/create", (AircraftDto a, HttpContext c) =>
        {
            if (string.IsNullOrEmpty(a.SerialNumber)) return Results.BadRequest();
            return Me(c).Aircraft.TryAdd(a.SerialNumber, (a, false)) ? Results.Ok() : Results.Conflict();
        });
        user.MapPost("/api/aircraft/activate", (AircraftDto a, HttpContext c) =>
        {
            if (!Me(c).Aircraft.TryGetValue(a.SerialNumber ?? "", out var known)) return Results.NotFound();
            Me(c).Aircraft[a.SerialNumber!] = (known.Aircraft, true);
            return Results.Ok();
        });
        user.MapGet("/api/aircraft/check_activation/{serial}", (string serial, HttpContext c) =>
            Me(c).Aircraft.TryGetValue(serial, out var known) ? Results.Ok(known.Active) : Results.NotFound());
        user.MapPost("/api/aircraft/delete", (AircraftDto a, HttpContext c) =>
            Me(c).Aircraft.Remove(a.SerialNumber ?? "") ? Results.Ok() : Results.NotFound());
        user.MapGet("/api/equipment", (HttpContext c) => new EquipmentDto
            { Aircrafts = Me(c).Aircraft.Values.Select(x => x.Aircraft).ToList(), Software = new() });

        user.MapPost("/admin/roles/assign", (AssignRoleRequestDto r) =>
        {
            if (!accounts.TryGetValue(r.Email ?? "", out var a)) return Results.NotFound();
            a.Role = r.Role ?? ApplicationRoles.User;
            return Results.Ok();
        });

        user.MapGet("/api/license/create", () => Results.StatusCode(403));
        user.MapPost("/api/license/activate/key", () => Results.StatusCode(403));
        user.MapPost("/api/license/activate/uavserial", () => Results.StatusCode(403));
    }
}
