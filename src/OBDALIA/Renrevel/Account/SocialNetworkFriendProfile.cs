/*
 * A friend's social network profile that can hand out the friend's picture as a Unity texture. The
 * picture is either given up front or downloaded from a URL in a coroutine. The _imageDone flag
 * records that the attempt finished, so later calls reuse the cached result.
 */
using System.Collections;
using OBDALIA.Renrevel;
using UnityEngine;

namespace OBDALIA.Renrevel.Account
{
    // Info representing a friend profile from a given social network
    public class SocialNetworkFriendProfile : SocialNetworkProfile, ISocialNetworkProfile, ISocialNetworkFriendProfile
    {
        protected string _imageUrl;
        protected Texture2D _image;
        /// <summary>
        /// True once an image is known or a download attempt has ended, whether or not it
        /// succeeded.
        /// </summary>
        protected bool _imageDone;

        public SocialNetworkFriendProfile(string uid, string name, string imageUrl)
            : base(uid, name)
        {
            _imageUrl = imageUrl;
        }

        public SocialNetworkFriendProfile(string uid, string name, Texture2D image)
            : base(uid, name)
        {
            _image = image;
            _imageDone = true;
        }

        public IAsyncRoutine<Texture2D> GetImage()
        {
            return new AsyncRoutine<Texture2D>(GetImageCoroutine());
        }

        /// <summary>
        /// A failed request, or a null or empty URL, still sets _imageDone and leaves _image null,
        /// so later calls return null without retrying. Two routines started before the first one
        /// finishes each issue their own download.
        /// </summary>
        protected IEnumerator GetImageCoroutine()
        {
            if (!_imageDone)
            {
                if (!string.IsNullOrEmpty(_imageUrl))
                {
                    WWW imageLoader = new WWW(_imageUrl);
                    // Yielding the WWW object suspends the coroutine until the download completes.
                    yield return imageLoader;
                    if (string.IsNullOrEmpty(imageLoader.error))
                    {
                        _image = imageLoader.texture;
                    }
                }
                _imageDone = true;
            }

            // The last value yielded is the texture, or null when none was loaded.
            yield return _image;
        }
    }
}
