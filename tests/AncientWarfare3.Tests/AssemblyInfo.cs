using Xunit;

// The engine stand-in keeps one world (objects, scenes, time) per process: tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
