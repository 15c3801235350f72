/*
 * Wraps the account endpoints of the service. Each AccountRequest method gets the HttpClient
 * through the delegate held by BaseRequest and takes its URL from EndpointUrls.Account. It then
 * posts a JSON body and turns the response into an ApiResult. No method throws for a failed call:
 * any exception raised while building or sending the request is caught and returned as an error
 * result. That result carries the exception message and, if present, its inner message.
 * IAccountRequest at the end lists the same five operations, so callers can depend on the
 * abstraction.
 */
using MivoNix.Api.Client.Utilities;
using MivoNix.Api.Model;
using MivoNix.Api.Model.Common;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security;
using System.Threading.Tasks;

namespace MivoNix.Api.Client.Requests
{
    public class AccountRequest : BaseRequest, Abstractions.Requests.IAccountRequest
    {
        public AccountRequest(
            Func<HttpClient> getHttpClient,
            EndpointUrls endpointUrls) : base(getHttpClient, endpointUrls)
        { }

        public async Task<ApiResult> Register(RegisterRequestDto registerRequestDto)
        {
            try
            {
                // The client is requested at call time rather than stored. A client replaced on
                // the owner after construction, or a bearer header set on it later, is therefore
                // used by the next call.
                var httpClient = this.getHttpClient();
                var url = this.endpointUrls.Account.Register;

                return ApiResult.FromHttpResponse(
                    await httpClient.PostAsJsonAsync(url, registerRequestDto));
            }
            catch (Exception ex)
            {
                return ApiResult.Error(ex.Message, ex.InnerException?.Message);
            }
        }

        public async Task<ApiResult> Delete(string email)
        {
            try
            {
                var httpClient = this.getHttpClient();
                var url = this.endpointUrls.Account.Delete;

                // PostAsJsonAsync serializes the bare email string as a JSON string literal, so
                // the body is the quoted address rather than an object with a field.
                return ApiResult.FromHttpResponse(
                    await httpClient.PostAsJsonAsync(url, email));
            }
            catch (Exception ex)
            {
                return ApiResult.Error(ex.Message, ex.InnerException?.Message);
            }
        }

        public async Task<ApiResult> ResetPassword(string username, SecureString newPassword)
        {
            try
            {
                var httpClient = this.getHttpClient();
                var url = this.endpointUrls.Account.ResetPassword;

                // The username argument is sent in the Email field. The SecureString is copied
                // into a plain string only when the DTO is built for serialization.
                return ApiResult.FromHttpResponse(
                    await httpClient.PostAsJsonAsync(url,
                        new ResetPasswordRequestDto()
                        {
                            Email = username,
                            NewPassword = newPassword.SecureStringToString(),
                        }
                    ));
            }
            catch (Exception ex)
            {
                return ApiResult.Error(ex.Message, ex.InnerException?.Message);
            }
        }

        public async Task<ApiResult> ChangePassword(SecureString currentPassword, SecureString newPassword)
        {
            try
            {
                var httpClient = this.getHttpClient();
                var url = this.endpointUrls.Account.ChangePassword;

                // Both passwords are converted inside the try block, so an exception from the
                // conversion comes back as an error result instead of escaping the method.
                return ApiResult.FromHttpResponse(
                    await httpClient.PostAsJsonAsync(url,
                        new ChangePasswordRequestDto()
                        {
                            CurrentPassword = currentPassword.SecureStringToString(),
                            NewPassword = newPassword.SecureStringToString(),
                        }
                    ));
            }
            catch (Exception ex)
            {
                return ApiResult.Error(ex.Message, ex.InnerException?.Message);
            }
        }

        public async Task<ApiResult> RequestConfirmationEmail(string email)
        {
            try
            {
                var httpClient = this.getHttpClient();
                var url = this.endpointUrls.Account.RequestConfirmationEmail;

                return ApiResult.FromHttpResponse(
                    await httpClient.PostAsJsonAsync(url, email));
            }
            catch (Exception ex)
            {
                return ApiResult.Error(ex.Message, ex.InnerException?.Message);
            }
        }
    }
}

namespace MivoNix.Api.Client.Abstractions.Requests
{
    public interface IAccountRequest
    {
        Task<ApiResult> Register(RegisterRequestDto registerRequestDto);
        Task<ApiResult> Delete(string email);
        Task<ApiResult> ResetPassword(string username, SecureString newPassword);
        Task<ApiResult> ChangePassword(SecureString currentPassword, SecureString newPassword);
        Task<ApiResult> RequestConfirmationEmail(string email);
    }
}
