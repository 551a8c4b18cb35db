using Xunit;

// The engine stand-in, the Locator and the view pool are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
