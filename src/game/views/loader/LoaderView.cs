namespace Assets.game.views.loader {
    public class LoaderViewModel {
    }

    /// <summary>
    /// Splash shown while the app preloads; it has no bindings.
    /// </summary>
    public class LoaderView : UIAnimatedView<LoaderViewModel> {
    }
}
