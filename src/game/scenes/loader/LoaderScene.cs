/*
 * Shows the loader view while a caller-supplied loading action runs, then hides and drops the view
 * once the action's future completes.
 */
using System;
using Assets.game.views.loader;
using DraneTro.Async;
using DraneTro.Unity;

namespace Assets.game.scenes.loader
{
    class LoaderScene : SingleViewScene<LoaderView, LoaderViewModel>
    {
        public LoaderScene()
        {
            CreateView(Defines.UI.Loader, CreateLoaderViewModel());
        }

        /// <summary>
        /// The steps run in sequence: show the view, run the action with a progress callback, then
        /// hide and drop the view. The returned future follows that whole chain.
        /// </summary>
        public Future Load(Func<Action<float>,Future> action)
        {
            return Future.Value()
                         .Then(() => view.Show())
                         .Then(() => action(OnProgressChanged))
                         .Then(() => view.HideAndDrop());
        }

        private void OnProgressChanged(float progress)
        { }

        private LoaderViewModel CreateLoaderViewModel()
        {
            return new LoaderViewModel();
        }
    }
}
