/*
 * IFeaturesService implementation whose HasFeature throws NotSupportedException and whose
 * SetFeature ignores its argument.
 */
namespace Dyno.Core.Services;

public class FeaturesService : IFeaturesService
{
    public bool HasFeature(string featureName)
    {
        throw new NotSupportedException();
    }

    public void SetFeature(string featureName)
    {
    }
}
