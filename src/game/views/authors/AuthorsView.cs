/*
 * Empty view and view model types with no members; all view behavior comes from UIAnimatedView.
 */
using UnityEngine;

namespace Assets.game.views.authors {
    public sealed class AuthorsView : UIAnimatedView<IAuthorsViewModel> {
    }

    public class AuthorsViewModel : IAuthorsViewModel {
    }
}
