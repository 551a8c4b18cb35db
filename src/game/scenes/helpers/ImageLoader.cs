/*
 * Caches one texture atom per URL, so all callers asking for the same URL share one download and
 * its result. A LoaderAtom starts a UnityWebRequest only when it becomes active and has neither a
 * texture nor a request in flight. It polls that request each late update and stores the
 * downloaded texture in a holder that the atom's pull function reads. The request is torn down
 * when it finishes or when the atom goes inactive.
 */
using System.Collections.Generic;
using DraneTro.Async;
using DraneTro.Logging;
using DraneTro.Signals;
using DraneTro.Unity;
using UnityEngine;
using UnityEngine.Networking;
namespace Assets.game.scenes.helpers
{
    public static class ImageLoader
    {
        private static readonly ILog m_log = LogManager.GetLogger(typeof(ImageLoader));
        private static readonly Dictionary<string, Atom<Texture2D>> m_atoms = new Dictionary<string, Atom<Texture2D>>();

        public static IAtom<Texture2D> Get(string url)
        {
            // A null URL is cached under the empty-string key. The IsNullOrEmpty check in OnActive
            // keeps such an atom from ever downloading.
            url = url ?? string.Empty;

            Atom<Texture2D> atom;
            if (!m_atoms.TryGetValue(url, out atom))
                m_atoms.Add(url, atom = new LoaderAtom(url));

            return atom;
        }

        private class LoaderAtom : SimpleAtom<Texture2D>
        {
            private readonly string m_url;
            private readonly Holder m_holder;
            private UnityWebRequest m_request;

            public LoaderAtom(string url)
                : this(url, new Holder())
            { }

            /// <summary>
            /// The holder is created before the base constructor runs so that the pull lambda can
            /// capture it. The pull returns the holder's texture, which is null until a download
            /// succeeds.
            /// </summary>
            private LoaderAtom(string url, Holder holder) : base(new AtomPull<Texture2D>(next => holder.texture), false)
            {
                m_holder = holder;
                m_url = url;
            }
            
            protected override void OnActive()
            {
                base.OnActive();

                // The three checks prevent a second request while one is pending, skip URLs
                // already loaded, and skip empty URLs.
                if (m_request == null && m_holder.texture == null && !string.IsNullOrEmpty(m_url))
                {
                    m_request = UnityWebRequestTexture.GetTexture(m_url);
                    m_request.Send();
                    Engine.lateUpdate.Connect(OnUpdate, -1);
                }
            }

            protected override void OnInactive()
            {
                base.OnInactive();

                // Going inactive mid-download drops the request. The texture is still null, so the
                // next activation starts a new one.
                if (m_request != null)
                    CleanUp();
            }

            private void OnUpdate(object[] args)
            {
                if (!m_request.isDone)
                    return;

                try
                {
                    // After a network error nothing is stored, so a later activation tries again.
                    if (m_request.isNetworkError)
                        m_log.WarnFormat("Faled to load {0}", m_url);
                    else
                    {
                        m_holder.texture = DownloadHandlerTexture.GetContent(m_request);
                        Update(true);
                    }
                }
                finally
                {
                    // Cleanup runs in finally, so polling stops and the request is disposed even
                    // if reading the texture throws.
                    CleanUp();
                }
            }

            private void CleanUp()
            {
                Engine.lateUpdate.Disconnect(OnUpdate);
                m_request.Dispose();
                m_request = null;
            }

            private class Holder
            {
                public Texture2D texture;
            }
        }
    }
}
