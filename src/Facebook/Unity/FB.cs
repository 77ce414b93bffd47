/*
 * Declares the platform, HTTP method, dialog mode and action type enums, the delegates for
 * initialization and visibility changes, and the result interfaces that calls return. Every result
 * interface extends IResult, which carries the error, raw text, parsed dictionary and cancelled
 * flag. Each one then adds its own fields, such as a token, post id or request id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public enum FacebookUnityPlatform
    {
        Unknown,
        Android,
        IOS,
        WebGL,
        WebPlayer
    }

    public delegate void InitDelegate();

    /// <summary>
    /// isUnityShown tells the handler which visibility state applies after the change.
    /// </summary>
    public delegate void HideUnityDelegate(bool isUnityShown);

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    /// <summary>
    /// The constraint means a callback only ever receives an IResult-derived type, so Error and
    /// Cancelled can be checked before the specific fields.
    /// </summary>
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum OGActionType
    {
        SEND,
        ASKFOR,
        TURN
    }
    public enum ShareDialogMode
    {
        AUTOMATIC,
        NATIVE,
        WEB,
        FEED
    }

    public interface IAccessTokenRefreshResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IAppLinkResult : IResult
    {
        string Url { get; }
        string TargetUrl { get; }
        string Ref { get; }
        IDictionary<string, object> Extras { get; }
    }

    public interface IAppRequestResult : IResult
    {
        string RequestID { get; }

        IEnumerable<string> To { get; }
    }

    public interface IGraphResult : IResult
    {
        IList<object> ResultList { get; }

        Texture2D Texture { get; }
    }

    public interface IGroupCreateResult : IResult
    {
        string GroupId { get; }
    }

    /// <summary>
    /// A CallbackId is the only member this interface adds to IResult.
    /// </summary>
    internal interface IInternalResult : IResult
    {
        string CallbackId { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IResult
    {
        string Error { get; }

        IDictionary<string, object> ResultDictionary { get; }

        string RawResult { get; }

        bool Cancelled { get; }
    }

    public interface IShareResult : IResult
    {
        string PostId { get; }
    }
}
