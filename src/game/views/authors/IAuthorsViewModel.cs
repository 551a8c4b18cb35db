/*
 * A model interface for the authors view that declares no members.
 */
namespace Assets.game.views.authors {
    public interface IAuthorsViewModel {
    }
}
