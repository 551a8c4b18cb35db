/*
 * Renders a grab card from a StoreGrabModel. Which of the knife image, level preview or currency
 * texts appear follows only from which sprite atoms are null. The grab button forwards the
 * pointer's screen position to onGrab. StoreGrabModel is a plain settable holder filled by the
 * caller.
 */
using System;
using DraneTro.Async;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.game.views.storeGrab {
    public interface IStoreGrabModel {
        IAtom<string> title { get; }
        IAtom<string> currencyAmount { get; }
        IAtom<string> currencyIcon { get; }
        IAtom<Sprite> knifeIcon { get; }
        IAtom<Sprite> levelPreview { get; }
        Action<Vector2> onGrab { get; }
    }

    public class StoreGrabModel : IStoreGrabModel {
        public IAtom<string> title { get; set; }
        public IAtom<string> currencyAmount { get; set; }
        public IAtom<string> currencyIcon { get; set; }
        public IAtom<Sprite> knifeIcon { get; set; }
        public IAtom<Sprite> levelPreview { get; set; }
        public Action<Vector2> onGrab { get; set; }
    }

    /// <summary>
    /// One award to pick up: a knife, a level, or else an amount of the named currency.
    /// </summary>
    public class StoreGrabView : UIAnimatedView<IStoreGrabModel> {
        public TMP_Text m_title;
        public TMP_Text m_currencyAmount;
        public TMP_Text m_currencyIcon;
        public Image m_knifeIcon;
        public Image m_levelPreview;
        public Button m_grabButton;

        protected override void Awake() {
            base.Awake();
            // The tap position lets the currency fly from where the player pressed.
            m_grabButton.onClick.AddListener(() => {
                // Input.mousePosition is a Vector3 in screen pixels; its z part is dropped.
                var p = Input.mousePosition;
                model.onGrab(new Vector2(p.x, p.y));
            });
        }

        protected override void Render() {
            m_title.text = model.title.value;
            var knife = model.knifeIcon.value;
            var level = model.levelPreview.value;
            m_knifeIcon.gameObject.SetActive(knife != null);
            m_knifeIcon.sprite = knife;
            m_levelPreview.gameObject.SetActive(level != null);
            m_levelPreview.sprite = level;
            // Currency shows only when neither sprite is set. A knife with no level gives currency
            // false and shows the knife alone; both sprites set show both images and no currency.
            var currency = knife == null && level == null;
            m_currencyAmount.gameObject.SetActive(currency);
            m_currencyIcon.gameObject.SetActive(currency);
            // The texts are set even while hidden, so they are current when a later render shows
            // them.
            m_currencyAmount.text = model.currencyAmount.value;
            m_currencyIcon.text = model.currencyIcon.value;
        }
    }
}
