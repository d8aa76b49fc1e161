// The stand-in host is one process-wide scene: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
