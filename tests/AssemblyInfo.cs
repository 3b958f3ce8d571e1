using Xunit;

// the dialog tests look for the windows the script opens; no other test may show a form meanwhile
[assembly: CollectionBehavior(DisableTestParallelization = true)]
