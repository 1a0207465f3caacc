namespace FileHandingUtils
{
    /// <summary>What a document walk reads of each document.</summary>
    public enum TraversalType : byte
    {
        None = 0,
        References = 1
    }

    /// <summary>Which kinds of file a document walk opens in turn.</summary>
    public enum ReadFileTypes : byte
    {
        None = 0
    }
}
