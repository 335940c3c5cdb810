using Xunit;

// The stand-in engine holds global state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
