// Stand-in for ValtaVan's backend server with the food database it proxies (search, lookup by name, item
// id or UPC, served from foods.json) and its image store (uploads kept in memory, served without sign-in).
using System.Security.Claims;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using ValtaVan.Models.Food;
using ValtaVan.Models.FoodApi;

namespace ValtaVan.Api;

// A food of foods.json: nutrients per one serving unit; each measure's multiplier converts its unit into serving units.
public class FoodEntry
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string? BrandName { get; set; }
    public string? Upc { get; set; }
    public string ServingUnit { get; set; } = "";
    public double ServingQty { get; set; }
    public string? PhotoUrl { get; set; }
    public List<FoodMeasure> Measures { get; set; } = new();
    public Dictionary<NutrientType, double?> Nutrients { get; set; } = new();
}

public static partial class FoodEndpoints
{
    private const int SearchResults = 5;

    [GeneratedRegex("^[A-Za-z0-9._-]{1,100}$")]
    private static partial Regex ImageIdPattern();

    public static void Map(WebApplication app, RouteGroupBuilder api)
    {
        var json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "foods.json"));
        var foods = JsonConvert.DeserializeObject<FoodEntry[]>(json, Http.Settings)!;
        var common = foods.Where(f => f.BrandName == null).ToArray();
        var branded = foods.Where(f => f.BrandName != null).ToArray();

        api.MapPost("search/instant", async (HttpRequest request) =>
        {
            var query = (await request.ReadJsonAsync<TypeAheadRequest>())?.Query?.Trim().ToLowerInvariant() ?? "";
            return Http.Json(new TypeAheadResponse
            {
                Common = Search(common, query, f => f.Name).Select(f => new TypeAheadCommon
                {
                    FoodName = f.Name, ServingUnit = f.ServingUnit, ServingQty = f.ServingQty, PhotoUrl = Photo(f)
                }).ToArray(),
                Branded = Search(branded, query, f => $"{f.BrandName} {f.Name}").Select(f => new TypeAheadBranded
                {
                    FoodName = f.Name, BrandName = f.BrandName, ServingUnit = f.ServingUnit, ServingQty = f.ServingQty,
                    NixItemId = f.Id, PhotoUrl = Photo(f)
                }).ToArray()
            });
        });

        api.MapPost("lookup/common", async (HttpRequest request) =>
        {
            var query = (await request.ReadJsonAsync<TypeAheadRequest>())?.Query?.Trim();
            return Detail(common.FirstOrDefault(f => string.Equals(f.Name, query, StringComparison.OrdinalIgnoreCase)));
        });

        api.MapPost("lookup/branded", async (HttpRequest request) =>
        {
            var query = (await request.ReadJsonAsync<TypeAheadRequest>())?.Query?.Trim();
            return Detail(branded.FirstOrDefault(f => f.Id == query));
        });

        api.MapPost("lookup/upc", async (HttpRequest request) =>
        {
            var query = (await request.ReadJsonAsync<TypeAheadRequest>())?.Query?.Trim();
            return Detail(foods.FirstOrDefault(f => f.Upc != null && f.Upc == query));
        });

        // A picture named after a username or a recipe id, sent as the form field "File" named "<id>.jpg".
        api.MapPost("uploadimage", async (HttpRequest request, ClaimsPrincipal user, Store store) =>
        {
            if (!request.HasFormContentType) return Http.Fail("Send the image as multipart/form-data.");

            var file = (await request.ReadFormAsync()).Files["File"];
            if (file == null || file.Length == 0) return Http.Fail("No image was sent.");

            var id = Path.GetFileNameWithoutExtension(file.FileName);
            if (!ImageIdPattern().IsMatch(id)) return Http.Fail("The image name is not valid.");

            using var stream = new MemoryStream();
            await file.CopyToAsync(stream);
            lock (store)
            {
                if (id != user.Me() && store.Accounts.ContainsKey(id)) return Http.Fail("Only your own profile picture can be changed.");

                store.Images[id] = stream.ToArray();
                return Results.Ok();
            }
        });

        app.MapGet("imageuploads/{id}.jpg", (string id, Store store) =>
        {
            lock (store)
            {
                return store.Images.TryGetValue(id, out var image) ? Results.File(image, "image/jpeg") : Results.NotFound();
            }
        });
    }

    // Matches anywhere in the text, those that start with the query first.
    private static IEnumerable<FoodEntry> Search(IEnumerable<FoodEntry> foods, string query, Func<FoodEntry, string> text)
    {
        if (query.Length == 0)
        {
            return [];
        }

        return foods.Select(f => (food: f, text: text(f).ToLowerInvariant()))
            .Where(f => f.text.Contains(query))
            .OrderBy(f => f.text.StartsWith(query) || f.food.Name.StartsWith(query, StringComparison.OrdinalIgnoreCase) ? 0 : 1)
            .ThenBy(f => f.text.Length)
            .Take(SearchResults)
            .Select(f => f.food);
    }

    private static IResult Detail(FoodEntry? food)
    {
        if (food == null)
        {
            return Results.NotFound();
        }

        return Http.Json(new FoodDetailItem
        {
            Id = food.Id, Name = food.Name, BrandName = food.BrandName, UnitName = food.ServingUnit, UnitAmount = food.ServingQty,
            FoodMeasures = food.Measures, PhotoUrl = Photo(food), NutrientsPerUnitLookUp = food.Nutrients
        });
    }

    // The app draws an <img> for any photo address that is not null.
    private static string? Photo(FoodEntry food)
    {
        return string.IsNullOrEmpty(food.PhotoUrl) ? null : food.PhotoUrl;
    }
}
