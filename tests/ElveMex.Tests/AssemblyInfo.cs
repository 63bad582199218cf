using Xunit;

// Xamarin.Forms keeps its state in statics: every test runs alone.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
