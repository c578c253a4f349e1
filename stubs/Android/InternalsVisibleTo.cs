// Lets the Android launcher's stand-in (stubs/Host) and the tests play the OS's part: the internal
// Activity.Perform* lifecycle calls and AndroidEnvironment.RaiseUnhandledException.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Host")]
[assembly: InternalsVisibleTo("Fenvivel.Tests")]
