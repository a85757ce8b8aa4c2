/*
 * Shows a Monday-first calendar grid for one month and lets the user toggle days across months,
 * then hands the chosen dates to a callback. On init it hides the layout's navigation, builds the
 * grid for the month of the first given week date (or today), and preselects the given dates.
 * Moving between months rebuilds only the grid and the month and year labels, so selections made
 * in other months are kept. Closing pops the page stack before invoking OnBack.
 */
using ValtaVan.UILibrary.Components.Groceries;
using ValtaVan.UILibrary.Components.MainLayout;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;

namespace ValtaVan.UILibrary.Components.LogFood;
public partial class DateMultiSelectorMonth
{
    [Parameter] public EventCallback OnBack { get; set; }
    [Parameter] public EventCallback<DateTime[]> OnGenerateGroceries { get; set; }
    [Parameter] public DateTime[]? WeekDates { get; set; }
    [Inject] private IPageStackService _pageStackService { get; set; }
    [Inject] private IFoodLoggerService _foodLoggerService { get; set; }
    [Inject] private IGroceryListPresenter _groceryListPresenter { get; set; }
    [Inject] private IValtaVanService _valtavanService { get; set; }

    private DateTime[] _days = Array.Empty<DateTime>();
    private List<DateTime> _selectedDays = [];

    private string _monthDisplay = string.Empty;
    private string _yearDisplay = string.Empty;


    private int _selectedMonth;
    private int _selectedYear;
    private bool _loadingCreate;
    [CascadingParameter] public MainLayoutWeb? MainLayout { get; set; }

    protected override void OnInitialized()
    {
        // Requires a cascading MainLayoutWeb; the null-forgiving access throws if none is
        // supplied.
        MainLayout!.ShowNav = false;
        var date = WeekDates == null ? DateTime.Now : WeekDates[0];
        _days = GetDatesInMonth(date);
        _selectedDays = [];
        if (WeekDates != null)
        {
            for (var i = 0; i < WeekDates.Length; i++)
            {
                // SelectDay toggles, so a date listed twice in WeekDates ends up unselected.
                SelectDay(WeekDates[i]);
            }
        }
        SelectMonth(date);
        SelectYear(date);
    }

    /// <summary>
    /// Keys come from nameof so they match the parameter property names exactly.
    /// </summary>
    public static Dictionary<string, object> GetParameters(EventCallback onBack, EventCallback<DateTime[]> onGenerateGroceries, DateTime[]? weekDates)
    {
        return new Dictionary<string, object>
        {
            { nameof(OnBack), onBack },
            { nameof(OnGenerateGroceries), onGenerateGroceries },
            { nameof(WeekDates), weekDates! }
        };
    }

    private async Task CreateGroceryList()
    {
        _loadingCreate = true;
        // Renders the loading state before waiting on the callback.
        await InvokeAsync(StateHasChanged);
        await OnGenerateGroceries.InvokeAsync(_selectedDays.ToArray());
        _loadingCreate = false;
    }

    private async Task CloseImportFromDate()
    {
        _pageStackService.PopPage();
        await OnBack.InvokeAsync();
    }
    private DateTime[] GetDatesInMonth(DateTime dateInput)
    {
        var days = new List<DateTime>();
        var firstDayOfTheMonth = new DateTime(dateInput.Year, dateInput.Month, 1);

        // Counts blank cells before day 1 in a Monday-first week: a month starting on Wednesday
        // (3) gets 2 blanks, and one starting on Sunday gets 6.
        var daysToAdd = firstDayOfTheMonth.DayOfWeek == DayOfWeek.Sunday ? 6 : (int)firstDayOfTheMonth.DayOfWeek - 1;
        for (var day = daysToAdd; day > 0; day--)
            days.Add(DateTime.MinValue);

        // Populate the list with all days in the month
        var lastDayOfTheMonth = firstDayOfTheMonth.AddMonths(1).AddDays(-1);
        for (var day = firstDayOfTheMonth; day <= lastDayOfTheMonth; day = day.AddDays(1))
        {
            days.Add(day);
        }

        return days.ToArray();
    }

    private bool IsDateSelected(DateTime date)
    {
        // Matches on calendar day only, so differing times of day still count as the same date.
        return _selectedDays.Any(d => date.Year == d.Year && date.Month == d.Month && date.Day == d.Day);
    }
    private async Task LoadNextMonth()
    {
        // Day 15 exists in every month; only the month and year of the result matter.
        var date = new DateTime(_selectedYear, _selectedMonth, 15).AddMonths(1);
        _days = GetDatesInMonth(date);
        SelectMonth(date);
        SelectYear(date);
        await InvokeAsync(StateHasChanged);
    }
    private async Task LoadPreviousMonth()
    {
        var date = new DateTime(_selectedYear, _selectedMonth, 15).AddMonths(-1);
        _days = GetDatesInMonth(date);
        SelectMonth(date);
        SelectYear(date);
        await InvokeAsync(StateHasChanged);
    }

    private void SelectDay(DateTime day)
    {
        if (IsDateSelected(day))
        {

            // Removes the stored instance, which may carry a different time than the clicked date.
            var itemToRemove = _selectedDays.First(d => day.Year == d.Year && day.Month == d.Month && day.Day == d.Day);
            _selectedDays.Remove(itemToRemove);
        }
        else
        {
            _selectedDays.Add(day);
        }
    }
    private void SelectMonth(DateTime day)
    {
        _selectedMonth = day.Month;
        // "MMMM" gives the full month name in the current culture.
        _monthDisplay = day.ToString("MMMM");
    }
    private void SelectYear(DateTime day)
    {
        _selectedYear = day.Year;
        _yearDisplay = day.ToString("yyyy");
    }
    /// <summary>
    /// Compares against the local current date, ignoring time of day.
    /// </summary>
    private bool IsDateToday(DateTime day)
    {
        if (DateTime.Now.Year == day.Year)
        {
            if (DateTime.Now.Month == day.Month)
            {
                return DateTime.Now.Day == day.Day;
            }
        }
        return false;
    }
}
