/*
 * Pools UI view GameObjects per prefab path. Resolve pops a pooled instance or instantiates the
 * prefab, records the path the view came from and binds the model; Drop looks that path up, pushes
 * the GameObject back onto its stack and resets the model. Prefabs are loaded once from Resources
 * and cached. PreloadAsync can fill that cache, plus one pooled instance per path, ahead of time
 * by coroutine. The extension methods wrap Drop in a Future, and HideAndDrop waits for the hide
 * first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.game.views;
using DraneTro.Async;
using DraneTro.Unity;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.game.scenes {
    public static class UIViewsExtensions {
        /// <summary>
        /// A null view yields an already completed Future instead of reaching UIViews.Drop, which
        /// throws on null.
        /// </summary>
        public static Future Drop(this IView view) {
            if(view == null) {
                return Future.Value();
            }
            return Future.Sync(() => UIViews.Drop(view));
        }

        public static Future HideAndDrop(this IAnimatedView view) {
            if(view == null) {
                return Future.Value();
            }
            return view.Hide().Then(() => UIViews.Drop(view));
        }
    }

    public static class UIViews {
        public static Transform root { get; set; }

        private static readonly Dictionary<string, GameObject> m_prefabs = new Dictionary<string, GameObject>();
        private static readonly Dictionary<IView, string> m_pathes = new Dictionary<IView, string>();
        private static readonly Dictionary<string, Stack<GameObject>> m_gameObjects = new Dictionary<string, Stack<GameObject>>();

        /// <summary>
        /// Returns a poll function that reports true until every listed path has been processed, so
        /// a caller can wait on it frame by frame.
        /// </summary>
        public static Func<bool> PreloadAsync(List<string> prefabPathes) {
            var loading = true;
            Engine.StartCoroutine(PreloadAsyncInternal(prefabPathes, () => {
                loading = false;
            }));
            return () => loading;
        }

        /// <summary>
        /// Paths load one after another, because each nested coroutine must finish before the next
        /// starts.
        /// </summary>
        private static IEnumerator PreloadAsyncInternal(List<string> prefabPatches, Action callback) {
            foreach(var path in prefabPatches) {
                yield return PreloadAsyncInternal(path);
            }
            callback.Invoke();
        }

        public static TView Resolve<TView, TModel>(string prefabPath, TModel model, Transform root = null) where TView : IView<TModel> {
            if(prefabPath == null) {
                throw new ArgumentNullException("prefabPath");
            }
            if(model == null) {
                throw new ArgumentNullException("model");
            }
            // An explicit root wins; otherwise the shared static root is used.
            root = root ?? UIViews.root;

            TView view;
            Stack<GameObject> stack;
            // A pooled instance is reparented only when its parent differs, and passing false
            // keeps its local layout values.
            if(m_gameObjects.TryGetValue(prefabPath, out stack) && stack.Count > 0) {
                view = stack.Pop().GetComponent<TView>();
                if(view.rectTransform.parent != root) {
                    view.rectTransform.SetParent(root, false);
                }
            } else {
                var prefab = LoadPrefab(prefabPath);
                // New instances start inactive, matching pooled ones.
                var go = Object.Instantiate(prefab, root, false);
                go.SetActive(false);
                view = go.GetComponent<TView>();
                if(view == null) {
                    throw new Exception(typeof(TView).Name + " not attached to " + prefabPath);
                }
            }
            // Add throws if this view is already registered, so a view must be dropped before it
            // can be resolved again.
            m_pathes.Add(view, prefabPath);
            // Moving the view to the last sibling draws it above its siblings.
            view.rectTransform.SetAsLastSibling();
            view.SetModel(model);
            return view;
        }

        public static void Drop<TView>(TView view) where TView : IView {
            if(view == null) {
                throw new ArgumentNullException("view");
            }

            string prefabPath;
            // Views not resolved here, or already dropped, are ignored, so a second Drop does
            // nothing.
            if(!m_pathes.TryGetValue(view, out prefabPath)) {
                return;
            }

            m_pathes.Remove(view);
            ReturnGO(prefabPath, view.rectTransform.gameObject);
            view.ResetModel();
        }

        private static void ReturnGO(string prefabPath, GameObject gameObject) {
            Stack<GameObject> stack;
            if(!m_gameObjects.TryGetValue(prefabPath, out stack)) {
                m_gameObjects.Add(prefabPath, stack = new Stack<GameObject>());
            }
            stack.Push(gameObject);
        }

        private static GameObject LoadPrefab(string prefabPath) {
            GameObject prefab;
            if(!m_prefabs.TryGetValue(prefabPath, out prefab)) {
                // A missing prefab is logged once and cached as null, so later calls return null
                // without trying the load again.
                prefab = Resources.Load<GameObject>(prefabPath);
                if(prefab == null) {
                    Debug.LogErrorFormat("prefab {0} not exists", prefabPath);
                }
                m_prefabs.Add(prefabPath, prefab);
            }
            return prefab;
        }

        private static IEnumerator PreloadAsyncInternal(string prefabPath) {
            var create = false;
            if(!m_prefabs.ContainsKey(prefabPath)) {
                var request = Resources.LoadAsync(prefabPath);

                yield return request;

                // Checked again after the await, because LoadPrefab may have cached this path
                // during the yield and Add would then throw on a duplicate key.
                if(!m_prefabs.ContainsKey(prefabPath)) {
                    create = true;
                    m_prefabs.Add(prefabPath, (GameObject)request.asset);
                }

            }
            // A missing prefab stays cached as null and is not instantiated, so the preload ends.
            if(create && m_prefabs[prefabPath] != null) {
                var prefab = m_prefabs[prefabPath];
                // One spare inactive instance is created, and it is pooled one frame later.
                var gameObject = Object.Instantiate(prefab, root, false);
                gameObject.SetActive(false);
                yield return null;
                ReturnGO(prefabPath, gameObject);
            }
        }
    }
}
