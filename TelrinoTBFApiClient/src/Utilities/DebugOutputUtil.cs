/*
 * WriteLine ignores its argument; calling it produces no output.
 */
namespace Telrino.TBF.ApiClient.Utilities
{
    public static class DebugOutputUtil
    {
        public static void WriteLine(string output)
        {
        }
    }
}
