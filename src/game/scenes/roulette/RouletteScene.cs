/*
 * Runs the roulette screen: it is the view's model, and it turns account balances, ad readiness
 * and tutorial flags into the bindable values the roulette view reads. A gold or ticket press
 * either calls Roll or opens a popup that leads to ads, the playground or the store. Roll freezes
 * the shown balances and runs the spin command. It then waits for the roller animation to end,
 * shows the award and refreshes amounts. A separate step counter, advancing once per spin, drives
 * a chest progress bar. The bar only catches up after award screens close. A small comparer at the
 * end matches awards by type and amount, and optionally by key.
 */
using System;
using System.Collections.Generic;
using Assets.game.commands;
using Assets.game.logic.account;
using Assets.game.logic.ads;
using Assets.game.logic.analytics;
using Assets.game.logic.skinnerBox;
using Assets.game.model.shared.award;
using Assets.game.scenes.helpers;
using Assets.game.views;
using Assets.game.views.roulette;
using Assets.game.views.tutorialMask;
using DraneTro.Async;
using DraneTro.Audio;
using DraneTro.Localization;
using DraneTro.Unity;
using Timer = DraneTro.Async.Timer;
using TimerAtom = Assets.game.logic.TimerAtom;

namespace Assets.game.scenes.roulette
{
	internal class RouletteScene : SingleViewScene<RouletteView, IRouletteModel>, IRouletteModel
	{
		private readonly IAccount                    m_account       = Locator.Resolve<IAccount>();
		private readonly logic.tutorial.Tutorial     m_tutorial      = Locator.Resolve<logic.tutorial.Tutorial>();
		private readonly IAnalytics                  m_analytics     = Locator.Resolve<IAnalytics>();
		private readonly Ads                         m_ads           = Locator.Resolve<Ads>();
		private readonly SkinnerBox                  m_rouletteSkinnerBox = Locator.Resolve<SkinnerBox>(Defines.ServiceNames.RouletteSkinnerBox);
		private readonly AudioPlayer                 m_theme = Audio.GetPlayer(Defines.Audio.ROULETTE_THEME);

		/// <summary>
		/// Read inside the ads-ready atom only for its side effect, so that atom's value is tied to
		/// this two-second timer.
		/// </summary>
		private          TimerAtom                   m_twoSecondTimer = new TimerAtom(2);
		private readonly RouletteRollerModel         m_roller;
		private          Atom<bool>                  m_isRolling;
		/// <summary>
		/// Balances captured just before a spin. While m_isRolling is true, the displayed gold and
		/// tickets come from these instead of the live account.
		/// </summary>
		private          int                         m_beforeRollGold;
		private          int                         m_beforeRollTicket;
		private          IAtom<int>                  m_gold;
		private          IAtom<int>                  m_ticket;
		/// <summary>
		/// Replaced on every Roll. The roller's onRollEnd completes it, and the spin chain waits on
		/// its future before showing the award.
		/// </summary>
		private          Completer                   m_rollEndAwaiter;
		private          IAtom<bool>                 m_canAdsRoll;
		private          TutorialMaskView            m_tutorialMaskView;
		/// <summary>
		/// Step count shown on the progress bar. It is set to the real step only after a chest
		/// award or a spin award has been presented, so it can lag currentStep.
		/// </summary>
		private          Atom<int>                   m_skinnerBoxCurrentVisible;

		public RouletteScene()
		{
			m_roller                   = new RouletteRollerModel {onRollEnd = () => m_rollEndAwaiter.Complete()};
			m_isRolling                = Atom.Value<bool>(false);
			// While a spin runs, the label keeps the pre-spin amount, so the fee the spin command
			// takes is not visible until the roll ends.
			m_gold                     = Atom.Func(() => m_isRolling.value ? m_beforeRollGold   : m_account.gold.value);
			m_ticket                   = Atom.Func(() => m_isRolling.value ? m_beforeRollTicket : m_account.tickets.value);
			// Checks the displayed amount, which means during a spin the check uses the snapshot,
			// not the already-charged balance.
			canGoldRoll                = Atom.Func(() => m_gold.value   >= m_account.spinGoldFee.value);
			canTicketRoll              = Atom.Func(() => m_ticket.value >= m_account.spinTicketsFee.value);
			m_canAdsRoll               = Atom.Func(() =>
			{
				// The returned value is discarded; only the read matters.
				m_twoSecondTimer.Get();
				return m_ads.IsRouletteRewardedReady;
			});
			int skinnerBoxCurrentVisible = m_rouletteSkinnerBox.currentStep.value;
			// Starts at the step read once at construction; later writes supply the value through
			// next.
			m_skinnerBoxCurrentVisible = Atom.New(next => next.GetValueOrDefault(skinnerBoxCurrentVisible), false);
			canAdsRoll            = m_canAdsRoll;
			// With fee 100, gold 30 and an ad ready, the label shows 30 with ads_num 70, which is
			// the amount the ad path would grant before rolling.
			goldFee               = Atom.Func(() =>
			{
				if (canGoldRoll.value)
				{
					return Localization.Localize("ROULETTE_FEE_GOLD", "num", m_account.spinGoldFee.value);
				}
				if (canAdsRoll.value)
				{
					var adsCount = m_account.spinGoldFee.value - m_gold.value;
					return Localization.Localize("ROULETTE_FEE_GOLD_ADS", "num", m_gold.value, "ads_num", adsCount);
				}

				return Localization.Localize("ROULETTE_FEE_GOLD_LOCKED", "num", m_account.spinGoldFee.value);
			});
			ticketFee             = Atom.Func(() => Localization.Localize(canTicketRoll.value ? "ROULETTE_FEE_TICKET" : "ROULETTE_FEE_TICKET_LOCKED", "num", m_account.spinTicketsFee.value));
			// Progress is the visible step over the total as a float, for example 3 of 10 gives
			// 0.3.
			skinnerBox            = new RouletteSkinnerBoxViewModel()
			{
				progress = Atom.New(next => (float) m_skinnerBoxCurrentVisible.value / m_rouletteSkinnerBox.totalSteps.value, false),
				progressTitle = Atom.Func(()
					=> Localization.Localize("ROULETTE_SKINNERBOX_PROGRESS_TEXT", "current", m_skinnerBoxCurrentVisible.value,
						"total", m_rouletteSkinnerBox.totalSteps.value)),
				hasNextAward = m_rouletteSkinnerBox.hasNextAward,
				onInfoClick = ()=>
				{
					string title = Localization.Localize("ROULETTE_SKINNERBOX_POPUP_TITLE");
					string message = Localization.Localize("ROULETTE_SKINNERBOX_POPUP_MESSAGE");
					string button = Localization.Localize("ROULETTE_SKINNERBOX_POPUP_OK");
					router.Alert(title, message, true, button, null);
				},
				onOpenChest = ()=>
				{
					if (m_rouletteSkinnerBox.hasNextAward.value)
					{
						// The key is read before NextAward() is called, so analytics records the
						// key as it was when this award was taken.
						var awardKey = m_rouletteSkinnerBox.nextAwardKey.value;
						var award = m_rouletteSkinnerBox.NextAward();
						// Grants the award, waits for the grab screen, logs the chest, then moves
						// the visible counter up to the real step.
						Execute(() => Future.Value()
							.Then(() => context.ExecuteCommand(new GrantAwardCommand(award)))
							.Then(() =>
							{
								var title = Localization.Localize("YOUR_AWARD");
								return router.OpenGrab(title, award, true);
							})
							.Then(() => m_analytics.OpenRouletteChest(awardKey))
							.Then(() => m_skinnerBoxCurrentVisible.value = m_rouletteSkinnerBox.currentStep.value));
					}
				}
			};

			// Both play buttons are disabled for the whole spin, from Roll until the award screen
			// and amount refresh finish.
			goldRollInteractable   = Atom.Func(() => !m_isRolling.value);
			ticketRollInteractable = Atom.Func(() => !m_isRolling.value);
			// Every model atom above is assigned before this call, because the view gets this
			// object as its model.
			CreateView(Defines.UI.Roulette, this);

			// The spin tutorial only appears when a gold spin is affordable right now, the spin
			// tutorial is not done, and the gift tutorial is done.
			if (canGoldRoll.value && !m_tutorial.Get(Defines.Tutorial.SpinRoulette).completed && m_tutorial.Get(Defines.Tutorial.GameGetGift).completed)
			{
				Execute(() =>
				{
					var model = new TutorialMaskViewModel 
                    { 
                    	onCompleted = () => 
                        { 
                        	m_tutorial.Get(Defines.Tutorial.SpinRoulette).Complete(); 
                            m_analytics.TutorialUpdate(Defines.Tutorial.SpinRoulette, TutorialStepState.Completed);  
                        }
                    };
					m_tutorialMaskView = UIViews.Resolve<TutorialMaskCollectionView, ITutorialMaskCollectionViewModel>(Defines.UI.Tutorial,
						TutorialMaskCollectionViewModel.Instance)
					   .GetView("rouletteSpin");
					m_tutorialMaskView.SetModel(model);
					// The mask points at the gold play button; finishing it marks the spin
					// tutorial complete and reports it.
					m_tutorialMaskView.SetTargetBtn(view.m_playGoldButton);
					m_analytics.TutorialUpdate(Defines.Tutorial.SpinRoulette, TutorialStepState.Started);
					return m_tutorialMaskView.ShowAndHideAfterComplete();
				});
			}
		}

		protected override bool? backButtonVisible => true;
		protected override bool? ticketsVisible    => true;
		protected override bool? goldVisible       => true;

		public IAtom<bool>   canGoldRoll        { get; private set; }
		public IAtom<bool>   canTicketRoll      { get; private set; }
		public IAtom<bool>   canAdsRoll         { get; private set; }
		public IAtom<bool> goldRollInteractable   { get; private set; }
		public IAtom<bool> ticketRollInteractable { get; private set; }
		public IAtom<string>                    goldFee      { get; private set; }
		public IAtom<string>                    ticketFee    { get; private set; }
		public IRouletteRollerModel             roller { get { return m_roller; } }
		public IRouletteSkinnerBoxViewModel     skinnerBox { get; private set; }

		protected override void OnDrop()
		{
			base.OnDrop();
			UpdateAmounts();
			m_tutorialMaskView.HideAndDrop();
			m_theme.Stop();
		}

		public void OnGoldPlay()
		{
			// No spin is allowed once the counter has reached its total.
			if (m_rouletteSkinnerBox.currentStep.value == m_rouletteSkinnerBox.totalSteps.value) return;

			if (canGoldRoll.value)
			{
				Roll(SpinType.Gold);
			}
			else
			{
				// Forces the ads-ready atom to recompute before it is checked, instead of waiting
				// for the timer.
				m_canAdsRoll.Update(true);
				if (canAdsRoll.value)
				{
					Future.Run(() =>
						{
							// The explanatory popup shows only until the player accepts it once;
							// after that the chain goes straight to the ad.
							if (m_tutorial.Get(Defines.Tutorial.RouletteAds).completed) return Future.Value(true);

							m_analytics.TutorialUpdate(Defines.Tutorial.RouletteAds, TutorialStepState.Started);
							var title = Localization.Localize("ROULETTE_NO_GOLD_ADS_POPUP_TITLE");
							var message = Localization.Localize("ROULETTE_NO_GOLD_ADS_POPUP_DESC");
							var confirm = Localization.Localize("ROULETTE_NO_GOLD_ADS_POPUP_OK");
							var cancel = Localization.Localize("ROULETTE_NO_GOLD_ADS_POPUP_NO");
							return router.Alert(title, message, true, confirm, cancel).Then(button =>
							{
								var show = button == AlertButton.Positive;
								if (show)
								{
									m_tutorial.Get(Defines.Tutorial.RouletteAds).Complete();
									m_analytics.TutorialUpdate(Defines.Tutorial.RouletteAds, TutorialStepState.Completed);
								}

								return Future.Value(show);
							});
						})
						.Then(show =>
						{
							if (!show) return Future.Value();

							// After the rewarded ad, grants exactly the missing gold (fee 50 and
							// gold 20 grants 30), clamped at zero. It waits half a second, rolls,
							// then logs the ad. A cancelled ad is caught, so nothing after it
							// runs.
							return FutureUtils.CatchCancel(Future.Value()
							                                     .Then(() => m_ads.ShowRouletteRewarded())
							                                     .Then(() => context.ExecuteCommand(new GrantAwardCommand(AwardDef.NewGoldAward(Math.Max(0, m_account.spinGoldFee.value - m_account.gold.value)))))
							                                     .Then(() => Future.Delayed(0.5f))
							                                     .Then(() => Roll(SpinType.Gold))
							                                     .Then(() => m_analytics.WatchRouletteRewardedAd()));
						});
				}
				else
				{
					// No gold and no ad available: a positive answer sends the player to the
					// playground.
					var title = Localization.Localize("ROULETTE_NO_GOLD_POPUP_TITLE");
					var message = Localization.Localize("ROULETTE_NO_GOLD_POPUP_DESC");
					var confirm = Localization.Localize("ROULETTE_NO_GOLD_POPUP_OK");
					var cancel = Localization.Localize("ROULETTE_NO_GOLD_POPUP_NO");
					router.Alert(title, message, true, confirm, cancel).Then(button =>
					{
						if (button == AlertButton.Positive)
						{
							router.OpenPlayground();
						}
					});
				}
			}
		}

		public void OnTicketPlay()
		{
			// Same full-counter guard as the gold path.
			if (m_rouletteSkinnerBox.currentStep.value == m_rouletteSkinnerBox.totalSteps.value) return;

			if (canTicketRoll.value)
			{
				Roll(SpinType.Ticket);
			}
			else
			{
				// Not enough tickets: a positive answer opens the store.
				var title = Localization.Localize("ROULETTE_NO_TICKET_POPUP_TITLE");
				var message = Localization.Localize("ROULETTE_NO_TICKET_POPUP_DESC");
				var confirm = Localization.Localize("ROULETTE_NO_TICKET_POPUP_OK");
				var cancel = Localization.Localize("ROULETTE_NO_TICKET_POPUP_NO");
				router.Alert(title, message, true, confirm, cancel).Then(button =>
				{
					if (button == AlertButton.Positive)
					{
						router.OpenStore();
					}
				});
			}
		}

		private void Roll(SpinType spinType)
		{
			// Any spin completes the spin tutorial, even one started outside the tutorial mask.
			m_tutorial.Get(Defines.Tutorial.SpinRoulette).Complete();
			// The snapshot must be taken before m_isRolling is set, because setting it switches
			// the displayed amounts to these fields.
			m_beforeRollGold   = m_account.gold.value;
			m_beforeRollTicket = m_account.tickets.value;
			m_isRolling.value  = true;
			m_roller.Roll();
			// Created after the roller starts; the chain below waits on this completer, not on the
			// command.
			m_rollEndAwaiter = new Completer();
			m_theme.Play();

			// The spin command takes the fee (triggering FreezeAmounts) and yields an award. The
			// step counter is incremented, and the award that reaches the next step goes to the
			// roller and the grab screen. Amount refresh runs through WhenComplete after the grab
			// screen.
			Future.Value()
			      .Then(() => context.ExecuteCommand<AwardDef>(new SpinRouletteCommand(spinType) {
				      onFeeTaked = () => Future.Sync(() => FreezeAmounts())
			      }))
			      .Then(() => m_rouletteSkinnerBox.Increment())
			      .Then(reward => Future.Value()
			                            .Then(() => m_roller.SetReward(reward))
			                            .Then(() => m_rollEndAwaiter.future)
			                            .Then(() =>
			                            {
				                            // Runs only once the roller reports the end of its
				                            // animation, which restores live balances and
				                            // re-enables the buttons.
				                            m_isRolling.value = false;
				                            m_theme.Stop();
			                            })
			                            .Then(() =>
			                            {
				                            var title = Localization.Localize("YOUR_AWARD");
				                            return router.OpenGrab(title, reward, true);
			                            })
			                            .WhenComplete(() => UpdateAmounts())
			                            .Then(() => { Timer.Delayed(0.5f, () => m_skinnerBoxCurrentVisible.value = m_rouletteSkinnerBox.currentStep.value); })
			                            .Then(() =>
			                            {
				                            // While the knife-set tutorial is pending and some
				                            // knife sets are still unrevealed, the collection
				                            // screen opens with argument 2.
				                            if (!m_tutorial.Get(Defines.Tutorial.GrabKnifeSet).completed &&
				                                m_account.revealedKnifeSets.value.Length !=
				                                m_account.knifeSets.value.Length) router.OpenCollection(2);
				                            return Future.Value();
			                            }));
		}
	}

	class SpinRewardHumanComparer : IEqualityComparer<AwardDef>
	{
		public SpinRewardHumanComparer() { }

		/// <summary>
		/// Any null argument, including two nulls, compares unequal; two awards match only when
		/// type, amount and key all agree.
		/// </summary>
		public bool Equals( AwardDef x,  AwardDef y)
		{
			if (x == null || y == null) return false;

			return x.type == y.type && x.amount == y.amount && x.awardKey == y.awardKey;
		}

		public bool TypeAmountEquals( AwardDef x,  AwardDef y)
		{
			if (x == null || y == null) return false;

			return x.type == y.type && x.amount == y.amount;
		}

		/// <summary>
		/// Uses type and amount only, which keeps equal awards on equal hashes for both Equals and
		/// TypeAmountEquals.
		/// </summary>
		public int GetHashCode( AwardDef obj)
		{
			return obj.type.GetHashCode() ^ (obj.amount.GetHashCode() << 2);
		}
	}
}
