/*
 * Holds one process-wide ITreehouseClient that callers set and read; it is null until assigned.
 */
namespace TreehouseObjectLib
{
    public static class TreehouseClient
    {
        public static ITreehouseClient Client { get; set; }
    }
}
