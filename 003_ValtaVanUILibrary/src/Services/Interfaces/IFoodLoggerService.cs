/*
 * Permission calls each return the resulting LogPermissions, and day and user selection use plain
 * getters and setters. Day logs are read or saved per DateTime, and GetDayLogInfo takes an
 * optional second username that defaults to null.
 */
using ValtaVan.Models.Permissions;
using ValtaVan.UILibrary.Models;

namespace ValtaVan.UILibrary.Services.Interfaces;

public interface IFoodLoggerService
{
    Task<LogPermissions> GetUserPermissions();
    Task<LogPermissions> GrantUserPermission(string username);
    Task<LogPermissions> RemoveGrantedUserPermission(string username);
    Task<LogPermissions> RemoveMyUserPermission(string username);
    DateTime GetDaySelected();
    void SetDay(DateTime day);
    string GetUsername();
    void SetUsername(string username);
    void SetFullName(string fullName);
    Task<DayMealPlanViewItem> GetDayLogInfo(DateTime day, string usernameOfDifferentUser = null);
    Task SaveDayLogInfo(DateTime day, DayMealPlanViewItem dayLogInfo);
}
