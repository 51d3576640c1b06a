using Xunit;

// The engine stand-in's scene and clock are one per process: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
