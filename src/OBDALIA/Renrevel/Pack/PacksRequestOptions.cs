namespace OBDALIA.Renrevel.Pack
{
    /// <summary>
    /// One page of the pack list: the first record and the page size.
    /// </summary>
    public class PacksRequestOptions
    {
        public int start;
        public int limit;
    }
}
