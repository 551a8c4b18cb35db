/*
 * Shows the next quest's description and number, both as ready-made strings from atoms of its
 * model.
 */
using DraneTro.Async;
using TMPro;

namespace Assets.game.views.questNext {
    public class QuestNextViewModel {
        public IAtom<string> questDesc { get; set; }
        public IAtom<string> questNumber { get; set; }
    }

    public class QuestNextView : UIAnimatedView<QuestNextViewModel> {
        public TMP_Text m_questDesc;
        public TMP_Text m_questNumber;

        protected override void Render() {
            m_questDesc.text = model.questDesc.value;
            m_questNumber.text = model.questNumber.value;
        }
    }
}
