/*
 * Runs setup in Unity's lifecycle order: Awake registers services and builds the top bar before
 * Start loads, and Update forwards Escape to the router. The router is created first but is
 * registered with the locator only after the services, next to the app context. The currencies
 * model stays on the App so that scenes can drive the top bar. Preload merges two independent
 * signals, prefab loading and ads initialization, into one future by polling on each engine
 * update.
 */
using System;
using System.Linq;
using System.Reflection;
using Assets.game.logic.account;
using Assets.game.logic.ads;
using Assets.game.logic.adsStore;
using Assets.game.logic.analytics;
using Assets.game.logic.analytics.UnityAnalytics;
using Assets.game.logic.dailyBonus;
using Assets.game.logic.knifeSetsRepo;
using Assets.game.logic.knivesRepo;
using Assets.game.logic.levelsRepo;
using Assets.game.logic.quests;
using Assets.game.logic.roulette;
using Assets.game.logic.skinnerBox;
using Assets.game.logic.starterpack;
using Assets.game.logic.storeRepo;
using Assets.game.logic.tutorial;
using Assets.game.logic.weekBonus;
using Assets.game.model.dailyBonus;
using Assets.game.scenes.loader;
using Assets.game.views.currencies;
using DraneTro.Ads;
using DraneTro.Ads.AdMob;
using DraneTro.Async;
using DraneTro.Config;
using DraneTro.Purchasing;
using DraneTro.resources;
using DraneTro.Social;
using DraneTro.Storage;
using DraneTro.Unity;
using Platform;
using UnityEngine;

namespace Assets.game.scenes {
    /// <summary>
    /// The class the engine starts: it registers the services, builds the UI root and the top bar,
    /// runs the loader, then opens the game tutorial on a first run, else the main menu.
    /// </summary>
    public class App : MonoBehaviour {
        internal CurrenciesModel currencies { get; private set; }
        internal AppRouter router { get; private set; }

        private void Awake() {
            router = new AppRouter(this);
            RegisterServices();
            Locator.Register<IAppContext>(new AppContext());
            Locator.Register<IAppRouter>(router);
            UIViews.root = new GameObject("UI").transform;
            // Tapping a currency opens the store, and the bar's back button routes back; both go
            // through the router.
            currencies = new CurrenciesModel(currency => router.OpenStore()) { onBackClick = () => router.Back() };
            UIViews.Resolve<CurrenciesView, ICurrenciesModel>("ui/Currencies", currencies, new GameObject("TopBar").transform).Show();
        }

        private void Start() {
            // The loader's progress value is not used; routing waits until the loader's future
            // completes.
            new LoaderScene().Load(progress => Preload()).Then(() => {
                // An unfinished Game tutorial step sends the player straight to play, where
                // OpenPlayground picks the tutorial scene.
                if(!Locator.Resolve<Tutorial>().Get(Defines.Tutorial.Game).completed) {
                    router.OpenPlayground();
                } else {
                    router.OpenMainMenu(SceneRefferer.Preloader);
                }
            });
        }

        private void Update() {
            // On Android the system back key arrives as Escape.
            if(Input.GetKeyDown(KeyCode.Escape)) {
                router.Back();
            }
        }

        /// <summary>
        /// The game's services; the app context and the router follow in Awake.
        /// </summary>
        internal static void RegisterServices() {
            // Storage and config are registered first because later constructors, such as the
            // repos, bonuses and skinner box, resolve them from the locator.
            Locator.Register<IStorage>(new JsonStorage("storage.json"));
            Locator.Register<IStorage>(new JsonStorage("local.json"), Defines.ServiceNames.LocalStorage);
            Locator.Register<IConfig>(new JsonConfig());
            Locator.Register(new ResourcesService());
            Locator.Register<IAnalytics>(new UnityAnalytics());
            Locator.Register<IStore>(new StoreStandIn());
            Locator.Register<ISocialManager>(new SocialStandIn());
            // This has to come after the config registration; the node gives the appId string and,
            // read as a whole, the ad unit IDs.
            var ads = Locator.Resolve<IConfig>().GetNode("ads");
            Locator.Register<IAdsService>(new AdMobAdsService(ads.GetString("appId", null), ads.ToObject<AdMobAdUnitIDs>(), true));
            Locator.Register(new KnivesRepo());
            Locator.Register(new LevelsRepo());
            Locator.Register(new KnifeSetsRepo());
            Locator.Register(new StoreRepo());
            Locator.Register<IAccount>(new Account());
            Locator.Register(new Tutorial());
            Locator.Register(new Quests());
            Locator.Register(new WeekBonus());
            Locator.Register(new Starterpack());
            // One name serves as the locator name and, inside SkinnerBox, as the config node and
            // the storage key prefix.
            Locator.Register(new SkinnerBox(Defines.ServiceNames.RouletteSkinnerBox), Defines.ServiceNames.RouletteSkinnerBox);
            Locator.Register(new AdsStore());
            Locator.Register(new Ads());
            Locator.Register(new Roulette());
            Locator.Register(new DailyBonus(Locator.Resolve<IConfig>().GetNode("dailyBonus").ToObject<DailyBonusDef>()));
        }

        /// <summary>
        /// Completes once every Defines.UI prefab is preloaded and the ads service has answered.
        /// </summary>
        private Future Preload() {
            // Each public static field of Defines.UI is cast to a string path, so all of them must
            // hold strings.
            var paths = typeof(Defines.UI).GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => (string)f.GetValue(null)).ToList();
            var loading = UIViews.PreloadAsync(paths);
            var adsDone = false;
            Locator.Resolve<IAdsService>().Initialize().WhenComplete(() => adsDone = true);
            var done = new Completer();
            Action poll = null;
            // Runs on every engine update until ads have answered and loading() returns false. It
            // then unsubscribes itself, which is why poll is declared before it is assigned, and
            // completes the future once.
            poll = () => {
                if(adsDone && !loading()) {
                    Engine.update -= poll;
                    done.Complete();
                }
            };
            Engine.update += poll;
            return done.future;
        }
    }
}
