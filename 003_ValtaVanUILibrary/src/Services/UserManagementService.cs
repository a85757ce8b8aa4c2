/*
 * Wraps the account endpoints over IHttpClientHelper. Each method sends one request to a fixed
 * relative path, with a username appended where needed. It then returns the helper's string
 * result, checks the status code, or deserializes the JSON body with Newtonsoft.
 */
using System.Net.Http.Headers;
using System.Text.Json;
using ValtaVan.Models.Authentication;
using ValtaVan.Models.User;
using ValtaVan.UILibrary.Services.Interfaces;
using Newtonsoft.Json;

namespace ValtaVan.UILibrary.Services;

public class UserManagementService : IUserManagementService
{
    private readonly IHttpClientHelper _httpClientHelper;
    private const string CreateUserPath = "api/user/create";
    private const string VerifyLinkPath = "api/user/verify";
    private const string UserUpdateEndpoint = "api/user/update";
    private const string UsernameExistsEndpoint = "api/user/username";
    private const string UsersEndpoint = "api/users";
    private const string DeleteUserEndpoint = "api/user/delete";
    private const string ForgotPasswordEndpoint = "api/user/forgotpassword";

    public UserManagementService(IHttpClientHelper httpClientHelper)
    {
        _httpClientHelper = httpClientHelper;
    }

    public async Task<string> CreateUserAsync(CreateUser user)
    {
        return await _httpClientHelper.PostAsync(user, CreateUserPath);
    }

    public async Task ResendVerificationLink(VerificationRequest request)
    {
        await _httpClientHelper.PostAsync(request, VerifyLinkPath);
    }

    public async Task<bool> UpdateUserAsync()
    {
        var response = await _httpClientHelper.GetAsync(UserUpdateEndpoint);
        // Only an exact 200 counts as success; any other status, including other 2xx codes,
        // returns false.
        return response.StatusCode == System.Net.HttpStatusCode.OK;
    }

    /// <summary>
    /// A success status yields null, while any other status yields the response body as text.
    /// </summary>
    public async Task<string> UsernameExists(string username)
    {
        var response = await _httpClientHelper.GetAsync($"{UsernameExistsEndpoint}/{username}");
        if (!response.IsSuccessStatusCode)
        {
            return await response.Content.ReadAsStringAsync();
        }

        return null;
    }

    public async Task<string> SendPasswordResetLink(ForgotPasswordRequest request)
    {
        return await _httpClientHelper.PostAsync(request, ForgotPasswordEndpoint);
    }

    public async Task<IReadOnlyList<UserResult>> GetUsersAsync()
    {
        var response = await _httpClientHelper.GetJsonAsync(UsersEndpoint);
        
        // A JSON body of null deserializes to null despite the ! operator.
        return JsonConvert.DeserializeObject<IReadOnlyList<UserResult>>(response)!;
    }
     
    public async Task<UserResult> GetUserAsync(string username)
    {
        var response = await _httpClientHelper.GetJsonAsync($"{UsersEndpoint}/{username}");
        
        return JsonConvert.DeserializeObject<UserResult>(response)!;
    }

    public async Task DeleteUserAsync()
    {
        // Deletion is sent as a GET request, and its response is discarded.
        await _httpClientHelper.GetAsync(DeleteUserEndpoint);
    }
}
