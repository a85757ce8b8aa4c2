// Stand-in for ValtaVan's backend server, together with the sign-in service, the food database, the
// image store and the GetStream feed service it relies on. Everything is kept in memory while it runs.
using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using ValtaVan.Api;

var builder = WebApplication.CreateBuilder(args);
var tokens = new TokenIssuer(builder.Configuration);

builder.Services.AddSingleton<Store>();
builder.Services.AddDataProtection().UseEphemeralDataProtectionProvider();
builder.Services.AddSingleton(tokens);
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
    .AddJwtBearer(options =>
    {
        options.MapInboundClaims = false;
        options.TokenValidationParameters = new TokenValidationParameters
        {
            ValidateIssuer = false,
            ValidateAudience = false,
            IssuerSigningKey = tokens.SigningKey,
            NameClaimType = "username",
        };
        options.Events = new JwtBearerEvents
        {
            // A token outlives a deleted account; such a token no longer counts.
            OnTokenValidated = context =>
            {
                var store = context.HttpContext.RequestServices.GetRequiredService<Store>();
                if (!store.IsActive(context.Principal?.FindFirst("username")?.Value))
                {
                    context.Fail("The account no longer exists.");
                }

                return Task.CompletedTask;
            }
        };
    });
builder.Services.AddAuthorization();
builder.Services.AddSingleton<FeedService>();
builder.Services.AddSingleton<FayeHub>();
// The app's page calls the feed service from its own origin; only pages on this machine may.
builder.Services.AddCors(options => options.AddPolicy(FeedService.CorsPolicy, policy => policy
    .SetIsOriginAllowed(origin => Uri.TryCreate(origin, UriKind.Absolute, out var uri) && uri.IsLoopback)
    .AllowAnyHeader().AllowAnyMethod().AllowCredentials()));

var app = builder.Build();
app.UseCors();
app.UseAuthentication();
app.UseAuthorization();

var api = app.MapGroup("api").RequireAuthorization();
IdentityEndpoints.Map(app, api);
SyncEndpoints.Map(api, app.Configuration);
SocialEndpoints.Map(api);
FoodEndpoints.Map(app, api);
FeedEndpoints.Map(app);
FayeEndpoints.Map(app);
app.Services.GetRequiredService<FayeHub>();

app.Run();

namespace ValtaVan.Api
{
    // Requests and responses in the app's JSON: Newtonsoft, camelCase, enums as numbers.
    public static class Http
    {
        public static readonly JsonSerializerSettings Settings = new()
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        public static async Task<T?> ReadJsonAsync<T>(this HttpRequest request) where T : class
        {
            using var reader = new StreamReader(request.Body, Encoding.UTF8);
            var json = await reader.ReadToEndAsync();
            try
            {
                return JsonConvert.DeserializeObject<T>(json, Settings);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        // Serialized at once, so it can be called while the store is locked.
        public static IResult Json(object? value, int statusCode = StatusCodes.Status200OK)
        {
            return Results.Text(JsonConvert.SerializeObject(value, Settings), "application/json", Encoding.UTF8, statusCode);
        }

        // The app shows the text of a 400 to the user.
        public static IResult Fail(string message)
        {
            return Results.Text(message, "text/plain", Encoding.UTF8, StatusCodes.Status400BadRequest);
        }

        public static IResult Page(string title, string body, int statusCode = StatusCodes.Status200OK)
        {
            var html = $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{title}</title></head><body><h1>{title}</h1>{body}</body></html>";
            return Results.Text(html, "text/html", Encoding.UTF8, statusCode);
        }

        public static T Clone<T>(T value)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value, Settings), Settings)!;
        }

        public static string Me(this ClaimsPrincipal user)
        {
            return user.FindFirst("username")!.Value;
        }
    }
}
