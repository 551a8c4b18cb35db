/*
 * Shows one award to be collected. The overlay flag picks the prefab; the model shows the amount
 * and the currency key, plus a knife or level preview only when the award has that type; and a
 * theme plays while the scene is open. Grabbing passes gold and tickets to SimulateCurrency with
 * the tap position, and activates knives and levels through commands. It then stops the theme and
 * runs the caller's callback, leaving the caller to close the scene.
 */
using Assets.game.commands;
using Assets.game.model.shared.award;
using Assets.game.views.storeGrab;
using DraneTro.Unity;
using UnityEngine;
using Assets.game.logic.knivesRepo;
using Assets.game.logic.levelsRepo;
using Assets.game.scenes.commands;
using DraneTro.Async;
using DraneTro.Audio;
using DraneTro.resources;

namespace Assets.game.scenes.storeGrab {
    internal class StoreGrabScene : SingleViewScene<StoreGrabView, IStoreGrabModel> {
        private readonly AwardDef m_def;
        private readonly System.Action m_onGrab;
        private readonly ResourcesService m_resources = Locator.Resolve<ResourcesService>();
        private readonly KnivesRepo m_knivesRepo = Locator.Resolve<KnivesRepo>();
        private readonly LevelsRepo m_levelsRepo = Locator.Resolve<LevelsRepo>();
        private readonly AudioPlayer m_theme = Audio.GetPlayer(Defines.Audio.STORE_GRAB);

        public StoreGrabScene(string title, AwardDef def, System.Action onGrab, bool overlay) {
            m_def = def;
            m_onGrab = onGrab;
            // overlay true uses the StoreGrab prefab, and false uses QuestGrab.
            CreateView(overlay ? Defines.UI.StoreGrab : Defines.UI.QuestGrab, new StoreGrabModel() {
                title = Atom.Value(title),
                currencyAmount = Atom.Func(() => DraneTro.Localization.Localization.Localize("AWARD_AMOUNT", "num", m_def.amount)),
                currencyIcon = Atom.Value(AwardUtils.GetAwardTypeKey(m_def.type)),
                knifeIcon = Atom.Func(() => m_def.type == AwardType.Knife ? m_resources.LoadSprite(m_knivesRepo.GetKnife(m_def.awardKey).preview) : null),
                levelPreview = Atom.Func(() => m_def.type == AwardType.Level ? m_resources.LoadSprite(m_levelsRepo.GetLevel(m_def.awardKey).preview) : null),
                onGrab = Grab
            });
            m_theme.Play();
        }

        protected override void OnDrop() {
            base.OnDrop();
            // The theme is stopped here and in Grab, so it ends whether the player grabs first or
            // the scene is dropped first.
            m_theme.Stop();
        }

        private void Grab(Vector2 position) {
            // Award types not listed do nothing here but still stop the theme and invoke the
            // callback.
            switch(m_def.type) {
                case AwardType.Gold:
                    SimulateCurrency("gold", m_def.amount, position);
                    break;
                case AwardType.Ticket:
                    SimulateCurrency("ticket", m_def.amount, position);
                    break;
                case AwardType.Knife:
                    context.ExecuteCommand(new ActivateKnifeCommand(m_def.awardKey));
                    break;
                case AwardType.Level:
                    context.ExecuteCommand(new ActivateLevelCommand(m_def.awardKey));
                    break;
            }
            m_theme.Stop();
            // onGrab must not be null, since it is invoked without a check.
            m_onGrab.Invoke();
        }
    }
}
