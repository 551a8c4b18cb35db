/*
 * Implements the game-speed tutorial model interface with only an empty constructor, holding no
 * state of its own.
 */
using Assets.game.models.userStat;
using Assets.game.scenes.mainMenu.parts.gameSpeedView;
using Assets.game.scenes.shared;
using Assets.game.views.gameSpeedTutorial;

namespace Assets.game.scenes.game {

    class GameSpeedTutorialModel : IGameSpeedTutorialModel {

        public GameSpeedTutorialModel() {
        }

    }
}
