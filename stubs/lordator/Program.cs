// Stand-in for lordator.exe, the [Normetor]Mail app, which this project only installs: it stays
// running until it is ended, so that the installer has a running copy to close.
using System.Threading;

static class Program {
    static void Main() {
        Thread.Sleep(Timeout.Infinite);
    }
}
