using Xunit;

// Mono's Windows Forms runs one UI driver for the whole process: tests that build forms and
// controls must not run on several threads at once, so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
