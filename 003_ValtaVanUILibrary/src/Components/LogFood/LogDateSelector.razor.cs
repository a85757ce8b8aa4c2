/*
 * Renders a Monday-first month grid for picking a log date, opening on the month of the date
 * passed in. The grid array starts with DateTime.MinValue placeholders before the first of the
 * month, and the markup draws these as empty cells. The arrows rebuild the grid and title for
 * another month but leave the highlighted day unchanged. Clicking a day pops this page, calls the
 * back callback, then reports the date through the change callback.
 */
using ValtaVan.UILibrary.Components.MainLayout;
using ValtaVan.UILibrary.Services;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;

namespace ValtaVan.UILibrary.Components.LogFood;
public partial class LogDateSelector
{
    [CascadingParameter]
    public MainLayoutWeb MainLayout { get; set; } = null!;

    [Parameter]
    public EventCallback OnBack { get; set; }
    [Parameter]
    public EventCallback<DateTime> OnChange { get; set; }
    [Parameter]
    public DateTime DateSelected { get; set; }

    [Inject]
    private IPageStackService _pageStackService { get; set; } = null!;


    protected override void OnInitialized()
    {
        MainLayout.ShowNav = false;

        _days = GetDatesInMonth(DateSelected);
        SelectDay(DateSelected);
        SelectMonth(DateSelected);
        SelectYear(DateSelected);
    }

    public static Dictionary<string, object?> GetParameters(EventCallback onBack,
                                                            EventCallback<DateTime> onChange,
                                                            DateTime dateSelected)
        => new() { { nameof(OnBack), onBack }, { nameof(OnChange), onChange }, { nameof(DateSelected), dateSelected } };
    private async Task DateChangedFromCalendar(DateTime newDateSelected)
    {
        await CloseSelectDate();
        await OnChange.InvokeAsync(newDateSelected);
    }
    private async Task CloseSelectDate()
    {
        _pageStackService.PopPage();
        await OnBack.InvokeAsync();
    }

    private DateTime[] GetDatesInMonth(DateTime dateInput)
    {
        List<DateTime> dates = new();
        // DayOfWeek counts Sunday as 0, so it is remapped to Monday 0 through Sunday 6. A month
        // starting on Wednesday (3) gets 2 placeholders, and one starting on Sunday gets 6.
        DateTime firstDayOfMonth = new(dateInput.Year, dateInput.Month, 1);

        // Add placeholder dates for days of the week leading up to the first day of the month
        for (int i = firstDayOfMonth.DayOfWeek == DayOfWeek.Sunday ? 6 : (int)firstDayOfMonth.DayOfWeek - 1; i > 0; i--)
        {
            dates.Add(DateTime.MinValue);
        }

        // Stepping to the first of the next month and back one day gives the right length for 28-
        // to 31-day months and leap years.
        DateTime lastDayOfMonth = firstDayOfMonth.AddMonths(1).AddDays(-1);
        for (DateTime date = firstDayOfMonth; date <= lastDayOfMonth; date = date.AddDays(1))
        {
            dates.Add(date);
        }

        return dates.ToArray();
    }    
    
    /// <summary>
    /// Only the calendar parts are compared, so any time of day on the selected date still matches.
    /// </summary>
    private bool IsDateSelected(DateTime date) 
        => date.Year == _selectedDay.Year && 
        date.Month == _selectedDay.Month && 
        date.Day == _selectedDay.Day;

    private async Task LoadNextMonth()
    {
        // Day 15 exists in every month, so this constructor cannot throw. AddMonths rolls the year
        // over, so month 12 becomes month 1 of the next year.
        var newDate = new DateTime(_selectedYear, _selectedMonth, 15).AddMonths(1);

        _days = GetDatesInMonth(newDate);
        SelectMonth(newDate);
        SelectYear(newDate);

        await InvokeAsync(StateHasChanged);
    }
    private async Task LoadPreviousMonth()
    {
        var newDate = new DateTime(_selectedYear, _selectedMonth, 15).AddMonths(-1);

        _days = GetDatesInMonth(newDate);
        SelectMonth(newDate);
        SelectYear(newDate);

        await InvokeAsync(StateHasChanged);
    }
    private void SelectDay(DateTime day)
    {
        _selectedDay = day;
    }
    private void SelectMonth(DateTime day)
    {
        _selectedMonth = day.Month;
        _monthDisplay = day.ToString("MMM");
    }
    private void SelectYear(DateTime day)
    {
        _selectedYear = day.Year;
        _yearDisplay = day.ToString("yyyy");
    }
    private bool IsDateToday(DateTime day)
    {
        return DateTime.Now.Year == day.Year && DateTime.Now.Month == day.Month && DateTime.Now.Day == day.Day;
    }

    private DateTime[] _days = Array.Empty<DateTime>();

    private string _monthDisplay = string.Empty;
    private string CalendarTitle => _monthDisplay + " " + _yearDisplay;
    private string _yearDisplay = string.Empty;

    /// <summary>
    /// Set only from DateSelected at initialization. _selectedMonth and _selectedYear instead track
    /// the month being viewed.
    /// </summary>
    private DateTime _selectedDay = new();
    private int _selectedMonth = 0;
    private int _selectedYear = 0;
}
