/*
 * Caches avatar texture loads by URL in a static dictionary so each URL is requested only once.
 * Later callers for the same URL either get the sprite at once or are added as listeners on the
 * pending task. One MonoBehaviour host, found in the scene or else created and kept across scene
 * loads, is passed to each new task.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Project.Script.AvatarsCache {
    public class AvatarsCacheManager : MonoBehaviour {
        private static readonly Dictionary<string, LoadTextureTask> Tasks = new Dictionary<string, LoadTextureTask>();
        private static AvatarsCacheManager _instance;


        /// <summary>
        /// Finds or creates the host only when no instance is held yet, so a scene-placed manager
        /// takes precedence over a created one.
        /// </summary>
        private static void GetInstance() {
            if(_instance == null) {
                _instance = FindObjectOfType<AvatarsCacheManager>();
                if(_instance == null) {
                    GameObject gameObject = new GameObject("AvatarsCacheManager", typeof(AvatarsCacheManager));
                    _instance = gameObject.GetComponent<AvatarsCacheManager>();
                    DontDestroyOnLoad(_instance);
                }
            }
        }

        [Obsolete("Use ImageLoader.Get() instead")]
        public static void Load(string url, Action<Sprite> onLoadAvatars, out LoadTextureTask awaitTask) {
            if(Tasks.ContainsKey(url)) {
                LoadTextureTask  task = Tasks[url];

                if(task.IsTextureLoaded) {
                    if(onLoadAvatars != null) {
                        onLoadAvatars(task.Sprite);
                    }
                } else {
                    task.AddListener(onLoadAvatars);
                }

                // Only the call that starts a load gets the task back; repeat callers for a known
                // URL receive null.
                awaitTask = null;
                return;
            }

            GetInstance();

            // The task is stored before loading starts, so a second call during loading takes the
            // listener branch instead of loading again.
            LoadTextureTask loadTask = Tasks[url] = new LoadTextureTask(url, _instance);

            loadTask.AddListener(onLoadAvatars);

            loadTask.TryLoad(url);
            awaitTask = loadTask;
        }
    }
}
