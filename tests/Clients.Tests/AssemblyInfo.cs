// The log-on and licence tests share the product's registry key (kept in files by Mono): run them one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
