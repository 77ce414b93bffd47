namespace OBDALIA.CCGEngine.Models
{
    /// <summary>
    /// Static data found by its Id in the data cache.
    /// </summary>
    public class DataModel
    {
        public string Id { get; set; }
    }
}
