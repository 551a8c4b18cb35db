using DraneTro.Async;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.game.views.game {
    public interface ISpeedModel {
        IAtom<bool> available { get; }
        IAtom<bool> selected { get; }
        void OnClick();
    }

    public class SpeedModel : ISpeedModel {
        public IAtom<bool> available { get; set; }
        public IAtom<bool> selected { get; set; }
        public Action onClick { get; set; }

        public void OnClick() {
            onClick();
        }
    }

    /// <summary>
    /// One speed of the picker: its button shows while the picker is open and the knife has this
    /// speed; the mark shows the speed in play.
    /// </summary>
    public class SpeedView : UIView<ISpeedModel> {
        public Button m_button;
        public GameObject m_selected;

        readonly Atom<bool> m_opened = Atom.Value(false);

        protected override void Awake() {
            base.Awake();
            // Named after its view (m_speedViews1 is speed 2), so each speed is clickable by name.
            m_button.name = name;
            m_button.onClick.AddListener(() => model.OnClick());
        }

        public void SetOpened(bool opened) {
            m_opened.value = opened;
        }

        protected override void Render() {
            m_button.gameObject.SetActive(m_opened.value && model.available.value);
            m_selected.SetActive(model.selected.value);
        }
    }
}
