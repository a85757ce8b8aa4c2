/*
 * Names the single SQLite file in app data and the open flags every local database class here uses
 * to connect.
 */
using Microsoft.Maui.Storage;
using SQLite;

namespace ValtaVan.Mobile.LocalDatabase;

public static class Constants
{
    public const string DatabaseFilename = "TodoSQLite.db3";

    public const SQLiteOpenFlags Flags =
        SQLiteOpenFlags.ReadWrite |
        SQLiteOpenFlags.Create |
        SQLiteOpenFlags.SharedCache;

    public static string DatabasePath => Path.Combine(FileSystem.AppDataDirectory, DatabaseFilename);
}
