/*
 * Builds the absolute endpoint URLs for the client from one base address. EndpointUrlsBase
 * normalizes the base for each object. EndpointUrls holds its own URLs and also creates the
 * license, account and admin groups. Each group normalizes the same raw base again and appends its
 * fixed paths. All URLs are computed in the constructors.
 */
namespace MivoNix.Api.Client
{
    public abstract class EndpointUrlsBase
    {
        protected readonly string baseUrl;

        /// <summary>
        /// Trims trailing forward slashes first, then trailing backslashes. B/ and B\/ both become
        /// B. B/\ becomes B/, because the backslash hides the slash from the first trim. A null
        /// base throws from TrimEnd.
        /// </summary>
        public EndpointUrlsBase(string baseUrl)
            => this.baseUrl = baseUrl.TrimEnd('/').TrimEnd('\\');
    }

    public class EndpointUrls : EndpointUrlsBase
    {
        public LicenseEndpoints License;
        public AccountEndpoints Account;
        public AdminEndpointUrls Admin;

        public string BaseUrl => baseUrl;

        public EndpointUrls(string baseUrl) : base(baseUrl)
        {
            this.License = new LicenseEndpoints(baseUrl);
            this.Account = new AccountEndpoints(baseUrl);
            this.Admin = new AdminEndpointUrls(baseUrl);

            // The mission URL keeps a trailing slash so request code can append an id directly,
            // giving B/api/mission/42 for id 42.
            this.Mission = this.baseUrl + "/api/mission/";
            this.MissionsSummary = this.baseUrl + "/api/mission/summary";
            this.Token = this.baseUrl + "/connect/token";
            this.UserInfo = this.baseUrl + "/api/userinfo";
            this.Profile = this.baseUrl + "/api/profile";
        }

        public string Mission { get; }
        public string MissionsSummary { get; }
        public string Token { get; }
        public string UserInfo { get; }
        public string Profile { get; }
    }

    public class LicenseEndpoints : EndpointUrlsBase
    {
        public LicenseEndpoints(string baseUrl) : base(baseUrl)
        {
            this.Create = this.baseUrl + "/api/license/create";
            this.ActivateKey = this.baseUrl + "/api/license/activate/key";
            this.ActivateUAVSerial = this.baseUrl + "/api/license/activate/uavserial";
        }

        public string Create { get; }
        public string ActivateKey { get;  }
        public string ActivateUAVSerial { get; }
    }

    public class AccountEndpoints : EndpointUrlsBase
    {
        public AccountEndpoints(string baseUrl) : base (baseUrl)
        {
            this.Register = this.baseUrl + "/connect/account/register";
            this.Delete = this.baseUrl + "/connect/account/delete";
            this.ResetPassword = this.baseUrl + "/connect/account/resetpassword";
            this.ChangePassword = this.baseUrl + "/connect/account/changepassword";
            this.RequestConfirmationEmail = this.baseUrl + "/connect/account/requestconfirmationemail";
        }

        public string Register { get; }
        public string Delete { get; }
        public string ResetPassword { get; }
        public string ChangePassword { get; }
        /// <summary>
        /// Unlike its siblings, this URL has a public setter, so it can be changed after
        /// construction.
        /// </summary>
        public string RequestConfirmationEmail { get; set; }
    }

    public class AdminEndpointUrls : EndpointUrlsBase
    {
        public AdminEndpointUrls(string baseUrl) : base(baseUrl)
        {
            this.AssignRole = this.baseUrl + "/admin/roles/assign";
        }

        public string AssignRole { get; }
    }
}
