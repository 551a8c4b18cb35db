/*
 * Shows a completed quest's title, read from the single atom of its model.
 */
using DraneTro.Async;
using TMPro;

namespace Assets.game.views.questCompleted {
    public class QuestCompletedViewModel {
        public IAtom<string> questTitle { get; set; }
    }

    public class QuestCompletedView : UIAnimatedView<QuestCompletedViewModel> {
        public TMP_Text m_questTitle;

        protected override void Render() {
            m_questTitle.text = model.questTitle.value;
        }
    }
}
