/*
 * A Blazor month calendar for picking one day to import from. On initialization it hides the
 * layout's navigation and builds a grid for the month of the day before DateSelected, which it
 * also preselects. The previous and next buttons rebuild the grid and the month and year labels.
 * Moving between months does not change the selected day. Import closes the page before it passes
 * the selected day to OnImportData.
 */
using ValtaVan.UILibrary.Components.MainLayout;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;

namespace ValtaVan.UILibrary.Components.LogFood;

public partial class DateSelectorMonth
{
    [CascadingParameter] public MainLayoutWeb MainLayout { get; set; }
    [Parameter] public EventCallback OnBack { get; set; }

    [Parameter] public EventCallback<DateTime> OnImportData { get; set; }

    [Parameter] public DateTime DateSelected { get; set; }

    private DateTime[] _days = Array.Empty<DateTime>();
    private DateTime _selectedDay;
    private int _selectedMonth;
    private string _monthDisplay = string.Empty;

    private int _selectedYear;
    private string _yearDisplay = string.Empty;
    [Inject] private IPageStackService _pageStackService { get; set; } = null!;

    protected override void OnInitialized()
    {
        MainLayout.ShowNav = false;
        // The grid and the initial selection both use the day before DateSelected. When
        // DateSelected is the first of a month, the calendar therefore opens on the previous
        // month.
        _days = GetDatesInMonth(DateSelected.AddDays(-1));
        var day = DateSelected.AddDays(-1);
        SelectDay(day);
        SelectMonth(day);
        SelectYear(day);
    }

    /// <summary>
    /// Builds the parameter map used to open this component, keyed by property name so that the
    /// names match the parameter properties.
    /// </summary>
    public static Dictionary<string, object> GetParameters(
        EventCallback onBack,
        EventCallback<DateTime> onImportData,
        DateTime dateSelected)
    {
        return
            new Dictionary<string, object>
            {
                { nameof(OnBack), onBack },
                { nameof(OnImportData), onImportData },
                { nameof(DateSelected), dateSelected }
            };
    }

    /// <summary>
    /// OnBack runs and the page is popped before the selected day is sent. The callback's handler
    /// therefore runs after this page has left the stack.
    /// </summary>
    private async Task OnImport()
    {
        await CloseImportFromDate();
        await OnImportData.InvokeAsync(_selectedDay);
    }

    private async Task CloseImportFromDate()
    {
        await OnBack.InvokeAsync();
        _pageStackService.PopPage();
    }


    private DateTime[] GetDatesInMonth(DateTime dateInput)
    {
        var listOfDates = new List<DateTime>();
        var firstMonthDate = new DateTime(dateInput.Year, dateInput.Month, 1);

        // Pads the start of the grid so that weeks begin on Monday. If the first of the month is a
        // Wednesday, (3 - 1) = 2 blank cells are added. If it is a Sunday, 6 are added.
        int daysToAdd = firstMonthDate.DayOfWeek == DayOfWeek.Sunday ? 6 : (int)firstMonthDate.DayOfWeek - 1;
        for (int i = daysToAdd; i > 0; i--)
        {
            // DateTime.MinValue marks a padding cell that is not a real day.
            listOfDates.Add(DateTime.MinValue);
        }

        var lastDayOfMonth = firstMonthDate.AddMonths(1).AddDays(-1);
        for (var day = firstMonthDate; day <= lastDayOfMonth; day = day.AddDays(1))
        {
            listOfDates.Add(day);
        }

        return listOfDates.ToArray();
    }

    /// <summary>
    /// Compares only the date parts, so the time of day in DateSelected does not prevent a match.
    /// </summary>
    private bool IsDateSelected(DateTime date)
    {
        return date.Year == _selectedDay.Year &&
               date.Month == _selectedDay.Month &&
               date.Day == _selectedDay.Day;
    }

    private async Task LoadNextMonth()
    {
        // Builds the date from day 15, which exists in every month, so AddMonths never has to
        // clamp the day.
        var day = new DateTime(_selectedYear, _selectedMonth, 15).AddMonths(1);

        _days = GetDatesInMonth(day);
        SelectMonth(day);
        SelectYear(day);
        await InvokeAsync(StateHasChanged);
    }

    private async Task LoadPreviousMonth()
    {
        var day = new DateTime(_selectedYear, _selectedMonth, 15).AddMonths(-1);

        _days = GetDatesInMonth(day);
        SelectMonth(day);
        SelectYear(day);
        await InvokeAsync(StateHasChanged);
    }

    private void SelectDay(DateTime day)
    {
        _selectedDay = day;
    }

    private void SelectMonth(DateTime day)
    {
        _selectedMonth = day.Month;
        _monthDisplay = day.ToString("MMMM");
    }

    private void SelectYear(DateTime day)
    {
        _selectedYear = day.Year;
        _yearDisplay = day.ToString("yyyy");
    }

    private bool IsDateToday(DateTime day)
    {
        // Compares against the local clock, taking only the date parts.
        return DateTime.Now.Year == day.Year && DateTime.Now.Month == day.Month && DateTime.Now.Day == day.Day;
    }
}
