/*
 * Base for scenes that own exactly one view. A subclass calls CreateView once, usually from its
 * constructor, and the scene lifecycle then hides the view on pause, shows it on resume, and hides
 * and returns it to the pool on drop. Named memoizing caches, with or without a key, live as long
 * as the scene instance.
 */
using System;
using Assets.game.views;
using DraneTro.Unity;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.game.scenes {
    internal abstract class SingleViewScene<TView, TViewModel> : AppSceneBase where TView : UIAnimatedView<TViewModel> {
        private TView m_view;
        private readonly IAppContext m_context = Locator.Resolve<IAppContext>();
        private readonly Dictionary<string, Dictionary<object, object>> m_dictCache = new Dictionary<string, Dictionary<object, object>>();
        private readonly Dictionary<string, object> m_cache = new Dictionary<string, object>();

        public IAppContext context {
            get { return m_context; }
        }

        /// <summary>
        /// Throws until CreateView has run, so subclasses cannot reach the view before it exists.
        /// </summary>
        public TView view {
            get {
                if(m_view == null) {
                    throw new InvalidOperationException("Cannot assecc view until CreateView() call");
                }
                return m_view;
            }
        }

        protected void CreateView(string viewPrefabPath, TViewModel viewModel) {
            if(m_view != null) {
                throw new InvalidOperationException("View already created");
            }

            m_view = UIViews.Resolve<TView, TViewModel>(viewPrefabPath, viewModel);
            m_view.Show();
        }

        /// <summary>
        /// OnDrop, OnPause and OnResume use m_view directly, so they require CreateView to have run
        /// first.
        /// </summary>
        protected override void OnDrop() {
            base.OnDrop();
            m_view.HideAndDrop();
        }

        protected override void OnPause() {
            base.OnPause();
            m_view.Hide();
        }

        protected override void OnResume() {
            base.OnResume();
            m_view.Show();
        }

        /// <summary>
        /// Two-level cache: cacheName selects an inner dictionary and key selects the value. The
        /// factory runs only on a miss, and its result, null included, is stored. Reusing a
        /// cacheName with a different T makes the cast below throw InvalidCastException.
        /// </summary>
        protected T Cached<TKey, T>(string cacheName, TKey key, Func<TKey, T> factory) {
            Dictionary<object, object> cache;
            if(!m_dictCache.TryGetValue(cacheName, out cache)) {
                m_dictCache.Add(cacheName, cache = new Dictionary<object, object>());
            }

            object value;
            if(!cache.TryGetValue(key, out value)) {
                value = factory.Invoke(key);
                cache.Add(key, value);
            }
            return (T)value;
        }

        /// <summary>
        /// Same memoization without a key, so the factory runs at most once per cacheName.
        /// </summary>
        protected T Cached<T>(string cacheName, Func<T> factory) {
            object value;
            if(!m_cache.TryGetValue(cacheName, out value)) {
                m_cache.Add(cacheName, value = factory.Invoke());
            }
            return (T)value;
        }
    }
}
