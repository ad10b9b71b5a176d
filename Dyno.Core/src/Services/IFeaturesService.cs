/*
 * Declares a lookup of whether a named feature is available.
 */
namespace Dyno.Core.Services
{
    public interface IFeaturesService
    {
        bool HasFeature(string featureName);
    }
}
