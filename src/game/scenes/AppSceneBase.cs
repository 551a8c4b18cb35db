using System;
using System.Collections.Generic;
using DraneTro.Async;
using DraneTro.Unity;
using UnityEngine;

namespace Assets.game.scenes {
    /// <summary>
    /// Base of every app scene: queued steps, the router's lifecycle calls and the shared top bar.
    /// </summary>
    internal abstract class AppSceneBase : IAppScene {
        private readonly IAppRouter m_router = Locator.Resolve<IAppRouter>();
        private readonly Queue<Func<Future>> m_steps = new Queue<Func<Future>>();
        private App m_app;
        private bool m_running;
        private bool m_dropped;

        protected IAppRouter router {
            get { return m_router; }
        }

        /// <summary>
        /// Null leaves the top bar's flag as the scene below set it.
        /// </summary>
        protected virtual bool? backButtonVisible {
            get { return null; }
        }

        protected virtual bool? ticketsVisible {
            get { return null; }
        }

        protected virtual bool? goldVisible {
            get { return null; }
        }

        /// <summary>
        /// Opening gives the scene its app; steps queued before that start now.
        /// </summary>
        public void SetApp(App app) {
            m_app = app;
            ApplyTopBar();
            Next();
        }

        public void Back() {
            OnBack();
        }

        internal void Pause() {
            OnPause();
        }

        internal void Resume() {
            ApplyTopBar();
            OnResume();
        }

        internal void Drop() {
            m_dropped = true;
            m_steps.Clear();
            OnDrop();
        }

        protected virtual void OnDrop() {
        }

        protected virtual void OnPause() {
        }

        protected virtual void OnResume() {
        }

        protected virtual void OnBack() {
            router.RouteBack(this);
        }

        /// <summary>
        /// Steps run one after another, each once the previous step's future completes; the
        /// condition is checked when the step's turn comes.
        /// </summary>
        protected void Execute(Func<bool> condition, Func<Future> step) {
            m_steps.Enqueue(() => condition() ? step() : Future.Value());
            Next();
        }

        protected void Execute(Func<Future> step) {
            Execute(() => true, step);
        }

        protected void FreezeAmounts() {
            m_app.currencies.FreezeAmounts();
        }

        protected void UpdateAmounts() {
            m_app.currencies.UpdateAmounts();
        }

        /// <summary>
        /// The award is already in the account; the bar shows the new amount at once.
        /// </summary>
        protected void SimulateCurrency(string currency, int amount, Vector2 position) {
            UpdateAmounts();
        }

        private void ApplyTopBar() {
            var currencies = m_app.currencies;
            if(backButtonVisible.HasValue) {
                currencies.SetBackVisible(backButtonVisible.Value);
            }
            if(ticketsVisible.HasValue) {
                currencies.SetTicketVisible(ticketsVisible.Value);
            }
            if(goldVisible.HasValue) {
                currencies.SetGoldVisible(goldVisible.Value);
            }
        }

        private void Next() {
            if(m_running || m_app == null || m_dropped || m_steps.Count == 0) {
                return;
            }
            m_running = true;
            Future future;
            try {
                future = m_steps.Dequeue().Invoke();
            } catch(Exception e) {
                Debug.LogException(e);
                future = Future.Value();
            }
            future.Catch((Exception e) => Debug.LogException(e)).WhenComplete(() => {
                m_running = false;
                Next();
            });
        }
    }
}
