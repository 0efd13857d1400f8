/*
 * Returns the menu image string for a given aircraft id.
 */
namespace DrareVia.Core.Contracts.Services
{
    public interface IMenuImageResolver
    {
        string GetMenuImageForAircraftId(int aircraftId);
    }
}
