using Xunit;

namespace Shearing.Tests
{
    // In-process tests that run the engine stand-in's frames share its static state: they run
    // one at a time, after the parallel ones.
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection
    {
    }
}
