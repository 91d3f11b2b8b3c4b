using Xunit;

// The stored licence key and DotLiquid's settings are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
