using Xunit;

// The forms under test share one Mono WinForms driver and the stand-ins share fixed addresses: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
