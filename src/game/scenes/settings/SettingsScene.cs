/*
 * Backs the settings screen as its view model. Each label is a derived atom over audio mute state,
 * social login state, locale, config and the current quest. Clicks toggle audio groups, log in or
 * out, switch language, restore purchases or wipe saved data. Social state is refreshed in the
 * constructor, on resume and after each login or logout. A nested atom keeps the mute labels in
 * step with audio group changes.
 */
using Assets.game.scenes.commands;
using Assets.game.scenes.helpers;
using Assets.game.views.settings;
using DraneTro.Async;
using DraneTro.Audio;
using DraneTro.Config;
using DraneTro.Localization;
using DraneTro.Purchasing;
using DraneTro.Social;
using DraneTro.Storage;
using DraneTro.Unity;
using UnityEngine;

namespace Assets.game.scenes.settings
{
	internal class SettingsScene : SingleViewScene<SettingsView, ISettingsViewModel>, ISettingsViewModel
    {
        /// <summary>
        /// Drives the connected, connecting or disconnected label text.
        /// </summary>
        private enum SocialState
        {
            Disconnected,
            Connecting,
            Connected
        }

        private readonly IStorage m_storage = Locator.Resolve<IStorage>();
        /// <summary>
        /// A second storage, resolved by the local-storage service name; the reset action clears it
        /// too.
        /// </summary>
        private readonly IStorage m_localStorage = Locator.Resolve<IStorage>(Defines.ServiceNames.LocalStorage);
        private readonly IConfig m_config = Locator.Resolve<IConfig>();
        private readonly ISocialManager m_social = Locator.Resolve<ISocialManager>();
        private readonly IStore m_store = Locator.Resolve<IStore>();
        private readonly QuestHelper m_questHelper = new QuestHelper();

		public IAtom<string> lang { get; private set; }
		public IAtom<string> effects { get; private set; }
		public IAtom<string> sound { get; private set; }
		public IAtom<string> social { get; private set; }
		public IAtom<string> vk { get; private set; }
		public IAtom<string> versionInfo { get; private set; }
		public Atom<int> quality { get; private set; }

		private readonly AudioGroupMutedAtom m_isEffectsMuted;
        private readonly AudioGroupMutedAtom m_isMusicMuted;
        private readonly Atom<SocialState> m_socialState;
        private readonly Atom<SocialState> m_vkState;

		public SettingsScene()
        {
            m_isMusicMuted = new AudioGroupMutedAtom(Defines.AudioTags.MUSIC);
            m_isEffectsMuted = new AudioGroupMutedAtom(Defines.AudioTags.EFFECTS);
            m_socialState = Atom.Value(SocialState.Disconnected);
            m_vkState = Atom.Value(SocialState.Disconnected);
            // Seeds the social label from the current authentication before any atom reads it.
            UpdateSocialState();
			questTitle = Atom.Func(() => m_questHelper.GetQuestLocalizedTitle());
			questText = Atom.Func(() => m_questHelper.GetQuestLocalizedDescription());
			questNumber = Atom.Func(() => m_questHelper.GetQuestLocalizedProgress());
			questProgress = Atom.Func(() => m_questHelper.GetQuestProgress01());
			questCanClose = Atom.Func(() => m_questHelper.CanClose());
			// The locale code is upper-cased into a key, so "en" becomes "LANG_EN".
			lang = Atom.Func(() => Localization.Localize("LANG_" + Localization.currentLocale.ToUpper()));
            // Labels show On when the group is not muted.
            effects = Atom.Func(() => GetLocalizedOnOff(!m_isEffectsMuted.value));
            sound = Atom.Func(() => GetLocalizedOnOff(!m_isMusicMuted.value));
            social = Atom.Func(() =>
                {
                    switch (m_socialState.value)
                    {
                        case SocialState.Connected:
                            return Localization.Localize("SETTINGS_CONNECTED");
                        case SocialState.Connecting:
                            return Localization.Localize("SETTINGS_CONNECTING");
                        default:
                            return Localization.Localize("SETTINGS_DISCONNECTED");
                    }
                });
            vk = Atom.Func(() =>
            {
                switch (m_vkState.value)
                {
                    case SocialState.Connected:
                        return Localization.Localize("SETTINGS_CONNECTED");
                    case SocialState.Connecting:
                        return Localization.Localize("SETTINGS_CONNECTING");
                    default:
                        return Localization.Localize("SETTINGS_DISCONNECTED");
                }
            });
            versionInfo = Atom.Func(() => GetVersionInfo());
            // Holds 0 and is not changed by any code shown here.
            quality = Atom.Value(0);
            CreateView(Defines.UI.Settings, this);
        }

	    protected override bool? backButtonVisible => true;
		protected override bool? ticketsVisible    => false;
		protected override bool? goldVisible => false;

	    public IAtom<string>    questTitle    { get; private set; }
	    public IAtom<string>    questText     { get; private set; }
	    public IAtom<string>    questNumber   { get; private set; }
	    public IAtom<float>     questProgress { get; private set; }
	    public IAtom<bool>      questCanClose { get; private set; }

	    private string GetVersionInfo()
        {
            // Produces text like "v.APP (BUILD/VERSION)", from the application version and then
            // the config's build and version.
            return string.Format("v.{0} ({1}/{2})", Application.version, m_config.build, m_config.version);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Re-reads authentication on return to this screen, so changes made on other screens
            // show up.
            UpdateSocialState();
        }

        private void UpdateSocialState()
        {
            // Only Connected or Disconnected is set here; Connecting comes only from the click
            // handler.
            m_socialState.value = m_social.isAuthenticated ? SocialState.Connected : SocialState.Disconnected;
        }

        void ISettingsViewModel.OnSocialClick()
        {
            Future.Run(() =>
                {
                    // Shows Connecting while the command runs. The state is re-read afterwards
                    // instead of being assumed from which command ran.
                    m_socialState.value = SocialState.Connecting;
                    return m_social.isAuthenticated ? new LogoutCommand().Execute() : new LoginCommand().Execute();
                })
                .Then(() => UpdateSocialState());
        }

        void ISettingsViewModel.OnResetClick()
        {
            var title = Localization.Localize("RESETACCOUNT_TITLE");
            var message = Localization.Localize("RESETACCOUNT_DESC");
            var confirm = Localization.Localize("RESETACCOUNT_OK");
            var cancel = Localization.Localize("RESETACCOUNT_NO");
            router.Alert(title, message, true, confirm, cancel).Then(button =>
            {
                if (button == AlertButton.Positive)
                {
                    // Each storage is cleared and then saved, so the empty state persists before
                    // the application quits.
                    m_storage.DeleteAll();
                    m_storage.Save();
                    m_localStorage.DeleteAll();
                    m_localStorage.Save();
                    Application.Quit();
                }
            });
        }

        void ISettingsViewModel.OnAuthorsClick()
        {
            router.OpenAuthors();
        }

        void ISettingsViewModel.OnSoundClick()
        {
            // Flips the music group. The label updates through the atom's event subscription, not
            // through this call.
            Audio.SetGroupMuted(m_isMusicMuted.groupName, !m_isMusicMuted.value);
        }

        void ISettingsViewModel.OnEffectsClick()
        {
            Audio.SetGroupMuted(m_isEffectsMuted.groupName, !m_isEffectsMuted.value);
        }

        void ISettingsViewModel.OnRestoreClick()
        {
            // Reports the restored count in a popup; a StoreException is swallowed, so in that
            // case no popup appears.
            m_store.RestorePurchases()
                .Then(restoredCount =>
                    {
                        var title = Localization.Localize("RESTOREPURCHASES_TITLE");
                        var message = Localization.Localize("RESTOREPURCHASES_DESC", "num", restoredCount);
                        var confirm = Localization.Localize("RESTOREPURCHASES_OK");
                        return router.Alert(title, message, true, confirm, null);
                    })
                .Catch((StoreException ex) => { });
        }

        void ISettingsViewModel.OnLangClick()
        {
            // Toggles between ru and en; any other current locale switches to ru. The settings
            // screen is then opened again.
            Localization.SetLocale((Localization.currentLocale == "ru") ? "en" : "ru");
			router.OpenSettings();
        }

        void ISettingsViewModel.OnHomeClick()
        {
			// The home action is not supported here and throws whenever it is called.
			throw new System.NotSupportedException();
        }

        private static string GetLocalizedOnOff(bool on)
        {
            return Localization.Localize(on ? "SETTINGS_ON" : "SETTINGS_OFF");
        }

	    /// <summary>
	    /// Runs the quest completion command with the try-buy flag set.
	    /// </summary>
	    public void OnSkipQuestClick() => new CompleteQuestCommand().SetTryBuyCompletion(true).Execute();
	}

    sealed class AudioGroupMutedAtom : SimpleAtom<bool>
    {
        /// <summary>
        /// The initial value is the group's current mute state.
        /// </summary>
        public AudioGroupMutedAtom(string name)
            : base(_ => Audio.isGroupMuted(name), false)
        {
            groupName = name;
        }

        public string groupName { get; private set; }

        /// <summary>
        /// Listens for mute changes only while the atom is active, and unsubscribes when it becomes
        /// inactive.
        /// </summary>
        protected override void OnActive()
        {
            Audio.groupMutedChanged += OnAudioGroupMutedChanged;
        }

        protected override void OnInactive()
        {
            Audio.groupMutedChanged -= OnAudioGroupMutedChanged;
        }

        private void OnAudioGroupMutedChanged(string name, bool muted)
        {
            // Events for other groups are ignored.
            if (name != groupName) return;

            value = muted;
        }
    }
}
