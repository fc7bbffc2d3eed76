using Xunit;

// The engine stand-in keeps its state in statics: one game at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
