/*
 * Shows the starter pack offer, with title, ticket text, price and knife sprite taken from the
 * model's atoms, and buy and close buttons that invoke the model's actions. StarterpackViewModel
 * is a plain settable holder, so a caller builds the view's model by assigning atoms and
 * callbacks.
 */
using System;
using DraneTro.Async;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.game.views.starterpack {
    public interface IStarterpackViewModel {
        IAtom<string> title { get; }
        IAtom<string> price { get; }
        IAtom<string> tickets { get; }
        IAtom<Sprite> knifeIcon { get; }
        Action onCloseClick { get; }
        Action onBuyClick { get; }
    }

    public class StarterpackViewModel : IStarterpackViewModel {
        public IAtom<string> title { get; set; }
        public IAtom<string> price { get; set; }
        public IAtom<string> tickets { get; set; }
        public IAtom<Sprite> knifeIcon { get; set; }
        public Action onCloseClick { get; set; }
        public Action onBuyClick { get; set; }
    }

    public class StarterpackView : UIAnimatedView<IStarterpackViewModel> {
        public TMP_Text m_title;
        public TMP_Text m_tickets;
        public Image m_knifeIcon;
        public Button m_buyButton;
        public TMP_Text m_price;
        public Button m_closeButton;

        protected override void Awake() {
            base.Awake();
            // Both actions are read when clicked, so they can be assigned after Awake. One that is
            // still unassigned is null, and invoking it throws NullReferenceException.
            m_buyButton.onClick.AddListener(() => model.onBuyClick());
            m_closeButton.onClick.AddListener(() => model.onCloseClick());
        }

        protected override void Render() {
            m_title.text = model.title.value;
            m_tickets.text = model.tickets.value;
            // A null sprite is assigned as is; unlike StoreGrabView, this view never hides the
            // image.
            m_knifeIcon.sprite = model.knifeIcon.value;
            m_price.text = model.price.value;
        }
    }
}
