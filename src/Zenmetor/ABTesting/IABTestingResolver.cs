/*
 * Contract that produces an ABTestingResolution when asked.
 */
namespace Zenmetor.ABTesting
{
    public interface IABTestingResolver
    {
        ABTestingResolution Resolve();
    }
}
