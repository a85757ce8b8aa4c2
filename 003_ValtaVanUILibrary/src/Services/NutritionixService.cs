/*
 * Client for the server's food lookup and instant search endpoints, all reached by POST through
 * IHttpClientHelper. The three lookup methods put their input, a name, item id or UPC, into the
 * Query of a TypeAheadRequest and post it to their endpoint. Each one converts the returned
 * FoodDetailItem into a FoodViewItem. SearchAsync forwards a caller-built request and returns the
 * raw TypeAheadResponse.
 */
using System.Threading.Tasks;
using ValtaVan.Models.Food;
using ValtaVan.Models.FoodApi;
using ValtaVan.UILibrary.Models;
using ValtaVan.UILibrary.Services.Interfaces;

namespace ValtaVan.UILibrary.Services
{
    public class NutritionixService : INutritionixService
    {
        private readonly IHttpClientHelper _httpClientHelper;
        private const string SearchEndPoint = "api/search/instant";
        private const string LookupCommonEndpoint = "api/lookup/common";
        private const string LookupBrandedEndpoint = "api/lookup/branded";
        private const string LookupUPCEndpoint = "api/lookup/upc";

        public NutritionixService(IHttpClientHelper httpClientHelper)
        {
            _httpClientHelper = httpClientHelper;
        }

        public async Task<FoodViewItem> GetCommonAsync(string name)
        {
            var request = new TypeAheadRequest { Query = name };
            var response = await _httpClientHelper.PostAsync<TypeAheadRequest, FoodDetailItem>(request, LookupCommonEndpoint);
            // PostAsync yields null for any non-success status, and that null is passed on instead
            // of calling FoodViewItem.Create.
            if (response == null)
            {
                return null;
            }
            return FoodViewItem.Create(response);
        }

        public async Task<FoodViewItem> GetBrandedAsync(string nixItemId)
        {
            // The branded item id travels in the same Query field that the common lookup uses for
            // a name.
            var request = new TypeAheadRequest { Query = nixItemId };
            var response = await _httpClientHelper.PostAsync<TypeAheadRequest, FoodDetailItem>(request, LookupBrandedEndpoint);
            if (response == null)
            {
                return null;
            }
            return FoodViewItem.Create(response);
        }

        public async Task<FoodViewItem> GetByUPCAsync(string upc)
        {
            // The UPC also travels as Query; only the endpoint differs from the other lookups.
            var request = new TypeAheadRequest { Query = upc };
            var response = await _httpClientHelper.PostAsync<TypeAheadRequest, FoodDetailItem>(request, LookupUPCEndpoint);
            if (response == null)
            {
                return null;
            }
            return FoodViewItem.Create(response);
        }

        public Task<TypeAheadResponse> SearchAsync(TypeAheadRequest request)
        {
            // Returns the helper's task directly with no null check, so a failed search completes
            // with a null response.
            return _httpClientHelper.PostAsync<TypeAheadRequest, TypeAheadResponse>(request, SearchEndPoint);
        }
    }
}
