/*
 * Blazor page for viewing and editing one day's food log, built in code with RenderTreeBuilder. A
 * week strip, arrows and a calendar pick the day, and each meal is shown with its foods, recipes
 * and nutrient totals; a menu opens grocery list generation, template saving and imports. On
 * initialization it works out whose log to show, either from the logger service or from the
 * signed-in user, and turns on read-only mode when that is someone else. It then loads the
 * selected day and, for the user's own log, the day before. Edits change the in-memory _plan,
 * re-read its nutrient lookup and save the whole day through SaveDayLogInfo. Sub-pages are pushed
 * on the page stack with callbacks back into this class, and a timestamp-update subscription
 * reloads the day until Dispose.
 */
using ValtaVan.Models.FoodApi;
using ValtaVan.Models.Logging;
using ValtaVan.Models.Extensions;
using ValtaVan.UILibrary.Components.Groceries;
using ValtaVan.UILibrary.Components.Profile;
using ValtaVan.UILibrary.Components.Profile.Food;
using ValtaVan.UILibrary.Components.Profile.Plan;
using ValtaVan.UILibrary.Components.Profile.Recipe;
using ValtaVan.UILibrary.Components.UI;
using ValtaVan.UILibrary.Components.UI.Footer;
using ValtaVan.UILibrary.Components.MainLayout;
using ValtaVan.UILibrary.Services;
using ValtaVan.UILibrary.Services.Interfaces;
using ValtaVan.UILibrary.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Newtonsoft.Json;
using ValtaVan.UILibrary.Models;
using System.Net.Http.Json;
using ValtaVan.UILibrary.Adapters;
using ValtaVan.UILibrary.Authentication;
using ValtaVan.Models.Recipe;
using ValtaVan.UILibrary.Components.UI.Dropdown;

namespace ValtaVan.UILibrary.Components.LogFood
{
    /// <summary>
    /// Only authenticated users reach this page, and OnInitializedAsync relies on that when it
    /// awaits the cascaded AuthenticationState with a null-forgiving operator.
    /// </summary>
    [Authorize]
    public class LogPage : ComponentBase, IDisposable
    {
        /// <summary>
        /// Added as a valueless attribute on every element and markup string this page emits, so
        /// that the page's scoped stylesheet selectors match HTML built by hand in BuildRenderTree.
        /// </summary>
        private const string CssScope = "b-u1xla9usc6";

        /// <summary>
        /// Cascaded layout whose ShowNav flag is set back to true each time a pushed sub-page
        /// reports closing or going back.
        /// </summary>
        [CascadingParameter]
        public MainLayoutWeb WebLayout { get; set; } = null!;

        [CascadingParameter] private Task<AuthenticationState>? AuthenticationState { get; set; }

        [Inject] private IFoodLoggerService _foodLoggerService { get; set; } = null!;
        [Inject] private IDaySelectionService _daySelectionService { get; set; } = null!;
        [Inject] private IValtaVanService _valtaVanService { get; set; } = null!;
        /// <summary>
        /// Used here only for ClickEffect, which is called before copying a meal from yesterday and
        /// before deleting an ingredient or recipe.
        /// </summary>
        [Inject] private MauiMessenger _mauiMessenger { get; set; } = null!;
        [Inject] private IStateService _stateService { get; set; } = null!;
        [Inject] private IPageStackService _pageStackService { get; set; } = null!;
        [Inject] private IEventAggregator _eventAggregator { get; set; } = null!;
        [Inject] private IGroceryListPresenter _groceryListPresenter { get; set; } = null!;

        /// <summary>
        /// Starts true so the first render shows the Loading component and not an empty body. Each
        /// reload sets it to true and then back to false.
        /// </summary>
        private bool _loading = true;
        /// <summary>
        /// Set by the image's onerror callback so the next render swaps the broken picture for a
        /// placeholder icon. It is cleared when switching to another user's log.
        /// </summary>
        private bool _profilePicOnDisplayFailedToLoad;
        /// <summary>
        /// True when the shown log belongs to a user other than the signed-in one. It hides the add
        /// controls, and every mutating handler returns early when it is set.
        /// </summary>
        private bool _isReadOnly;
        /// <summary>
        /// Shared by the nutrition footer, each MealBody and each meal total so they all render the
        /// same position. It starts from the day-selection service's value.
        /// </summary>
        private NutritionHeaderPositionType _headerPosition;

        /// <summary>
        /// The nutrient totals shown in the top nutrition header. It is re-read from
        /// _plan.NutrientLookUp after loads and most edits.
        /// </summary>
        protected IDictionary<NutrientType, double?> _nutrientLookup = new Dictionary<NutrientType, double?>();

        private ValtaVanUser _userInfo = null!;
        /// <summary>
        /// The user whose log is shown. It is different from _userInfo.Username when viewing a
        /// shared log.
        /// </summary>
        private string _username = null!;
        private string _fullName = null!;

        /// <summary>
        /// The seven dates, Monday to Sunday, shown in the strip. It is rebuilt only when the
        /// selected date leaves this range.
        /// </summary>
        private DateTime[] _weekDates = null!;
        private DateTime _date;

        private DayMealPlanViewItem _plan = null!;
        /// <summary>
        /// The previous day's log, used only to offer Copy From Yesterday. In read-only mode it is
        /// an empty plan, so that button never appears.
        /// </summary>
        private DayMealPlanViewItem _yesterday = null!;

        /// <summary>
        /// Has three roles: the meal that search results are added to, the new meal in add mode,
        /// and null in rename mode. OnSaveNewMealToPlan tells add from rename by whether it is
        /// null.
        /// </summary>
        private MealViewItem? _selectedMeal;
        /// <summary>
        /// The meal's name before the rename modal opens, used to decide whether a save is needed.
        /// It is null in add mode.
        /// </summary>
        private string? _originalMealTitle;


        /// <summary>
        /// Assigned through component reference capture during rendering, so it is usable only
        /// after the first render has completed.
        /// </summary>
        private AddMealModal _addMealModal = null!;

        //----------------------------------------------Layout-------------------------------------------------
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // True when at least one meal has an ingredient or recipe. It decides whether the
            // nutrition header appears and changes the body margin and the sticky title offset.
            var hasLoggedFood = _plan != null && _plan.Meals.Any(m => m.Ingredients.Count > 0 || m.Recipes.Count > 0);

            // Sequence numbers are fixed per source position so Blazor's diffing can match frames
            // between renders. Elements inside loops reuse the same numbers on every iteration.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "log-header");
            builder.AddAttribute(2, CssScope);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "log-header__top");
            builder.AddAttribute(5, CssScope);

            // Previous-day arrow, followed by the tappable date title that opens the calendar and
            // the next-day arrow.
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "class", "log-header__top-arrow");
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadPreviousDay));
            builder.AddAttribute(9, CssScope);
            builder.AddMarkupContent(10, $"<span class=\"fas fa-chevron-left fa-lg\" {CssScope}></span>");
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "log-header__date");
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSelectDate));
            builder.AddAttribute(14, CssScope);
            builder.AddMarkupContent(15, $"<span class=\"fas fa-calendar-days\" style=\"margin-right: 10px; color: var(--main-text);\" {CssScope}></span>");
            builder.AddContent(16, GenerateDisplayDateTitle());
            builder.CloseElement();

            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "class", "log-header__top-arrow");
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadNextDay));
            builder.AddAttribute(20, CssScope);
            builder.AddMarkupContent(21, $"<span class=\"fas fa-chevron-right fa-lg\" {CssScope}></span>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "log-header__top-dates");
            builder.AddAttribute(24, CssScope);
            // One button per date in the current week. The selected date gets a filled background
            // and today gets a border, both compared by calendar date only.
            foreach (var weekDate in _weekDates)
            {
                var isSelectedDay = AreEqualDates(_date, weekDate);
                var isToday = AreEqualDates(weekDate, DateTime.Now);

                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "log-header__top-button");
                // The foreach variable is a fresh variable on each iteration, so each button's
                // lambda loads its own date.
                builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadDaySelected(weekDate)));
                builder.AddAttribute(28, "style",
                    (isSelectedDay ? "background-color: var(--secondary); color: var(--secondary-text);" : "")
                    + " "
                    + (isToday ? "border: 1px solid var(--secondary); color:" : ""));
                builder.AddAttribute(29, CssScope);

                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "log-header__top-date");
                builder.AddAttribute(32, CssScope);
                builder.AddContent(33, weekDate.Day);
                builder.CloseElement();

                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "log-header__top-day");
                builder.AddAttribute(36, "style", isSelectedDay ? "color: var(--secondary-text);" : "");
                builder.AddAttribute(37, CssScope);
                // Uses the first three letters of the invariant enum name, e.g. Wednesday becomes
                // "Wed", whatever the current culture is.
                builder.AddContent(38, weekDate.DayOfWeek.ToString().Substring(0, 3));
                builder.CloseElement();

                builder.CloseElement();
            }

            // Content for the three-dot dropdown button. These fragments get their own builder, so
            // their sequence numbers are separate from the outer frames.
            RenderFragment menuButtonContent = button =>
            {
                button.AddMarkupContent(39, $"<button class=\"dropdown-button-style\" {CssScope}><span class=\"fas fa-ellipsis-vertical fa-lg\" {CssScope}></span></button>");
            };

            // Menu entries, in order: grocery list generation, saving the day as a profile
            // template, then after a divider the two import options. Both import handlers do
            // nothing in read-only mode.
            RenderFragment menuItemsContent = menu =>
            {
                menu.OpenComponent<DropdownMenuItem>(40);
                menu.AddAttribute(41, "OnClick", EventCallback.Factory.Create(this, OpenGenerateGroceries));
                menu.AddAttribute(42, "ChildContent", (RenderFragment)(item =>
                    item.AddMarkupContent(43, $"Create Grocery List<span class=\"fas fa-basket-shopping fa-lg\" {CssScope}></span>")));
                menu.CloseComponent();

                menu.OpenComponent<DropdownMenuItem>(44);
                menu.AddAttribute(45, "Style", _isReadOnly ? "" : "margin-bottom: 5px;");
                menu.AddAttribute(46, "OnClick", EventCallback.Factory.Create(this, ShareLogOnProfile));
                menu.AddAttribute(47, "ChildContent", (RenderFragment)(item =>
                    item.AddMarkupContent(48, $"Save as Template<span class=\"fas fa-scale-balanced fa-lg\" {CssScope}></span>")));
                menu.CloseComponent();

                menu.OpenComponent<DropdownMenuDivider>(49);
                menu.CloseComponent();

                menu.OpenComponent<DropdownMenuItem>(50);
                menu.AddAttribute(51, "Style", "margin-top: 5px;");
                menu.AddAttribute(52, "OnClick", EventCallback.Factory.Create(this, OpenImportFromDate));
                menu.AddAttribute(53, "ChildContent", (RenderFragment)(item =>
                    item.AddMarkupContent(54, $"Import Previous Day<span class=\"fas fa-calendar-days fa-lg\" {CssScope}></span>")));
                menu.CloseComponent();

                menu.OpenComponent<DropdownMenuItem>(55);
                menu.AddAttribute(56, "OnClick", EventCallback.Factory.Create(this, OpenImportFromProfile));
                menu.AddAttribute(57, "ChildContent", (RenderFragment)(item =>
                    item.AddMarkupContent(58, $"Import from Profile<span class=\"fas fa-user fa-lg\" {CssScope}></span>")));
                menu.CloseComponent();
            };

            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "log-header__top-button");
            builder.AddAttribute(61, "style", "background-color: var(--main2-text); color: var(--secondary-text);");
            builder.AddAttribute(62, CssScope);
            builder.OpenComponent<DropdownMenu>(63);
            builder.AddAttribute(64, "DropdownWidth", "width: 100%;");
            builder.AddAttribute(65, "ButtonContent", menuButtonContent);
            builder.AddAttribute(66, "MenuItemsContent", menuItemsContent);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "log-header__top-button");
            builder.AddAttribute(69, "style", "overflow: hidden;");
            builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenLogSharing));
            builder.AddAttribute(71, CssScope);
            // Once the image has failed, a user icon is shown until the user changes, so a missing
            // picture is not requested again on every render.
            if (_profilePicOnDisplayFailedToLoad)
            {
                builder.AddMarkupContent(72, $"<div class=\"info__portrait-none\" {CssScope}><span class=\"fas fa-user fa-2x\" {CssScope}></span></div>");
            }
            else
            {
                builder.OpenElement(73, "img");
                builder.AddAttribute(74, "class", "info__portrait-selected");
                builder.AddAttribute(75, "src", _username.ToImageUrl());
                // Setting the flag inside an EventCallback causes a re-render, which then takes
                // the placeholder branch.
                builder.AddAttribute(76, "onerror", EventCallback.Factory.Create(this, () => _profilePicOnDisplayFailedToLoad = true));
                builder.AddAttribute(77, CssScope);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();

            // Banner naming whose log is being viewed. Tapping the name opens the log-sharing
            // picker, just like the portrait button.
            if (_isReadOnly)
            {
                builder.OpenElement(78, "div");
                builder.AddAttribute(79, "class", "readonly-user-message");
                builder.AddAttribute(80, CssScope);
                builder.OpenComponent<UsernameDisplay>(81);
                builder.AddAttribute(82, "FullName", _fullName);
                builder.AddAttribute(83, "Username", _username);
                builder.AddAttribute(84, "IsDark", true);
                builder.AddAttribute(85, "OnUserClick", EventCallback.Factory.Create<string>(this, OpenLogSharing));
                builder.CloseComponent();
                builder.AddMarkupContent(86, $"<div style=\"color: var(--main);\" {CssScope}><span class=\"fas fa-glasses fa-2x\" {CssScope}></span></div>");
                builder.CloseElement();
            }

            // The nutrition header is hidden while loading and when nothing is logged, because
            // there are no totals to show then.
            if (hasLoggedFood && !_loading)
            {
                builder.OpenElement(87, "div");
                builder.AddAttribute(88, "class", "nutrition-header");
                builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenPlanNutrientDetails));
                builder.AddAttribute(90, CssScope);
                builder.OpenComponent<EditDayMealPlanFooter>(91);
                builder.AddAttribute(92, "NutrientLookUp", _nutrientLookup);
                builder.AddAttribute(93, "OnNutritionPositionChange", EventCallback.Factory.Create<NutritionHeaderPositionType>(this, OnNutritionPositionChange));
                builder.AddAttribute(94, "HeaderPosition", _headerPosition);
                builder.AddAttribute(95, "Username", _username);
                builder.CloseComponent();
                builder.CloseElement();
            }

            if (_loading)
            {
                builder.OpenElement(96, "div");
                builder.AddAttribute(97, "style", "width: 100%; margin-top: 1rem;");
                builder.AddAttribute(98, CssScope);
                builder.OpenComponent<Loading>(99);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(100, "div");
                builder.AddAttribute(101, "id", "editMealPlanBody");
                // Without the nutrition header above it, the body gets an extra top margin of
                // 20px.
                builder.AddAttribute(102, "style", "padding-bottom: 5rem; " + (hasLoggedFood ? "" : "margin-top: 20px;") + ";");
                builder.AddAttribute(103, CssScope);

                builder.OpenElement(104, "div");
                builder.AddAttribute(105, "class", "body");
                builder.AddAttribute(106, CssScope);
                // The null-conditional chain makes the comparison false when _plan or its Meals is
                // null, so no meals are drawn in that case.
                if (_plan?.Meals?.Count > 0)
                {
                    foreach (var meal in _plan.Meals)
                    {
                        // Yesterday's meals are paired with today's by exact name. With duplicate
                        // names, the first match is used.
                        var yesterdaysMeal = _yesterday.Meals.FirstOrDefault(m => m.Name == meal.Name);
                        var isMealEmpty = meal.Recipes.Count == 0 && meal.Ingredients.Count == 0;
                        // A meal that is missing from yesterday counts as empty, so no copy button
                        // is offered for it.
                        var isYesterdayEmpty = (yesterdaysMeal?.Ingredients.Count ?? 0) == 0 && (yesterdaysMeal?.Recipes.Count ?? 0) == 0;

                        builder.OpenElement(107, "div");
                        builder.AddAttribute(108, "class", "body__meal");
                        builder.AddAttribute(109, CssScope);

                        builder.OpenElement(110, "div");
                        builder.AddAttribute(111, "class", "sticky-meal");
                        // When the title has nothing under it (no food and no copy button), the
                        // bottom border is dropped and the corners are rounded. When a copy button
                        // shows and there is no header, the sticky title sticks at top: 0.
                        builder.AddAttribute(112, "style",
                            (isMealEmpty && isYesterdayEmpty ? "border-bottom: unset; border-bottom-left-radius: 15px; border-bottom-right-radius: 15px;" : "")
                            + " "
                            + (!isYesterdayEmpty && !hasLoggedFood ? "top: 0;" : ""));
                        builder.AddAttribute(113, CssScope);
                        builder.OpenComponent<MealTitle>(114);
                        builder.AddAttribute(115, "Meal", meal);
                        // Adding goes through the shared search page. Tapping the title opens this
                        // meal's nutrition label.
                        builder.AddAttribute(116, "OnAdd", EventCallback.Factory.Create(this, () => OpenSearchToAdd(meal)));
                        builder.AddAttribute(117, "OnTitleClick", EventCallback.Factory.Create(this, () => OpenMealNutrientDetails(meal)));
                        builder.AddAttribute(118, "IsReadOnly", _isReadOnly);
                        builder.CloseComponent();
                        builder.CloseElement();

                        builder.OpenElement(119, "div");
                        builder.AddAttribute(120, "class", "body-of-meal");
                        builder.AddAttribute(121, CssScope);
                        // The item list and the meal's nutrient total row are drawn only when the
                        // meal has at least one ingredient or recipe.
                        if (meal.Ingredients.Count != 0 || meal.Recipes.Count != 0)
                        {
                            builder.OpenComponent<MealBody>(122);
                            builder.AddAttribute(123, "Meal", meal);
                            // Deletions are identified by the string id MealBody passes back,
                            // together with the meal captured for this iteration.
                            builder.AddAttribute(124, "OnDeleteIngredient", EventCallback.Factory.Create<string>(this, id => DeleteIngredientFromPlan(id, meal)));
                            builder.AddAttribute(125, "OnDeleteRecipe", EventCallback.Factory.Create<string>(this, id => DeleteRecipeFromPlan(id, meal)));
                            builder.AddAttribute(126, "OnClickOpenRecipe", EventCallback.Factory.Create<RecipeServingsAmountViewItem>(this, OpenRecipeDetails));
                            builder.AddAttribute(127, "OnClickOpenIngredient", EventCallback.Factory.Create<FoodViewItem>(this, OpenIngredientDetails));
                            builder.AddAttribute(128, "Position", _headerPosition);
                            builder.AddAttribute(129, "IsReadOnly", _isReadOnly);
                            builder.CloseComponent();

                            builder.OpenElement(130, "div");
                            builder.AddAttribute(131, "class", "body__meal__total");
                            builder.AddAttribute(132, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenMealNutrientDetails(meal)));
                            builder.AddAttribute(133, CssScope);
                            builder.OpenComponent<MultiNutrientTotal>(134);
                            builder.AddAttribute(135, "AddPadding", true);
                            builder.AddAttribute(136, "NutrientLookup", meal.NutrientLookUp);
                            builder.AddAttribute(137, "HeaderPosition", _headerPosition);
                            builder.CloseComponent();
                            builder.CloseElement();
                        }

                        // Shown only when today's meal is empty and yesterday's same-named meal is
                        // not. If yesterdaysMeal were null, isYesterdayEmpty would be true, which
                        // is why the null-forgiving operator below holds.
                        if (isMealEmpty && !isYesterdayEmpty)
                        {
                            builder.OpenElement(138, "div");
                            builder.AddAttribute(139, "class", "body__meal-yesterday-button");
                            builder.AddAttribute(140, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyMealFromYesterday(meal, yesterdaysMeal!)));
                            builder.AddAttribute(141, CssScope);
                            builder.AddMarkupContent(142, $"<span class=\"fas fa-copy fa-lg\" style=\"margin-right: 5px;\" {CssScope}></span> Copy From Yesterday");
                            builder.CloseElement();
                        }
                        builder.CloseElement();

                        builder.CloseElement();
                    }
                }
                builder.CloseElement();

                // The Add Additional Meal button is omitted in read-only mode, and OnClickAddAsync
                // checks read-only again.
                if (!_isReadOnly)
                {
                    builder.OpenElement(143, "div");
                    builder.AddAttribute(144, "class", "addmeal-button");
                    builder.AddAttribute(145, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickAddAsync));
                    builder.AddAttribute(146, CssScope);
                    builder.AddMarkupContent(147, $"<div {CssScope}><span class=\"fas fa-plus\" style=\"margin-right:10px;\" {CssScope}></span>Add Additional Meal</div>");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // The modal is always in the tree so that _addMealModal is captured. Both adding a
            // meal and renaming one open it through that reference.
            builder.OpenComponent<AddMealModal>(148);
            builder.AddAttribute(149, "OnSave", EventCallback.Factory.Create<string>(this, OnSaveNewMealToPlan));
            builder.AddComponentReferenceCapture(150, component => _addMealModal = (AddMealModal)component);
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // Navigation is made visible on entry. Sub-pages pushed from here hide it, and their
            // back callbacks turn it on again.
            WebLayout.ShowNav = true;

            // The handler is called from outside the render cycle. Dispose removes it so the
            // aggregator stops calling into a disposed page.
            _eventAggregator.Subscribe<NewTimestampUpdateEvent>(OnTimestampUpdate);

            _headerPosition = _daySelectionService.PlanHeaderPosition;
            _date = _foodLoggerService.GetDaySelected();
            // Assigned before the first await, so the week-strip loop in BuildRenderTree has data
            // if the page renders while the loads below are still pending.
            _weekDates = GetWeekDays(_date);
            var authState = await AuthenticationState!;
            _userInfo = authState.User.Claims.ToUser();
            // The logger service keeps the last chosen user between visits. Only when it holds
            // none does the page fall back to the signed-in user and store that user back into the
            // service.
            _username = _foodLoggerService.GetUsername();
            _fullName = _daySelectionService.FullNameSelected;
            if(_username == null)
            {
                _username = _userInfo.Username!;
                _fullName = _userInfo.FullName!;
                _foodLoggerService.SetUsername(_username);
                _foodLoggerService.SetFullName(_fullName);
            }

            // The log is read-only exactly when the shown username differs from the signed-in
            // user's. Another user's day is fetched with the overload that takes a username.
            _isReadOnly = _username != _userInfo.Username;
            _plan = _isReadOnly
                ? await _foodLoggerService.GetDayLogInfo(_date, _username)
                : await _foodLoggerService.GetDayLogInfo(_date);
            // The previous day is loaded only for the user's own log. It is used for the Copy From
            // Yesterday buttons.
            _yesterday = _isReadOnly ? new DayMealPlanViewItem() : await _foodLoggerService.GetDayLogInfo(_date.AddDays(-1));
            _nutrientLookup = _plan.NutrientLookUp;
            // No explicit StateHasChanged is needed here, because Blazor re-renders when
            // OnInitializedAsync completes.
            _loading = false;

        }

        public void Dispose()
        {
            _eventAggregator.Unsubscribe<NewTimestampUpdateEvent>(OnTimestampUpdate);
        }

        /// <summary>
        /// Clears the day-selection log cache and then repeats the same three reads as
        /// initialization for the current date and user. This handler runs outside a Blazor event,
        /// so the re-render has to be scheduled on the renderer's dispatcher through InvokeAsync.
        /// </summary>
        private async Task OnTimestampUpdate(NewTimestampUpdateEvent args)
        {
            _daySelectionService.DeleteLogCache();

            _plan = _isReadOnly
                ? await _foodLoggerService.GetDayLogInfo(_date, _username)
                : await _foodLoggerService.GetDayLogInfo(_date);
            _yesterday = _isReadOnly ? new DayMealPlanViewItem() : await _foodLoggerService.GetDayLogInfo(_date.AddDays(-1));
            _nutrientLookup = _plan.NutrientLookUp;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// The new position is stored only in this page's field. The next render passes it to the
        /// footer, the meal bodies and the totals.
        /// </summary>
        private void OnNutritionPositionChange(NutritionHeaderPositionType position)
        {
            _headerPosition = position;
        }

        /// <summary>
        /// Formats with the current culture, e.g. "Wed, Mar 5". Periods that some cultures put
        /// after abbreviations are removed.
        /// </summary>
        private string GenerateDisplayDateTitle()
        {
            return _date.ToString("ddd, MMM d").Replace(".", "");
        }

        /// <summary>
        /// Compares calendar dates only and ignores the time of day. This matters because _date and
        /// DateTime.Now can carry different times.
        /// </summary>
        private bool AreEqualDates(DateTime date1, DateTime date2)
        {
            return date1.Day == date2.Day && date1.Month == date2.Month && date1.Year == date2.Year;
        }

        /// <summary>
        /// DayOfWeek counts from Sunday = 0, so (day - 1 + 7) % 7 gives the days since Monday.
        /// Example: Wednesday (3) gives 2 and Sunday (0) gives 6, so Sunday belongs to the week
        /// that began six days earlier. The time of day of the input is kept.
        /// </summary>
        private DateTime[] GetWeekDays(DateTime date)
        {
            var daysSinceMonday = ((int)date.DayOfWeek - 1 + 7) % 7;
            var monday = date.AddDays(-daysSinceMonday);
            return new DateTime[]
            {
                monday,
                monday.AddDays(1),
                monday.AddDays(2),
                monday.AddDays(3),
                monday.AddDays(4),
                monday.AddDays(5),
                monday.AddDays(6),
            };
        }

        /// <summary>
        /// The JSON round trip produces a separate DayMealPlanViewItem, so setting Id and
        /// PublishDate does not touch _plan. If a profile plan with the same name exists, its Id is
        /// reused; otherwise a new GUID is used. Afterwards the user is sent to the Profile tab.
        /// </summary>
        private async Task ShareLogOnProfile()
        {
            var json = JsonConvert.SerializeObject(_plan);
            var planToShare = JsonConvert.DeserializeObject<DayMealPlanViewItem>(json)!;
            var sharedPlans = await _valtaVanService.GetDetailedPlans();
            var existingPlan = sharedPlans.FirstOrDefault(p => p.Name == _plan.Name);

            planToShare.Id = existingPlan?.Id ?? Guid.NewGuid().ToString();

            planToShare.PublishDate = DateTime.UtcNow;
            await _valtaVanService.CreateDayMealPlan(planToShare);

            var parameters = ProfilePage.GetParameters(_username, false, false, true);
            _pageStackService.NavigateToPageOnSpecifiedTab<ProfilePage>(Services.TabType.Profile,
                parameters);
        }

        //----------------------------------------------Date Selector-------------------------------------------------
        private void OpenSelectDate()
        {
            // The calendar sub-page gets the current date to highlight, and its change callback
            // returns the chosen date to DateChangedFromCalendar.
            var newParameters = LogDateSelector.GetParameters(
                onBack: EventCallback.Factory.Create(this, () => WebLayout.ShowNav = true), onChange: EventCallback.Factory.Create<DateTime>(this, DateChangedFromCalendar), dateSelected: _date);

            _pageStackService.PushPage<LogDateSelector>(newParameters);
        }

        /// <summary>
        /// A picked date can be any date, so the week is rebuilt when no shown date matches it on
        /// day, month and year.
        /// </summary>
        private async Task DateChangedFromCalendar(DateTime newDateSelected)
        {
            _date = newDateSelected;
            if (_weekDates.All(d => d.Day != _date.Day || d.Month != _date.Month || d.Year != _date.Year))
            {
                _weekDates = GetWeekDays(_date);
            }

            await LoadDaySelected(_date);
        }

        /// <summary>
        /// The new date is at most one day outside the seven consecutive dates shown, and eight
        /// consecutive dates never share a day number, so checking Day alone detects leaving the
        /// week. Example: stepping from Sunday the 9th to the 10th rebuilds the week.
        /// </summary>
        private async Task LoadNextDay()
        {
            _date = _date.AddDays(1);
            if (_weekDates.All(d => (d.Day != _date.Day)))
            {
                _weekDates = GetWeekDays(_date);
            }

            await LoadDaySelected(_date);
        }

        /// <summary>
        /// Same reasoning as LoadNextDay, but going backwards: stepping from a Monday the 1st to
        /// the 31st of the previous month finds 31 missing from the strip and rebuilds the week.
        /// </summary>
        private async Task LoadPreviousDay()
        {
            _date = _date.AddDays(-1);
            if (_weekDates.All(d => (d.Day != _date.Day)))
            {
                _weekDates = GetWeekDays(_date);
            }

            await LoadDaySelected(_date);
        }

        /// <summary>
        /// Merges yesterday's items into today's meal with the same rules as any other import, then
        /// saves the whole day.
        /// </summary>
        private async Task CopyMealFromYesterday(MealViewItem myMeal, MealViewItem yesterdaysMeal)
        {
            _mauiMessenger.ClickEffect();
            AddNewDataToMeal(myMeal, yesterdaysMeal);
            _nutrientLookup = _plan.NutrientLookUp;
            await _foodLoggerService.SaveDayLogInfo(_date, _plan);
        }

        /// <summary>
        /// Stores the day in the logger service, the same service OnInitializedAsync takes its
        /// starting date from. The spinner is rendered before the awaits. When this runs as an
        /// EventCallback, Blazor renders again after the task finishes, which shows the loaded day.
        /// </summary>
        private async Task LoadDaySelected(DateTime daySelected)
        {
            _date = daySelected;
            _foodLoggerService.SetDay(daySelected);
            _loading = true;
            await InvokeAsync(StateHasChanged);
            _plan = _isReadOnly
                ? await _foodLoggerService.GetDayLogInfo(_date, _username)
                : await _foodLoggerService.GetDayLogInfo(_date);
            _yesterday = _isReadOnly ? new DayMealPlanViewItem() :  await _foodLoggerService.GetDayLogInfo(_date.AddDays(-1));
            _nutrientLookup = _plan.NutrientLookUp;
            _loading = false;
        }

        //------------------------------------------Add Meal-------------------------------------------------
        private void OpenSearchToAdd(MealViewItem meal)
        {
            if (_isReadOnly)
            {
                return;
            }
            _selectedMeal = meal;
            // Both callbacks are named SaveSearchToAdd. C# chooses the overload from the
            // callback's type argument.
            var newParameters = AddIngredientOrRecipe.GetParameters(
                showRecipesTab: true,
                onClose: EventCallback.Factory.Create(this, () => WebLayout.ShowNav = true),
                onAddFood: EventCallback.Factory.Create<FoodViewItem>(this, SaveSearchToAdd),
                onAddRecipe: EventCallback.Factory.Create<RecipeServingsAmountViewItem>(this, SaveSearchToAdd),
                allowRecipeButtons: true
            );
            _pageStackService.PushPage<AddIngredientOrRecipe>(newParameters);
        }

        /// <summary>
        /// Merges into _selectedMeal. Every existing entry with the same Id is removed and a single
        /// new entry is appended at the end. Amounts are summed only when the unit matches.
        /// Example: existing 100 g plus new 50 g gives one 150 g entry, but existing 1 cup plus new
        /// 50 g gives one 50 g entry.
        /// </summary>
        private async Task SaveSearchToAdd(FoodViewItem newFood)
        {
            if(_isReadOnly) { return; }

            var foodToAdd = new FoodViewItem(newFood);
            var ingredients = _selectedMeal!.Ingredients.ToList();

            var existingSameFoods = new List<FoodViewItem>();
            foreach (var ingredient in ingredients)
            {
                if (ingredient.Id == foodToAdd.Id)
                {
                    if (ingredient.UnitName == foodToAdd.UnitName)
                    {
                        foodToAdd.UnitAmount += ingredient.UnitAmount;
                    }
                    existingSameFoods.Add(ingredient);
                }
            }

            foreach (var same in existingSameFoods)
            {
                ingredients.Remove(same);
            }

            ingredients.Add(foodToAdd);
            // A new list is assigned instead of changing the old one in place. The nutrient lookup
            // is then re-read and the whole day saved.
            _selectedMeal!.Ingredients = ingredients;
            _nutrientLookup = _plan.NutrientLookUp;
            await _foodLoggerService.SaveDayLogInfo(_date, _plan);
        }

        /// <summary>
        /// Recipes merge by Id with servings always summed. Example: an existing 1 serving plus an
        /// added 2 servings leaves one entry with 3 servings at the end of the list.
        /// </summary>
        private async Task SaveSearchToAdd(RecipeServingsAmountViewItem newRecipe)
        {
            if (_isReadOnly) { return; }

            var recipeToAdd = new RecipeServingsAmountViewItem(newRecipe);
            var recipes = _selectedMeal!.Recipes.ToList();

            var existingSameRecipes = new List<RecipeServingsAmountViewItem>();
            foreach (var recipe in recipes)
            {
                if (recipe.Id == recipeToAdd.Id)
                {
                    recipeToAdd.Servings += recipe.Servings;
                    existingSameRecipes.Add(recipe);
                }
            }

            foreach (var same in existingSameRecipes)
            {
                recipes.Remove(same);
            }

            recipes.Add(recipeToAdd);
            _selectedMeal!.Recipes = recipes;
            _nutrientLookup = _plan.NutrientLookUp;
            await _foodLoggerService.SaveDayLogInfo(_date, _plan);
        }


        //---------------------------Import From Another Date-------------------------------------

        private void OpenImportFromDate()
        {
            if (_isReadOnly)
            {
                return;
            }
            // The month picker returns the chosen source date to ImportLogDataFromPrevious.
            var newParameters = DateSelectorMonth.GetParameters(
                onBack: EventCallback.Factory.Create(this, () => WebLayout.ShowNav = true), onImportData: EventCallback.Factory.Create<DateTime>(this, ImportLogDataFromPrevious), dateSelected: _date);

            _pageStackService.PushPage<DateSelectorMonth>(newParameters);

        }

        /// <summary>
        /// Always reads the signed-in user's own log for the source date. Each source meal is
        /// merged into the same-named meal here. A meal with no match becomes a new meal with that
        /// name, filled through AddNewDataToMeal so its items are new objects.
        /// </summary>
        private async Task ImportLogDataFromPrevious(DateTime dateToImport)
        {
            if (_isReadOnly)
            {
                return;
            }
            _loading = true;
            var dayToImport = await _foodLoggerService.GetDayLogInfo(dateToImport);
            foreach (var meal in dayToImport.Meals)
            {
                var existingMeal = _plan.Meals.FirstOrDefault(m => m.Name == meal.Name);
                if (existingMeal != null)
                {
                    AddNewDataToMeal(existingMeal, meal);
                }
                else
                {
                    var meals = _plan.Meals.ToList();
                    var newMeal = new MealViewItem { Name = meal.Name };
                    AddNewDataToMeal(newMeal, meal);
                    meals.Add(newMeal);
                    _plan.Meals = meals;
                }
            }
            _nutrientLookup = _plan.NutrientLookUp;
            await _foodLoggerService.SaveDayLogInfo(_date, _plan);
            _loading = false;
        }

        //-------------------------------Generate Grocery List---------------------------
        private void OpenGenerateGroceries()
        {
            // The multi-date picker is seeded with the current week, and its result goes to
            // GenerateNewGroceryListAsync.
            var newParameters = DateMultiSelectorMonth.GetParameters(
                onBack: EventCallback.Factory.Create(this, () => WebLayout.ShowNav = true),
                onGenerateGroceries: EventCallback.Factory.Create<DateTime[]>(this, GenerateNewGroceryListAsync), weekDates: _weekDates);

            _pageStackService.PushPage<DateMultiSelectorMonth>(newParameters);
        }

        /// <summary>
        /// Loads the log for each chosen day with the overload used for the user's own log and
        /// counts each day once. The grocery presenter then builds the items from these plans.
        /// </summary>
        private async Task GenerateNewGroceryListAsync(DateTime[] selectedDays)
        {
            var plansForGroceries = new List<PlanSelected>();
            foreach (var day in selectedDays)
            {
                var plan = await _foodLoggerService.GetDayLogInfo(day);
                plansForGroceries.Add(new PlanSelected
                {
                    Amount = 1,
                    Plan = plan
                });
            }

            // The list name encodes the selection: "Log Data" for no dates, one date in M/d/yy, or
            // the earliest and latest dates joined by " - ". The '/' in the format is the
            // culture's date separator, and the Replace turns dashes back into slashes.
            var name = selectedDays.Length == 0
                ? "Log Data"
                : selectedDays.Length == 1
                    ? $"Log: {selectedDays[0].ToString("M/d/yy")}"
                    : $"Log: {selectedDays.Min().ToString("M/d/yy").Replace('-', '/')} - {selectedDays.Max().ToString("M/d/yy").Replace('-', '/')}";

            var groceryItems = await _groceryListPresenter.GenerateGroceryItems(plansForGroceries, null);
            // If a grocery list with the same name exists, its Id is reused, so regenerating for
            // the same dates targets that list instead of making another.
            var currList = (await _valtaVanService.GetOverviewGroceryLists())
                .FirstOrDefault(g => g.Name == name);

            var groceryList = new ValtaVan.Models.GroceryList.GroceryList
            {
                Id = currList?.Id ?? Guid.NewGuid().ToString(),
                Name = name,
                Items = groceryItems
            };
            await _valtaVanService.CreateGroceryList(groceryList);

            var parameters = EditGroceryList.GetParameters(groceryList.Id);
            // Opens the new list in the Groceries tab and resets the Log tab's stack without
            // switching to it.
            _pageStackService.NavigateToPageOnSpecifiedTab<EditGroceryList>(Services.TabType.Groceries, parameters);
            _pageStackService.ResetTabDontNavigate(Services.TabType.Log);
        }

        //------------------------------Import From Plans--------------------------------------

        private void OpenImportFromProfile()
        {
            if (_isReadOnly)
            {
                return;
            }
            // The plan picker returns the chosen profile plan to ImportLogDataFromProfile.
            var newParameters = ImportFromPlans.GetParameters(
                onBack: EventCallback.Factory.Create(this, () => WebLayout.ShowNav = true), onImportFromProfile: EventCallback.Factory.Create<DayMealPlanViewItem>(this, ImportLogDataFromProfile));

            _pageStackService.PushPage<ImportFromPlans>(newParameters);

        }

        /// <summary>
        /// Same-named meals are merged through AddNewDataToMeal. A meal with no match is appended
        /// as the received object itself, whereas the date import builds a new meal. Unlike the
        /// date import, the spinner is rendered before the work starts.
        /// </summary>
        private async Task ImportLogDataFromProfile(DayMealPlanViewItem profilePlan)
        {
            if (_isReadOnly)
            {
                return;
            }
            _loading = true;
            await InvokeAsync(StateHasChanged);
            foreach (var meal in profilePlan.Meals)
            {
                var existingMeal = _plan.Meals.FirstOrDefault(m => m.Name == meal.Name);
                if (existingMeal != null)
                {
                    AddNewDataToMeal(existingMeal, meal);
                }
                else
                {
                    var meals = _plan.Meals.ToList();
                    meals.Add(meal);
                    _plan.Meals = meals;
                }
            }
            _nutrientLookup = _plan.NutrientLookUp;
            await _foodLoggerService.SaveDayLogInfo(_date, _plan);
            _loading = false;
        }

        //--------------------------------Log Sharing Tool---------------------------------------
        private void OpenLogSharing()
        {
            // _userInfo is set only once initialization reads the authentication state, so a tap
            // before that does nothing.
            if (_userInfo == null) { return; }
            var newParameters = LogSharingSelect.GetParameters(
                onBack: EventCallback.Factory.Create(this, () => WebLayout.ShowNav = true), onChange: EventCallback.Factory.Create<(string Username, string FullName)>(this, ChangeToDifferentUsersLogs), selectedUsername: _username);

            _pageStackService.PushPage<LogSharingSelect>(newParameters);
        }

        /// <summary>
        /// Picking the user already shown does nothing. Otherwise the chosen user is stored in the
        /// logger service so later visits open on them. Read-only is recalculated, so picking
        /// oneself makes the log editable again, and the day is reloaded the same way as in
        /// initialization.
        /// </summary>
        private async Task ChangeToDifferentUsersLogs((string Username, string FullName) info)
        {
            if (info.Username == _username) { return; }

            // Lets the new user's picture be tried again, even if the previous user's picture
            // failed to load.
            _profilePicOnDisplayFailedToLoad = false;
            _loading = true;
            _username = info.Username;
            _fullName = info.FullName;

            _foodLoggerService.SetUsername(_username);
            _foodLoggerService.SetFullName(_fullName);
            _isReadOnly = _username != _userInfo.Username;
            _plan = _isReadOnly
                ? await _foodLoggerService.GetDayLogInfo(_date, _username)
                : await _foodLoggerService.GetDayLogInfo(_date);
            _yesterday = _isReadOnly ? new DayMealPlanViewItem() : await _foodLoggerService.GetDayLogInfo(_date.AddDays(-1));
            _nutrientLookup = _plan.NutrientLookUp;
            _loading = false;
        }
        //-------------------------------------REORDERING LIST-------------------------------------

        private async Task MoveUp(MealViewItem meal)
        {
            var i = _plan.Meals.ToList().IndexOf(meal);
            var newMealIndex = i == 0 ? _plan.Meals.Count - 1 : i - 1;

            _plan.Meals = ReorderList(newMealIndex, meal);
            await _foodLoggerService.SaveDayLogInfo(_date, _plan);
        }

        /// <summary>
        /// Moving the last meal down wraps it to index 0. Otherwise index i becomes i + 1.
        /// </summary>
        protected async Task MoveDown(MealViewItem meal)
        {
            var i = _plan.Meals.ToList().IndexOf(meal);
            var newMealIndex = i == _plan.Meals.Count - 1 ? 0 : i + 1;

            _plan.Meals = ReorderList(newMealIndex, meal);
            await _foodLoggerService.SaveDayLogInfo(_date, _plan);
        }

        /// <summary>
        /// Builds a new list with the meal at newMealIndex and all other meals in their old order,
        /// skipping the moved meal by Id. Example: [A, B, C] with C moved to 1 gives A, then C,
        /// then B. Moving A to 2 skips A and takes B and C, then places A, giving [B, C, A].
        /// </summary>
        private IReadOnlyList<MealViewItem> ReorderList(int newMealIndex, MealViewItem meal)
        {
            var newMeals = new List<MealViewItem>();
            var copyMealsIndex = 0;
            for (int i = 0; i < _plan.Meals.Count; i++)
            {
                if (i == newMealIndex)
                {
                    newMeals.Add(meal);
                }
                else
                {
                    if (_plan.Meals[copyMealsIndex].Id == meal.Id)
                    {
                        copyMealsIndex++;
                    }
                    newMeals.Add(_plan.Meals[copyMealsIndex]);
                    copyMealsIndex++;
                }
            }

            return newMeals.ToArray();
        }


        /// <summary>
        /// Rename mode: _selectedMeal is cleared and the current name remembered so
        /// OnSaveNewMealToPlan can tell whether anything changed.
        /// </summary>
        private async Task OpenEditMealNameModal(MealViewItem meal)
        {
            if (_isReadOnly)
            {
                return;
            }
            _selectedMeal = null;
            _originalMealTitle = meal.Name;
            await _addMealModal.OpenAsync(meal);
        }

        /// <summary>
        /// The meal must be in the plan, because First throws when no element matches its Id.
        /// </summary>
        private async Task DeleteMealFromPlan(MealViewItem meal)
        {
            if (_isReadOnly)
            {
                return;
            }
            var meals = _plan.Meals.ToList();
            var m = meals.First(m => m.Id == meal.Id);
            meals.Remove(m);
            _plan.Meals = meals;
            _nutrientLookup = _plan.NutrientLookUp;
            await _foodLoggerService.SaveDayLogInfo(_date, _plan);
        }

        /// <summary>
        /// Matches on UiId, the id MealBody passes back, not on the food Id. The first match is
        /// removed and the day is saved.
        /// </summary>
        private async Task DeleteIngredientFromPlan(string id, MealViewItem meal)
        {
            if(_isReadOnly)
            {
                return;
            }
            _mauiMessenger.ClickEffect();
            var ingredients = meal.Ingredients.ToList();
            var ingredient = ingredients.First(i => i.UiId == id);
            ingredients.Remove(ingredient);
            meal.Ingredients = ingredients;
            _nutrientLookup = _plan.NutrientLookUp;
            await _foodLoggerService.SaveDayLogInfo(_date, _plan);
        }

        /// <summary>
        /// Here the match is on the nested Recipe.Id, which is the id MealBody passes for recipes.
        /// </summary>
        private async Task DeleteRecipeFromPlan(string id, MealViewItem meal)
        {
            if(_isReadOnly)
            {
                return;
            }
            _mauiMessenger.ClickEffect();

            var recipes = meal.Recipes.ToList();
            var r = recipes.First(i => i.Recipe.Id == id);
            recipes.Remove(r);
            meal.Recipes = recipes;
            _nutrientLookup = _plan.NutrientLookUp;
            await _foodLoggerService.SaveDayLogInfo(_date, _plan);
        }

        private void OpenRecipeDetails(RecipeServingsAmountViewItem recipe)
        {
            // Both detail popups report back through ChangeRecipeOrIngredient and receive the
            // read-only flag. Only the recipe popup also gets the shown username.
            var newPageParams = PlanRecipePopup.GetParameters(changeMade: EventCallback.Factory.Create<bool>(this, ChangeRecipeOrIngredient), recipe: recipe, _isReadOnly, _username);
            _pageStackService.PushPage<PlanRecipePopup>(newPageParams);
        }
        private void OpenIngredientDetails(FoodViewItem ingredient)
        {
            var newPageParams = PlanIngredientPopup.GetParameters(EventCallback.Factory.Create<bool>(this, ChangeRecipeOrIngredient), ingredient, isReadOnly: _isReadOnly);
            _pageStackService.PushPage<PlanIngredientPopup>(newPageParams);
        }

        /// <summary>
        /// Navigation is restored on every close. A save happens only when the popup reports a
        /// change, and then _plan is saved as it is held here, without reloading it.
        /// </summary>
        private async Task ChangeRecipeOrIngredient(bool isChanged)
        {
            WebLayout.ShowNav = true;
            if (!isChanged) { return; }

            _nutrientLookup = _plan.NutrientLookUp;
            await _foodLoggerService.SaveDayLogInfo(_date, _plan);
        }


        //-------------------------------Nutrition Details-----------------------------------------
        private void OpenPlanNutrientDetails()
        {
            // The whole-day label is given the shown username and the full plan.
            var newPageParams = NutritionLabelPopup.GetParameters(_username, _plan, _plan.Name, EventCallback.Factory.Create(this, () => WebLayout.ShowNav = true), isReadonly: _isReadOnly);

            _pageStackService.PushPage<NutritionLabelPopup>(newPageParams);
        }

        protected void OpenMealNutrientDetails(MealViewItem meal)
        {
            // The per-meal label passes null where the day version passes the username, and gives
            // the meal as the data.
            var newPageParams = NutritionLabelPopup.GetParameters(null, meal, meal.Name, EventCallback.Factory.Create(this, () => WebLayout.ShowNav = true), isReadonly: _isReadOnly);

            _pageStackService.PushPage<NutritionLabelPopup>(newPageParams);
        }

        /// <summary>
        /// Add mode: a fresh empty meal goes to the modal and the original title is cleared, which
        /// OnSaveNewMealToPlan reads as a new meal.
        /// </summary>
        private async Task OnClickAddAsync()
        {
            if(_isReadOnly)
            {
                return;
            }

            _selectedMeal = new MealViewItem();
            _originalMealTitle = null;
            await _addMealModal.OpenAsync(_selectedMeal);
        }

        /// <summary>
        /// In add mode, a new meal named from _selectedMeal.Name is appended and the day saved. In
        /// rename mode, newName is used only to decide whether the title changed, and the day is
        /// saved only when it differs from _originalMealTitle.
        /// </summary>
        private async Task OnSaveNewMealToPlan(string newName)
        {
            if(_isReadOnly)
            {
                return;
            }
            var shouldSave = false;
            if (_selectedMeal is not null)
            {
                var meals = _plan.Meals.ToList();
                var newMeal = new MealViewItem { Name = _selectedMeal.Name };
                meals.Add(newMeal);
                _plan.Meals = meals;
                shouldSave = true;
            }

            if (_originalMealTitle != null && _originalMealTitle != newName)
            {
                shouldSave = true;
            }

            if (shouldSave)
            {
                await _foodLoggerService.SaveDayLogInfo(_date, _plan);
            }
        }

        //----------------Other Logic----------------------

        private void AddNewDataToMeal(MealViewItem existingMeal, MealViewItem newMealData)
        {
            foreach (var newRecipeToAdd in newMealData.Recipes)
            {
                var recipeToAdd = new RecipeServingsAmountViewItem(newRecipeToAdd);
                var recipes = existingMeal.Recipes.ToList();

                var existingSameRecipes = new List<RecipeServingsAmountViewItem>();
                foreach (var recipe in recipes)
                {
                    if (recipe.Id == recipeToAdd.Id)
                    {
                        recipeToAdd.Servings += recipe.Servings;
                        existingSameRecipes.Add(recipe);
                    }
                }

                foreach (var same in existingSameRecipes)
                {
                    recipes.Remove(same);
                }

                recipes.Add(recipeToAdd);
                existingMeal.Recipes = recipes;
            }

            foreach (var newFoodToAdd in newMealData.Ingredients)
            {
                var foodToAdd = new FoodViewItem(newFoodToAdd);
                var ingredients = existingMeal.Ingredients.ToList();

                var existingSameFoods = new List<FoodViewItem>();
                foreach (var ingredient in ingredients)
                {
                    if (ingredient.Id == foodToAdd.Id)
                    {
                        if (ingredient.UnitName == foodToAdd.UnitName)
                        {
                            foodToAdd.UnitAmount += ingredient.UnitAmount;
                        }
                        existingSameFoods.Add(ingredient);
                    }
                }

                foreach (var same in existingSameFoods)
                {
                    ingredients.Remove(same);
                }

                ingredients.Add(foodToAdd);
                existingMeal.Ingredients = ingredients;
            }
        }

    }
}
