using Xunit;

// The phones share the office's queues: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
