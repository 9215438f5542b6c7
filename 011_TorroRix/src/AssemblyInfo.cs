using System.Runtime.CompilerServices;

// The COM interfaces and RECT are internal (a host reaches them through COM); the host example and
// the tests call them directly.
[assembly: InternalsVisibleTo("TorroRix.Example")]
[assembly: InternalsVisibleTo("RalnefenUnfold.Tests")]
