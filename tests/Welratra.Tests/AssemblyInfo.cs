// The library keeps static state and fixed ports: one running system per test process, one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
[assembly: Xunit.TestCaseOrderer("Welratra.Tests.DeclarationOrderer", "Welratra.Tests")]
