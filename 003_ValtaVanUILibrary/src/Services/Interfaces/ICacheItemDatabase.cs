/*
 * Declares a single asynchronous DeleteAllAsync that takes no arguments.
 */
namespace ValtaVan.UILibrary.Services.Interfaces;

public interface ICacheItemDatabase
{
    Task DeleteAllAsync();
}
