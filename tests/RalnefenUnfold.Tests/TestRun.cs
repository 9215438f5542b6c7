// The tests share the process's registry store, settings singletons and current folder, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
