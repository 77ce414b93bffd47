using OBDALIA.Utils;

namespace OBDALIA.Renrevel
{
    /// <summary>
    /// A backend call in flight: Done once answered; then either Error or Response is set.
    /// </summary>
    public interface IAsyncAPICall<TPayload> : IAsyncOp
    {
        bool HasError { get; }
        APIError Error { get; }
        bool HasResponse { get; }
        TPayload Response { get; }
    }
}
