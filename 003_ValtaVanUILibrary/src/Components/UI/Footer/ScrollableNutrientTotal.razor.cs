/*
 * Shows nutrient totals against goals in three groups (macros, other nutrients, micronutrients)
 * that a JavaScript module scrolls between. The container stays hidden until goals are loaded.
 * After the first render, the JS module is set up on the four generated ids, scrolled to the
 * starting group and given a .NET reference for scroll callbacks; then the goals are fetched and
 * the component rerenders. Goals are later replaced from NewGoalsEvent or refetched on
 * NewTimestampUpdateEvent, and DisposeAsync undoes the subscriptions and the JS setup.
 */
using Blazored.LocalStorage;
using ValtaVan.Models.FoodApi;
using ValtaVan.Models.Logging;
using ValtaVan.UILibrary.Adapters;
using ValtaVan.UILibrary.Authentication;
using ValtaVan.UILibrary.Extensions;
using ValtaVan.UILibrary.Models;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace ValtaVan.UILibrary.Components.UI.Footer
{
    public partial class ScrollableNutrientTotal : ComponentBase, IAsyncDisposable
    {
        private const string CssScope = "b-tx3khhvwv5";

        [CascadingParameter]
        private Task<AuthenticationState> AuthenticationState { get; set; }

        [Parameter]
        public IDictionary<NutrientType, double?> NutrientLookup { get; set; }
        [Parameter]
        public EventCallback<NutritionHeaderPositionType> OnNutritonPositionChange { get; set; }
        [Parameter]
        public string Username { get; set; }
        [Parameter]
        public NutritionHeaderPositionType Position { get; set; }
        [Inject]
        private IJSRuntime _jsRuntime { get; set; }
        [Inject]
        private IDaySelectionService _daySelectionService { get; set; }
        [Inject]
        private ILogGoalService _logGoalService { get; set; }
        [Inject]
        private IEventAggregator _eventAggregator { get; set; }

        private DotNetObjectReference<ScrollableNutrientTotal> _jsRef;
        private IJSObjectReference _scrollNutrientModule;
        private LogGoals _logGoals;

        /// <summary>
        /// Each instance gets fresh ids, so copies on one page do not collide; the same ids are
        /// written into the markup and passed to the JS module.
        /// </summary>
        private string _parentId = RandomStringGenerator.Create();
        private string _macrosId = RandomStringGenerator.Create();
        private string _othersId = RandomStringGenerator.Create();
        private string _microsId = RandomStringGenerator.Create();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", _parentId);
            builder.AddAttribute(2, "class", "container");
            // The container is hidden until _logGoals is loaded, so placeholder goals of 0 are
            // never seen; visibility:hidden still keeps the layout box, unlike display:none.
            builder.AddAttribute(3, "style", _logGoals == null ? "visibility: hidden;" : "");
            builder.AddAttribute(4, CssScope);

            AddNutrientGroup(builder, 5, _macrosId, "margin: 0 15px;",
                ("calories", "Calories", NutrientType.Calories),
                ("fat", "Fat", NutrientType.Fat),
                ("carbs", "Carbs", NutrientType.Carbohydrates),
                ("protein", "Protein", NutrientType.Protein));

            builder.AddMarkupContent(6, " ");

            AddNutrientGroup(builder, 7, _othersId, "margin: 0 15px;",
                ("sodium", "Sodium", NutrientType.Sodium),
                ("cholesterol", "Chol.", NutrientType.Cholesterol),
                ("sugars", "A. Sugars", NutrientType.AddedSugars),
                ("fiber", "Fiber", NutrientType.Fiber));

            builder.AddMarkupContent(8, " ");

            AddNutrientGroup(builder, 9, _microsId, "margin-left: 15px;",
                ("calcium", "Calcium", NutrientType.Calcium),
                ("vitamind", "Vit. D", NutrientType.VitaminD),
                ("potassium", "Potass.", NutrientType.Potassium),
                ("iron", "Iron", NutrientType.Iron));

            builder.CloseElement();
        }

        /// <summary>
        /// Each group is wrapped in a region, so sequence numbers restart at 0 inside it and the
        /// three calls can share the same 0–14 numbering without confusing render diffing.
        /// </summary>
        private void AddNutrientGroup(RenderTreeBuilder builder, int sequence, string id, string style, params (string Color, string Label, NutrientType Type)[] sections)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", id);
            builder.AddAttribute(2, "class", "nutrient-total");
            builder.AddAttribute(3, "style", style);
            builder.AddAttribute(4, CssScope);

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "macro-display");
            builder.AddAttribute(7, CssScope);

            for (int i = 0; i < sections.Length; i++)
            {
                if (i > 0)
                {
                    builder.AddMarkupContent(8, " ");
                }

                var section = sections[i];

                builder.OpenComponent<NutrientTotalSection>(9);
                builder.AddAttribute(10, "Color", section.Color);
                builder.AddAttribute(11, "Label", section.Label);
                builder.AddAttribute(12, "NutrientType", section.Type);
                // Until goals are loaded, every section gets a goal of 0.
                builder.AddAttribute(13, "Goal", _logGoals?.LookUp[section.Type] ?? 0d);
                builder.AddAttribute(14, "NutrientLookup", NutrientLookup);
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.CloseRegion();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // This runs only on the first render, because the elements with these ids exist in
                // the DOM only after that render.
                _scrollNutrientModule = await JSAdapter.CreateNutrientScrollModule(_jsRuntime, _parentId, _macrosId, _othersId, _microsId);

                // The header starts on the group matching Position; for example, Other scrolls to
                // the _othersId group.
                await JSAdapter.ScrollNutritionHeaderInitial(_scrollNutrientModule, GetPositionElementId(Position));

                // The scroll handler receives this reference so it can call OnNutritionScrolling;
                // the reference is disposed in DisposeAsync.
                _jsRef = DotNetObjectReference.Create(this);
                await JSAdapter.SetupNutritionScrollHandler(_scrollNutrientModule, _jsRef);

                var authState = await AuthenticationState;

                var user = authState.User.Claims.ToUser();

                // The second argument is true when the signed-in user's name from the claims
                // differs from Username, that is, when someone else's log is being viewed.
                _logGoals = await _logGoalService.GetLogGoals(Username, user.Username != Username);

                // This call is needed because finishing OnAfterRenderAsync does not rerender by
                // itself; the new render drops the hidden style and passes the real goals.
                StateHasChanged();
            }
        }

        protected override void OnInitialized()
        {
            // Each subscription here has a matching Unsubscribe in DisposeAsync; without it the
            // aggregator would keep calling this component after it is gone.
            _eventAggregator.Subscribe<NewGoalsEvent>(OnNewGoals);

            _eventAggregator.Subscribe<NewTimestampUpdateEvent>(OnTimestampUpdate);
        }

        [JSInvokable]
        public virtual async Task OnNutritionScrolling(string position)
        {
            // The string must match an enum member name; for example, "Other" becomes
            // NutritionHeaderPositionType.Other. Enum.Parse throws ArgumentException for any other
            // text.
            var enumPosition = (NutritionHeaderPositionType)Enum.Parse(typeof(NutritionHeaderPositionType), position);

            // The position is stored on the injected day selection service before the parent is
            // told through OnNutritonPositionChange.
            _daySelectionService.PlanHeaderPosition = enumPosition;

            await OnNutritonPositionChange.InvokeAsync(enumPosition);
        }

        public async ValueTask DisposeAsync()
        {
            _eventAggregator.Unsubscribe<NewGoalsEvent>(OnNewGoals);

            _eventAggregator.Unsubscribe<NewTimestampUpdateEvent>(OnTimestampUpdate);

            // The null check covers disposal that happens before the first render created the
            // module; the handler is torn down through the module before the module itself is
            // released.
            if (_scrollNutrientModule is not null)
            {
                await JSAdapter.DisposeNutritionScrollHandler(_scrollNutrientModule);
                await _scrollNutrientModule.DisposeAsync();
                _scrollNutrientModule = null;
            }

            // The reference is released after the JS cleanup, so the handler is removed before the
            // object it calls into goes away.
            _jsRef?.Dispose();
            _jsRef = null;
        }

        private async Task OnTimestampUpdate(NewTimestampUpdateEvent args)
        {
            // This marker records which step (1 to 4) was reached; a NullReferenceException is
            // rethrown as an Exception whose message carries that step.
            int lineNumber = 1;
            try
            {
                // The goal cache is cleared first, so the GetLogGoals call below runs after the
                // clear.
                _logGoalService.DeleteLogGoalsCache();

                lineNumber = 2;
                var authState = await AuthenticationState;

                var user = authState.User.Claims.ToUser();

                lineNumber = 3;
                _logGoals = await _logGoalService.GetLogGoals(Username, user.Username != Username);

                lineNumber = 4;
                StateHasChanged();
            }
            catch (NullReferenceException)
            {
                throw new Exception($"happened at {lineNumber}");
            }
        }

        private void OnNewGoals(NewGoalsEvent args)
        {
            _logGoals = args.LogGoals;

            StateHasChanged();
        }

        private string GetValueDisplayText(NutrientType nutrientType)
        {
            // A value the lookup returns as null is shown as 0, followed by a space and the unit
            // from GetUnitOfMeasure.
            return $"{NutrientLookup.GetValue(nutrientType) ?? 0} {NutrientLookup.GetUnitOfMeasure(nutrientType)}";
        }

        private string GetPositionElementId(NutritionHeaderPositionType type)
        {
            // Macro and Other map to their own groups; every other value falls back to the
            // micronutrient group.
            if (type == NutritionHeaderPositionType.Macro)
            {
                return _macrosId;
            }
            else if(type == NutritionHeaderPositionType.Other)
            {
                return _othersId;
            }

            return _microsId;
        }
    }
}
