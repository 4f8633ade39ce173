/*
 * Shows an in-app purchase or social-follow offer as a screen and reports how it closed through an
 * exit event. Activate works out from the requested PurchaseType flags and the purchase manager
 * which single offer to show. It then loads that offer's art and text, builds one price stamp per
 * available store and asks the manager for price data. PurchaseEventHandler receives prices and
 * purchase results; a price moves a stamp from PriceRequested to PriceReceived, and Update's timed
 * state machine then plays a sound, shows the stamp and shakes the view, one stamp at a time.
 * HandleInput turns taps into cancel, purchase or link actions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using GameStateManagement;
using PurchaseManagement;
using MatchRemoveGame2NameSpace.Screens;

namespace MatchRemoveGame2NameSpace.Screens
{
	internal class PurchaseScreen : GameScreen
	{
		/// <summary>
		/// Per-store price stamp: where it is drawn, its tap rectangle, the store icon, the price
		/// text layout filled in once that store's price arrives, and its progress through
		/// PriceStampState.
		/// </summary>
		private class PriceStampData
		{
			public IAPStore storeID;
			public Vector2 stampPos;
			public Vector2 stampCentroid;
			public Texture2D storeIcon;
			public Vector2 storeIconCentroid;
			public string priceString;
			public Vector2 priceCentroid;
			public Vector2 priceScale;
			public Rectangle tapArea;
			public PurchaseScreen.PriceStampState state;
			public PriceStampData()
			{
			}
		}

		/// <summary>
		/// Steps of the stamp reveal sequence driven by Update; each step waits actionDuration
		/// milliseconds before the next one is taken.
		/// </summary>
		private enum ActionState
		{
			PreAction,
			ReadyToShowStamp,
			StampSoundPlaying,
			StampVisualActivated,
			Idle
		}

		/// <summary>
		/// Lifecycle of one stamp: PriceRequested until PurchaseEventHandler stores its price,
		/// PriceReceived until Update picks it, SoundPlaying while its sound is due, and Active
		/// once it is drawn and reacts to taps.
		/// </summary>
		private enum PriceStampState
		{
			PriceRequested,
			PriceReceived,
			SoundPlaying,
			Active
		}

		/// <summary>
		/// Bit flags, so a caller can request several offers at once; Activate narrows the value
		/// down to a single flag, or None.
		/// </summary>
		[Flags]
		public enum PurchaseType : short
		{
			None=0,
			FullGame=1,
			UnlimitedHints=2,
			UnlockedLevels=4,
			Facebook=8
		}

		/// <summary>
		/// Invoked at most once through ExitPurchaseScreen, which then clears the delegate.
		/// </summary>
		private EventHandler<PurchaseEventArgs> exitEvent;

		private InputAction menuCancel;

		private ContentManager content;

		private Texture2D backgroundTexture;

		private Texture2D buttonTexture;

		private SpriteFont font;

		private SpriteFont priceFont;

		private string titleString;

		private string descriptionString;

		private string priceString;

		private Vector2 titlePos;

		private Vector2 descriptionPos;

		private Vector2 buttonPos;

		private Rectangle labelTapArea;

		private Rectangle cancelTapArea;

		private float scale;

		private Vector2 titleScale;

		private Vector2 descriptionScale;

		/// <summary>
		/// True from the product info request until a price or billing-unavailable answer arrives;
		/// keeps a later activation from sending a second request.
		/// </summary>
		private bool infoRequestActive;

		/// <summary>
		/// Set while a purchase is in flight, so taps on stamps or the label are ignored until a
		/// result event clears it.
		/// </summary>
		private bool purchaseRequestActive;

		/// <summary>
		/// Starts as the requested flag set; after Activate it holds the single offer shown, or
		/// None when nothing can be offered.
		/// </summary>
		private PurchaseScreen.PurchaseType type;

		/// <summary>
		/// Store product identifier for the shown offer; empty for the Facebook offer, which never
		/// goes through the purchase manager.
		/// </summary>
		private string productID;

		private List<PurchaseScreen.PurchaseType> purchaseOptions;

		private bool canPurchase;

		private bool showStamps;

		private ILevelHandler levelHandler;

		private IAudioPolicy audioPolicy;

		private int songID;

		private int priceSoundID;

		/// <summary>
		/// Current reveal step; it starts at PreAction, the enum's default value.
		/// </summary>
		private PurchaseScreen.ActionState actionState;

		/// <summary>
		/// Milliseconds spent in the current step; reset to zero on each transition.
		/// </summary>
		private int actionElapsedTime;

		/// <summary>
		/// Wait before the next step; it starts at zero, so the first uncovered Update moves on at
		/// once.
		/// </summary>
		private int actionDuration;

		private Random rand;

		private IPurchaseManager purchaseManager;

		/// <summary>
		/// Fixed positions handed to stamps in the order the manager lists stores, one per store.
		/// </summary>
		private List<Vector2> stampPosList;

		private Texture2D stampTexture;

		private List<PurchaseScreen.PriceStampData> stampList;

		/// <summary>
		/// Set for 300 ms after each stamp appears; Draw then jitters the view.
		/// </summary>
		private bool trembleScreen;

		/// <summary>
		/// Only stores the caller's exit handler and the requested flags; services, content and the
		/// offer choice are resolved later in Activate through ScreenManager.
		/// </summary>
		public PurchaseScreen(EventHandler<PurchaseEventArgs> exitEvent, bool popup, PurchaseScreen.PurchaseType purchaseType)
		{
			this.titleString = "";
			this.descriptionString = "";
			this.productID = "";
			this.purchaseOptions = new List<PurchaseScreen.PurchaseType>();
			this.rand = new Random();
			// Stamp positions are in the same virtual coordinates as the tap rectangles and Draw's
			// scaled sprite batch.
			List<Vector2> stampPositions = new List<Vector2>();
			stampPositions.Add(new Vector2(310f, 610f));
			stampPositions.Add(new Vector2(140f, 140f));
			stampPositions.Add(new Vector2(0f, 0f));
			this.stampPosList = stampPositions;
			base.IsSerializable = false;
			base.IsPopup = popup;
			base.EnabledGestures = GestureType.Tap;
			base.TransitionOnTime = TimeSpan.FromSeconds(0.5);
			base.TransitionOffTime = TimeSpan.FromSeconds(0.5);
			this.menuCancel = new InputAction(new Buttons[]
			{
				Buttons.Back
			}, null, true);
			this.type = purchaseType;
			if (exitEvent != null)
			{
				this.exitEvent += exitEvent;
			}
		}

		public override void Activate(bool instancePreserved)
		{
			// Everything up to the audio setup runs only for a fresh instance; a preserved
			// instance keeps its chosen offer, stamps and loaded content.
			if (!instancePreserved)
			{
				// Starts as a plain Exit; each flag check below may overwrite it, so when several
				// flags are requested and none yields an option, the last matching check decides
				// the reason.
				PurchaseEventArgs.ExitReason exitReason = PurchaseEventArgs.ExitReason.Exit;
				this.levelHandler = (base.ScreenManager.Game.Services.GetService(typeof(ILevelHandler)) as ILevelHandler);
				this.purchaseManager = (base.ScreenManager.Game.Services.GetService(typeof(IPurchaseManager)) as IPurchaseManager);
				List<IAPStore> availableStoreList = this.purchaseManager.GetAvailableStoreList();
				// With no store, no store product can be offered, though the Facebook offer still
				// can.
				this.canPurchase = (availableStoreList.Count > 0);
				if ((this.type & PurchaseScreen.PurchaseType.Facebook) == PurchaseScreen.PurchaseType.Facebook)
				{
					// The Facebook offer is skipped when fb_like is above 1 or at least 100 levels
					// are unlocked.
					if (this.levelHandler.getScoreList().fb_like > 1 || this.levelHandler.getScoreList().unlockedLevels >= 100)
					{
						exitReason = PurchaseEventArgs.ExitReason.AlreadyPurchased;
					}
					else
					{
						this.purchaseOptions.Add(PurchaseScreen.PurchaseType.Facebook);
					}
				}
				// FullGame is never added as an option; requesting it only sets the reason to
				// AlreadyPurchased.
				if ((this.type & PurchaseScreen.PurchaseType.FullGame) == PurchaseScreen.PurchaseType.FullGame)
				{
					exitReason = PurchaseEventArgs.ExitReason.AlreadyPurchased;
				}
				// An owned product and a lack of stores both suppress this option, with different
				// exit reasons.
				if (this.purchaseManager.HasEnumFlag<PurchaseScreen.PurchaseType>(this.type, PurchaseScreen.PurchaseType.UnlimitedHints))
				{
					PurchaseStatus productPurchaseStatus = this.purchaseManager.GetProductPurchaseStatus("unlimitedhints");
					if (productPurchaseStatus == PurchaseStatus.Owned)
					{
						exitReason = PurchaseEventArgs.ExitReason.AlreadyPurchased;
					}
					else
					{
						if (!this.canPurchase)
						{
							exitReason = PurchaseEventArgs.ExitReason.CanNotMakePurchases;
						}
						else
						{
							this.purchaseOptions.Add(PurchaseScreen.PurchaseType.UnlimitedHints);
						}
					}
				}
				if (this.purchaseManager.HasEnumFlag<PurchaseScreen.PurchaseType>(this.type, PurchaseScreen.PurchaseType.UnlockedLevels))
				{
					PurchaseStatus productPurchaseStatus2 = this.purchaseManager.GetProductPurchaseStatus("unlockedlevels");
					if (productPurchaseStatus2 == PurchaseStatus.Owned)
					{
						exitReason = PurchaseEventArgs.ExitReason.AlreadyPurchased;
					}
					else
					{
						if (!this.canPurchase)
						{
							exitReason = PurchaseEventArgs.ExitReason.CanNotMakePurchases;
						}
						else
						{
							this.purchaseOptions.Add(PurchaseScreen.PurchaseType.UnlockedLevels);
						}
					}
				}
				// With nothing to show, the screen exits at once and type becomes None, so no
				// offer branch below matches and showStamps stays false; Update also closes the
				// screen on None.
				if (this.purchaseOptions.Count == 0)
				{
					this.type = PurchaseScreen.PurchaseType.None;
					this.ExitPurchaseScreen(exitReason);
				}
				else
				{
					if (this.purchaseOptions.Count == 1)
					{
						this.type = this.purchaseOptions[0];
					}
					else
					{
						if (this.purchaseOptions.Count > 1)
						{
							// Several options: one is picked at random, so Facebook plus
							// UnlimitedHints gives each a one-in-two chance.
							this.type = this.purchaseOptions[this.rand.Next(this.purchaseOptions.Count)];
						}
					}
				}
				if (this.content == null)
				{
					this.content = new ContentManager(base.ScreenManager.Game.Services, "Content");
				}
				// Art is laid out for a 2048-pixel-high screen; a 1024-pixel viewport gives scale
				// 0.5 and a 768x1024 background.
				this.scale = (float)base.ScreenManager.Game.GraphicsDevice.Viewport.Height / 2048f;
				if (this.type == PurchaseScreen.PurchaseType.Facebook)
				{
					this.backgroundTexture = Global.LoadTextureStream(base.ScreenManager.Game.GraphicsDevice, "background_facebook_screen.jpg", (int)(this.scale * 1536f), (int)(this.scale * 2048f));
					this.titleString = Localization.String_Purchase_FBTitle.ToUpper();
					this.descriptionString = Localization.String_Purchase_FBDescription.ToUpper();
					this.productID = "";
					this.showStamps = false;
				}
				else
				{
					if (this.type == PurchaseScreen.PurchaseType.FullGame)
					{
						this.backgroundTexture = Global.LoadTextureStream(base.ScreenManager.Game.GraphicsDevice, "background_shopping_screen.jpg", (int)(this.scale * 1536f), (int)(this.scale * 2048f));
						this.titleString = Localization.String_Purchase_FullGameTitle.ToUpper();
						this.descriptionString = Localization.String_Purchase_FullGameDescription.ToUpper();
						this.stampTexture = Global.LoadTextureStream(base.ScreenManager.Game.GraphicsDevice, "stamp.png");
						this.productID = "fullgame";
						this.showStamps = true;
					}
					else
					{
						if (this.type == PurchaseScreen.PurchaseType.UnlimitedHints)
						{
							this.backgroundTexture = Global.LoadTextureStream(base.ScreenManager.Game.GraphicsDevice, "background_shopping_screen.jpg", (int)(this.scale * 1536f), (int)(this.scale * 2048f));
							this.titleString = Localization.String_Purchase_HintsTitle.ToUpper();
							this.descriptionString = Localization.String_Purchase_HintsDescription.ToUpper();
							this.stampTexture = Global.LoadTextureStream(base.ScreenManager.Game.GraphicsDevice, "stamp.png");
							this.productID = "unlimitedhints";
							this.showStamps = true;
						}
						else
						{
							if (this.type == PurchaseScreen.PurchaseType.UnlockedLevels)
							{
								this.backgroundTexture = Global.LoadTextureStream(base.ScreenManager.Game.GraphicsDevice, "background_shopping_screen.jpg", (int)(this.scale * 1536f), (int)(this.scale * 2048f));
								this.titleString = Localization.String_Purchase_LevelsTitle.ToUpper();
								this.descriptionString = Localization.String_Purchase_LevelsDescription.ToUpper();
								this.stampTexture = Global.LoadTextureStream(base.ScreenManager.Game.GraphicsDevice, "stamp.png");
								this.productID = "unlockedlevels";
								this.showStamps = true;
							}
						}
					}
				}
				this.buttonTexture = this.content.Load<Texture2D>("graphics/close_button");
				this.font = base.ScreenManager.titleFont;
				this.priceFont = this.content.Load<SpriteFont>("pricefont");
				Vector2 textCenter = new Vector2(232f, 375f);
				Vector2 textBoxSize = new Vector2(375f, 70f);
				this.titleScale = Vector2.One;
				this.descriptionScale = new Vector2(0.6f, 0.6f);
				// Text is fitted to a 375-wide box less 10 px: a title measuring 730 px gets X
				// scale 365/730 = 0.5, a short one stays at its cap of 1 (0.6 for the
				// description). Only X shrinks, so long strings get narrower, not shorter.
				float titleScaleX = (textBoxSize.X - 10f) / this.font.MeasureString(this.titleString).X;
				float descriptionScaleX = (textBoxSize.X - 10f) / this.font.MeasureString(this.descriptionString).X;
				this.titleScale.X = Math.Min(titleScaleX, this.titleScale.Y);
				// The result of GetStringDrawPosition, scaled like the text, is added to the box
				// centre; the title sits 15 above and the description 19 below it.
				this.titlePos = new Vector2(textCenter.X, textCenter.Y - 15f) + Global.GetStringDrawPosition(this.titleString, this.font) * this.titleScale;
				this.descriptionScale.X = Math.Min(descriptionScaleX, this.descriptionScale.Y);
				this.descriptionPos = new Vector2(textCenter.X, textCenter.Y + 19f) + Global.GetStringDrawPosition(this.descriptionString, this.font) * this.descriptionScale;
				// The close button sits at 420,10 moved by the screen manager's xOffset and
				// yOffset; its tap area below reaches 20 px beyond its corner.
				this.buttonPos = new Vector2(420f + base.ScreenManager.xOffset, 10f - base.ScreenManager.yOffset);
				this.stampList = new List<PurchaseScreen.PriceStampData>();
				// Each stamp starts in PriceRequested and stays hidden until its store's price
				// arrives.
				if (this.showStamps)
				{
					IAPStore iAPStore = IAPStore.None;
					int stampIndex = 0;
					foreach (IAPStore store in availableStoreList)
					{
						PurchaseScreen.PriceStampData priceStampData = new PurchaseScreen.PriceStampData();
						priceStampData.storeID = store;
						priceStampData.state = PurchaseScreen.PriceStampState.PriceRequested;
						priceStampData.stampPos = this.stampPosList[stampIndex++];
						priceStampData.stampCentroid = new Vector2(132f, 116f);
						// The tap rectangle is twice the stamp texture in each direction with
						// stampPos at its centre; a 100x80 texture at (310,610) gives x 210, y
						// 530, 200 wide, 160 high.
						priceStampData.tapArea = new Rectangle((int)priceStampData.stampPos.X - this.stampTexture.Width, (int)priceStampData.stampPos.Y - this.stampTexture.Height, this.stampTexture.Width * 2, this.stampTexture.Height * 2);
						switch (store)
						{
						case IAPStore.Fortumo:
							priceStampData.storeIcon = this.content.Load<Texture2D>("graphics/fortumoplaybox");
							break;
						case IAPStore.GooglePlay:
							priceStampData.storeIcon = this.content.Load<Texture2D>("graphics/googleplaybox");
							break;
						// A store without an icon gets none; its price is then centred on the
						// stamp by PurchaseEventHandler instead of laid out beside an icon.
						default:
							priceStampData.storeIcon = null;
							break;
						}
						if (priceStampData.storeIcon != null)
						{
							priceStampData.storeIconCentroid = new Vector2((float)priceStampData.storeIcon.Bounds.Center.X, (float)priceStampData.storeIcon.Bounds.Center.Y);
						}
						this.stampList.Add(priceStampData);
						iAPStore |= store;
					}
				}
				// Tapping the 460x150 title and description block buys through the first available
				// store, or opens the link for the Facebook offer.
				this.labelTapArea = new Rectangle((int)(10f - base.ScreenManager.xOffset), (int)(300f - base.ScreenManager.yOffset), 460, 150);
				this.cancelTapArea = new Rectangle((int)(this.buttonPos.X - 20f), (int)(this.buttonPos.Y - 20f), 90, 90);
				this.audioPolicy = (IAudioPolicy)base.ScreenManager.Game.Services.GetService(typeof(IAudioPolicy));
				this.priceSoundID = this.audioPolicy.LoadSound("Matches_price_stamp");
			}
			// Runs on every activation, also for preserved instances; a price request is sent only
			// if none is pending.
			if (this.type != PurchaseScreen.PurchaseType.None)
			{
				// Only a full screen loads and plays the looping advert song.
				if (!base.IsPopup)
				{
					this.songID = this.audioPolicy.LoadSong("Matches_new_background_iap_advert");
					this.audioPolicy.PlaySong(this.songID, true, true);
				}
				if (this.showStamps && !this.infoRequestActive)
				{
					// The handler is registered before the request, so answers for every store
					// reach PurchaseEventHandler.
					this.purchaseManager.SetupClientEvent(new EventHandler<PurchaseProductData>(this.PurchaseEventHandler));
					this.infoRequestActive = true;
					this.purchaseManager.RequestProductUIData(IAPStore.All_IAPStores);
				}
			}
			base.Activate(instancePreserved);
		}

		/// <summary>
		/// Background and stamp textures come from Global.LoadTextureStream rather than the content
		/// manager, so they are disposed here by hand, along with the store icons, before the
		/// content manager unloads its own assets.
		/// </summary>
		public override void Unload()
		{
			if (this.backgroundTexture != null)
			{
				this.backgroundTexture.Dispose();
				this.backgroundTexture = null;
			}
			if (this.stampTexture != null)
			{
				this.stampTexture.Dispose();
				this.stampTexture = null;
			}
			foreach (PurchaseScreen.PriceStampData stamp in this.stampList)
			{
				if (stamp.storeIcon != null)
				{
					stamp.storeIcon.Dispose();
					stamp.storeIcon = null;
				}
			}
			this.content.Unload();
			base.Unload();
		}

		protected void OnCancel()
		{
			this.ExitPurchaseScreen(PurchaseEventArgs.ExitReason.Exit);
		}

		/// <summary>
		/// Raises exitEvent with the reason and the resolved type, then removes the whole delegate,
		/// so a later call only exits the screen again without notifying anyone.
		/// </summary>
		private void ExitPurchaseScreen(PurchaseEventArgs.ExitReason reason)
		{
			if (this.exitEvent != null)
			{
				PurchaseEventArgs purchaseEventArgs = new PurchaseEventArgs();
				purchaseEventArgs.exitReason = reason;
				purchaseEventArgs.purchaseType = this.type;
				this.exitEvent(this, purchaseEventArgs);
				this.exitEvent -= this.exitEvent;
			}
			base.ExitScreen();
		}

		public override void HandleInput(GameTime gameTime, InputState input)
		{
			// iAPStore holds the store chosen by the current tap and flag marks a tap on the label
			// area; both are reset for each gesture.
			IAPStore iAPStore = IAPStore.None;
			bool flag = false;
			if (input == null)
			{
				throw new ArgumentNullException("input");
			}
			PlayerIndex playerIndex;
			if (this.menuCancel.Evaluate(input, base.ControllingPlayer, out playerIndex))
			{
				this.OnCancel();
			}
			foreach (GestureSample gesture in input.Gestures)
			{
				iAPStore = IAPStore.None;
				flag = false;
				if (gesture.GestureType == GestureType.Tap)
				{
					Point point = default(Point);
					// Converts the raw touch point into the tap rectangles' virtual coordinates by
					// removing the screen translation and applying the input scale.
					point.X = (int)((gesture.Position.X - base.ScreenManager.InputTranslate.X) * base.ScreenManager.SimpleInputScaleX());
					point.Y = (int)((gesture.Position.Y - base.ScreenManager.InputTranslate.Y) * base.ScreenManager.SimpleInputScaleY());
					// Cancel wins over everything else and stops processing of the remaining
					// gestures.
					if (this.cancelTapArea.Contains(point))
					{
						this.ExitPurchaseScreen(PurchaseEventArgs.ExitReason.Exit);
						break;
					}
					// While a purchase is pending, taps outside the close button do nothing.
					if (!this.purchaseRequestActive)
					{
						if (this.showStamps)
						{
							foreach (PurchaseScreen.PriceStampData current2 in this.stampList)
							{
								// Only stamps already revealed as Active react to taps.
								if (current2.tapArea.Contains(point) && current2.state == PurchaseScreen.PriceStampState.Active)
								{
									iAPStore = current2.storeID;
									break;
								}
							}
						}
						// A label tap counts only if no stamp was hit; it picks the first store,
						// and still sets flag when no store exists, so the Facebook offer works
						// without stores.
						if (this.labelTapArea.Contains(point) && iAPStore == IAPStore.None)
						{
							List<IAPStore> availableStoreList = this.purchaseManager.GetAvailableStoreList();
							if (availableStoreList != null && availableStoreList.Count > 0)
							{
								iAPStore = availableStoreList[0];
							}
							flag = true;
						}
					}
				}
				// The Facebook offer records the follow status, opens the page and closes with
				// PurchaseStarted.
				if (flag && this.type == PurchaseScreen.PurchaseType.Facebook)
				{
					this.levelHandler.setFBstatus(1);
					string url = "http://www.gamestudio.example/fb/follow_fb_tw_wb.php";
					((MatchRemoveGame2)base.ScreenManager.Game).LaunchURL(url);
					this.ExitPurchaseScreen(PurchaseEventArgs.ExitReason.PurchaseStarted);
				}
				else
				{
					// A store-backed tap starts one purchase for productID and skips the remaining
					// gestures; the result arrives through PurchaseEventHandler.
					if (iAPStore != IAPStore.None)
					{
						this.purchaseRequestActive = true;
						this.purchaseManager.PurchaseProduct(this.productID, iAPStore);
						break;
					}
				}
			}
			base.HandleInput(gameTime, input);
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			// Passes false for coveredByOtherScreen to the base, so the base update treats the
			// screen as uncovered even when another screen lies on top.
			base.Update(gameTime, otherScreenHasFocus, false);
			// A screen left with no offer closes with AlreadyPurchased.
			if (this.type == PurchaseScreen.PurchaseType.None)
			{
				this.ExitPurchaseScreen(PurchaseEventArgs.ExitReason.AlreadyPurchased);
			}
			if (!coveredByOtherScreen)
			{
				// The reveal advances only while uncovered. The loop can take several steps in one
				// frame when a duration is zero: on the first frame PreAction and ReadyToShowStamp
				// both run.
				this.actionElapsedTime += gameTime.ElapsedGameTime.Milliseconds;
				while (this.actionElapsedTime >= this.actionDuration && this.actionState != PurchaseScreen.ActionState.Idle)
				{
					this.actionElapsedTime = 0;
					switch (this.actionState)
					{
					case PurchaseScreen.ActionState.PreAction:
						if (this.showStamps)
						{
							this.actionState = PurchaseScreen.ActionState.ReadyToShowStamp;
						}
						else
						{
							this.actionState = PurchaseScreen.ActionState.Idle;
						}
						break;
					case PurchaseScreen.ActionState.ReadyToShowStamp:
					{
						// Picks the first stamp whose price has arrived; activeStampCount counts
						// only Active stamps met before it, so the sequence idles only when every
						// stamp is Active or the list is empty.
						int activeStampCount = 0;
						this.trembleScreen = false;
						foreach (PurchaseScreen.PriceStampData stamp in this.stampList)
						{
							if (stamp.state == PurchaseScreen.PriceStampState.PriceReceived && stamp.priceString != null)
							{
								this.actionState = PurchaseScreen.ActionState.StampSoundPlaying;
								stamp.state = PurchaseScreen.PriceStampState.SoundPlaying;
								break;
							}
							if (stamp.state == PurchaseScreen.PriceStampState.Active)
							{
								activeStampCount++;
							}
						}
						if (activeStampCount == this.stampList.Count)
						{
							this.actionState = PurchaseScreen.ActionState.Idle;
						}
						else
						{
							// Not all stamps are Active: look again in one second, whether a stamp
							// was picked or prices are still pending.
							this.actionDuration = 1000;
						}
						break;
					}
					case PurchaseScreen.ActionState.StampSoundPlaying:
						// The sound plays first; the stamp becomes visible 875 ms later.
						this.audioPolicy.PlaySound(this.priceSoundID, 1f, 0f, false, true);
						this.actionDuration = 875;
						this.actionState = PurchaseScreen.ActionState.StampVisualActivated;
						break;
					case PurchaseScreen.ActionState.StampVisualActivated:
						// Activates the stamp picked earlier, shakes the view for 300 ms, then
						// looks for the next priced stamp; each reveal thus takes 1000 + 875 ms
						// after the price is picked up.
						foreach (PurchaseScreen.PriceStampData stamp in this.stampList)
						{
							if (stamp.state == PurchaseScreen.PriceStampState.SoundPlaying)
							{
								stamp.state = PurchaseScreen.PriceStampState.Active;
								break;
							}
						}
						this.actionState = PurchaseScreen.ActionState.ReadyToShowStamp;
						this.trembleScreen = true;
						this.actionDuration = 300;
						break;
					case PurchaseScreen.ActionState.Idle:
						this.trembleScreen = false;
						this.actionDuration = 0;
						break;
					}
				}
			}
		}

		public override void Draw(GameTime gameTime)
		{
			Viewport viewport = base.ScreenManager.GraphicsDevice.Viewport;
			Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);
			SpriteBatch spriteBatch = base.ScreenManager.SpriteBatch;
			SpriteBatch spriteBatch_back = base.ScreenManager.SpriteBatch_back;
			Color color;
			Color textColor;
			Color priceColor;
			Matrix scale = base.ScreenManager.Scale;
			int shakeX = 0;
			int shakeY = 0;
			// Shake offsets run from -5 to 4, as Next's upper bound is exclusive, and go into the
			// matrix translation (M41, M42); the background's source rectangle moves the opposite
			// way.
			if (this.trembleScreen)
			{
				shakeX = this.rand.Next(-5, 5);
				shakeY = this.rand.Next(-5, 5);
				scale.M41 += (float)shakeX;
				scale.M42 += (float)shakeY;
			}
			// Popups fade through alpha with premultiplied colours; a full screen keeps alpha
			// opaque and darkens each channel instead, so at TransitionAlpha 0.5 the text colour
			// is about (100,35,21).
			if (base.IsPopup)
			{
				color = Color.White * base.TransitionAlpha;
				textColor = new Color(200, 69, 41) * base.TransitionAlpha;
				priceColor = new Color(20, 20, 20) * base.TransitionAlpha;
			}
			else
			{
				color = new Color(base.TransitionAlpha, base.TransitionAlpha, base.TransitionAlpha);
				textColor = new Color(200f * base.TransitionAlpha / 255f, 69f * base.TransitionAlpha / 255f, 41f * base.TransitionAlpha / 255f);
				priceColor = new Color(20f * base.TransitionAlpha / 255f, 20f * base.TransitionAlpha / 255f, 20f * base.TransitionAlpha / 255f);
			}
			if (this.backgroundTexture != null)
			{
				// Crops a centred strip with the viewport's aspect from the full texture height; a
				// 1536x2048 texture on a 480x800 viewport gives aspect 0.6, strip width 1228.8 and
				// left edge 153.6.
				float aspectRatio = (float)viewport.Width / (float)viewport.Height;
				float stripWidth = (float)this.backgroundTexture.Height * aspectRatio;
				float stripX = ((float)this.backgroundTexture.Width - stripWidth) / 2f;
				Rectangle sourceRectangle = new Rectangle((int)stripX - shakeX, 0 - shakeY, (int)stripWidth, this.backgroundTexture.Height);
				spriteBatch_back.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
				spriteBatch_back.Draw(this.backgroundTexture, fullscreen, new Rectangle?(sourceRectangle), color, 0f, Vector2.Zero, SpriteEffects.None, 1f);
				spriteBatch_back.End();
			}
			// Everything else is drawn in virtual coordinates through the scale matrix, which
			// carries the shake.
			spriteBatch.Begin(SpriteSortMode.Immediate, null, null, null, null, null, new Matrix?(scale));
			if (this.titleString != null)
			{
				spriteBatch.DrawString(this.font, this.titleString, this.titlePos, textColor, 0.02f, new Vector2(0f, 0f), this.titleScale, SpriteEffects.None, 0.3f);
			}
			if (this.descriptionString != null)
			{
				spriteBatch.DrawString(this.font, this.descriptionString, this.descriptionPos, textColor, 0.02f, new Vector2(0f, 0f), this.descriptionScale, SpriteEffects.None, 0.3f);
			}
			if (this.buttonTexture != null)
			{
				spriteBatch.Draw(this.buttonTexture, this.buttonPos, new Rectangle?(this.buttonTexture.Bounds), color, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.2f);
			}
			// Only Active stamps with a price are drawn, in the order stamp, icon, price; icon and
			// price are rotated -30 degrees around the stamp position.
			foreach (PurchaseScreen.PriceStampData stamp in this.stampList)
			{
				if (stamp.state == PurchaseScreen.PriceStampState.Active && this.stampTexture != null && stamp.priceString != null)
				{
					spriteBatch.Draw(this.stampTexture, stamp.stampPos, new Rectangle?(this.stampTexture.Bounds), color, 0f, stamp.stampCentroid, 1f, SpriteEffects.None, 0.2f);
					if (stamp.storeIcon != null)
					{
						spriteBatch.Draw(stamp.storeIcon, stamp.stampPos, new Rectangle?(stamp.storeIcon.Bounds), color, Global.DegreesToRadians(-30f), stamp.storeIconCentroid, 1.18f, SpriteEffects.None, 0.15f);
					}
					spriteBatch.DrawString(this.priceFont, stamp.priceString, stamp.stampPos, priceColor, Global.DegreesToRadians(-30f), stamp.priceCentroid, stamp.priceScale, SpriteEffects.None, 0.1f);
				}
			}
			spriteBatch.End();
			base.Draw(gameTime);
		}

		/// <summary>
		/// Answers for other products are ignored. The price for the event's store is formatted for
		/// the price font; an empty result leaves that store's stamp in PriceRequested, so it is
		/// never shown.
		/// </summary>
		private void PurchaseEventHandler(object sender, PurchaseProductData productEvent)
		{
			switch (productEvent.purchaseEvent)
			{
			case PurchaseEvent.InfoSucceeded:
				if (this.productID == productEvent.productID)
				{
					this.infoRequestActive = false;
					this.priceString = "";
					string unformattedPrice;
					// TryGetValue leaves unformattedPrice null when the store has no entry, which
					// FormatPriceString turns into an empty string.
					productEvent.productPrices.TryGetValue(productEvent.eventStoreID, out unformattedPrice);
					this.priceString = this.FormatPriceString(unformattedPrice, this.priceFont);
					if (this.priceString != null && this.priceString != "")
					{
						foreach (PurchaseScreen.PriceStampData stamp in this.stampList)
						{
							// Only the first stamp of that store still waiting for a price takes
							// it, which lets Update reveal it.
							if (stamp.storeID == productEvent.eventStoreID && stamp.state == PurchaseScreen.PriceStampState.PriceRequested)
							{
								stamp.priceString = this.priceString;
								if (stamp.storeIcon != null)
								{
									// Fits the price into 65% of the icon width and 70% of its
									// height, at most natural size, then enlarges it by 1.18 like
									// the icon; a 200x100 icon and a 260x40 price give x 0.5 and y
									// 1, so (0.5,1) becomes (0.59,1.18).
									Vector2 priceSize = this.priceFont.MeasureString(this.priceString);
									float x = Math.Min((float)stamp.storeIcon.Width * 0.65f / priceSize.X, 1f);
									float y = Math.Min((float)stamp.storeIcon.Height * 0.7f / priceSize.Y, 1f);
									Vector2 priceScale = new Vector2(Math.Min(x, y), y);
									priceScale *= 1.18f;
									stamp.priceScale = priceScale;
									float scaledIconWidth = (float)stamp.storeIcon.Width * 1.1f;
									float priceTextWidth = priceSize.X * priceScale.X;
									// The origin is divided by the scale because DrawString
									// applies the origin before scaling; it places the text
									// relative to the icon centre.
									stamp.priceCentroid = new Vector2(stamp.storeIconCentroid.X - scaledIconWidth + priceTextWidth + 10f, stamp.storeIconCentroid.Y + 5f) / priceScale;
								}
								else
								{
									// Without an icon the price is drawn at natural size, centred
									// on the stamp position through the negated draw offset.
									stamp.priceScale = Vector2.One;
									stamp.priceCentroid = -1f * Global.GetStringDrawPosition(this.priceString, this.priceFont);
								}
								stamp.state = PurchaseScreen.PriceStampState.PriceReceived;
								break;
							}
						}
					}
				}
				break;
			// Billing unavailable only clears the pending flag; stamps stay hidden.
			case PurchaseEvent.InfoFailedBillingUnavailable:
				this.infoRequestActive = false;
				break;
			case PurchaseEvent.PurchaseSucceeded:
				// A completed purchase closes the screen; cancelled or invalid purchases only
				// re-enable taps.
				this.purchaseRequestActive = false;
				this.ExitPurchaseScreen(PurchaseEventArgs.ExitReason.PurchaseSucceeded);
				break;
			case PurchaseEvent.PurchaseFailedCanceled:
				this.purchaseRequestActive = false;
				break;
			case PurchaseEvent.PurchaseFailedPurchaseInvalid:
				this.purchaseRequestActive = false;
				break;
			}
		}

		/// <summary>
		/// Keeps only characters the price font contains, after mapping one non-ASCII separator to
		/// a comma. A dot right after a dropped character is dropped too: "Rs.99" with no R or s in
		/// the font gives "99", while " 1.99" keeps its dot. Spaces at both ends are trimmed, and
		/// null input gives an empty string.
		/// </summary>
		private string FormatPriceString(string unformattedPrice, SpriteFont priceFont)
		{
			string formattedPrice = "";
			if (unformattedPrice != null)
			{
				ReadOnlyCollection<char> characters = priceFont.Characters;
				bool previousDropped = false;
				for (int i = 0; i < unformattedPrice.Length; i++)
				{
					char c = unformattedPrice[i];
					if (c == '\u066b')
					{
						c = ',';
					}
					if (characters.Contains(c))
					{
						if (c == '.' && previousDropped)
						{
							previousDropped = true;
						}
						else
						{
							formattedPrice += c;
							previousDropped = false;
						}
					}
					else
					{
						previousDropped = true;
					}
				}
				formattedPrice = formattedPrice.Trim(new char[]
				{
					' '
				});
			}
			return formattedPrice;
		}
	}
}
