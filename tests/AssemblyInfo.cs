using Xunit;

// The format register and the stand-in server are process-wide; tests share them one at a time.
[assembly: CollectionBehavior( DisableTestParallelization = true )]
