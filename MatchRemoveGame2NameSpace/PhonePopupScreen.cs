/*
 * Shows a level-result popup over the gameplay screen, with a scrolling title or message ticker,
 * level-pack and level digits from a counter strip, and up to three LEDs that light in sequence
 * according to Score. The constructor stores the values, Activate loads textures and lowers the
 * song volume, and ExitScreen restores the volume. Update advances the ticker and a timed state
 * machine: fanfare sound, then LEDs one by one, then an optional award popup. Draw renders
 * everything shifted by the same transition offset that Update applies once to the button tap
 * areas.
 */
using System;
using GameStateManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input.Touch;

namespace MatchRemoveGame2NameSpace
{
	class PhonePopupScreen : PhoneMenuScreen
	{
		public enum PopUpTextureType { Large, Small };
		
		/// <summary>
		/// Parent gameplay screen; it is stored here but not read anywhere else in this class.
		/// </summary>
		public GameplayScreen screenParent;

		public Texture2D backgroundTexture = null;
		
		public Texture2D counterTexture = null;
		public Texture2D titleTexture = null;
		
		/// <summary>
		/// Default ticker text, shown whenever MessageString is null.
		/// </summary>
		protected string TitleString;
		protected string MessageString;
		/// <summary>
		/// Upper-cased text actually scrolled. Update rebuilds it each frame from MessageString or
		/// TitleString.
		/// </summary>
		private string tickerString;
		private int tickerIndex;
		private int tickerElapsed;
		/// <summary>
		/// Maximum number of characters shown at once: 13, or 8 for Chinese cultures.
		/// </summary>
		private int tickerLimit;
		
		protected Color TitleStringColor;
		/// <summary>
		/// Static, so it is shared by every instance. Activate replaces it with a fresh all-off
		/// array, and Draw only switches entries on.
		/// </summary>
		private static Texture2D[] greenLightTexture = null;
		public string TitleContentString = null;
		public string BackgroundContentString = null;
		
		public int LevelPack = 0;
		public int Level = 0;
		/// <summary>
		/// Compared against 0, 1 and 2 to decide how many of the three LEDs light. Any value of 3
		/// or more lights all three.
		/// </summary>
		private int Score = 0;
		
		/// <summary>
		/// Number of LEDs to show lit (0 to 3). It is only ever raised, step by step, by the action
		/// states.
		/// </summary>
		private int lightUpLed;
		/// <summary>
		/// Moves the level and score labels up by 5 pixels under Chinese cultures; otherwise it
		/// stays 0.
		/// </summary>
		private float chineseLabelOffsetY;
		
		private Rectangle drawArea_levelPack;
		private Rectangle drawArea_levelUpper;
		private Rectangle drawArea_levelLower;
		
		private string levelString;
		private string scoreString;
		
		/// <summary>
		/// States advance in declaration order, and each one sets the delay before the next one
		/// runs. Idle ends the sequence.
		/// </summary>
		private enum ActionState { PreAction, Fanfare, Led1, Led2, Led3, PostAction, Idle };
		
		private ActionState actionState;	
		private int actionElapsedTime;
		private int actionDuration;
		private int preActionDuration;
		
		/// <summary>
		/// The constructor sets these delays to 0, and a zero delay lets the next state run in the
		/// same update.
		/// </summary>
		protected int fanfareDuration;
		protected int led1Duration;
		protected int led2Duration;
		protected int led3Duration;
		
		/// <summary>
		/// Sound IDs of 0 mean no sound is played for that step.
		/// </summary>
		protected int fanfareSoundID;
		protected int ledSoundID;
		protected int led2SoundID;
		protected int led3SoundID;
		
		/// <summary>
		/// When greater than 0, PostAction opens an AwardPopupScreen with this value once and then
		/// clears it.
		/// </summary>
		protected int awardPopup;
		
		private bool adsShown = false;

		
		public PhonePopupScreen(GameplayScreen screen,int levelPack, int level, int score, string titleContentString, string titleString, Color titleColor)
			: base("")
		{
			screenParent = screen;
			IsPopup = true;
			LevelPack = levelPack;
			Level = level;
			Score = score;
			lightUpLed = 0;
			
			TitleString = titleString;
			// Starts the ticker on the title, since no message has been set yet.
			tickerString = TitleString.ToUpper();
			tickerElapsed = 0;
			tickerLimit = 13;
			
			MessageString = null;
			TitleStringColor = titleColor;
			
			TitleContentString = titleContentString;
			
			BackgroundContentString = "background_popup";
			
			actionDuration = 0;
			actionElapsedTime = 0;
			// Pause between the screen appearing and the fanfare step. PreAction starts with a
			// zero duration, so Fanfare is queued on the first update.
			preActionDuration = 700;
			fanfareDuration = 0;
			led1Duration = 0;
			led2Duration = 0;
			led3Duration = 0;
			
			actionState = ActionState.PreAction; 

			IsSerializable = false;
			
		}

		//
		// ACTIVATE
		// 
		public override void Activate(bool instancePreserved)
		{
			base.Activate(instancePreserved);

			if (!instancePreserved)
			{
				// The content manager is created only if base.Activate did not supply one. Unload
				// relies on it existing.
				if(content == null)
				{
					content = new ContentManager(ScreenManager.Game.Services, "Content");
				}
			
				backgroundTexture = content.Load<Texture2D>("graphics/" + BackgroundContentString);
				titleTexture = content.Load<Texture2D>("graphics/"+TitleContentString);
				counterTexture = content.Load<Texture2D>("graphics/counter_numbers");
				
				greenLightTexture = new Texture2D[3];
				greenLightTexture[0] = ScreenManager.greenLightOff;
				greenLightTexture[1] = ScreenManager.greenLightOff;
				greenLightTexture[2] = ScreenManager.greenLightOff;
				
				// Lowers the song volume while the popup is up. ExitScreen raises it back to 1.0.
				audioPolicy.SetSongVolume(0.05f,0.05f);
				
				if(Localization.Culture.Name.StartsWith("zh"))
				{
					tickerLimit = 8;
					chineseLabelOffsetY = -5;
				}
				
				// The counter strip stacks digits 30 pixels apart, with 0 at y=302. For example,
				// Level 27 gives an upper digit 2 at y=242 and a lower digit 7 at y=92.
				drawArea_levelPack = new Rectangle(0, 302-30*(LevelPack%10), 33, 33);
				drawArea_levelUpper = new Rectangle(0, 302-30*(Level/10), 33, 33);
				drawArea_levelLower = new Rectangle(0, 302-30*(Level%10), 33, 33);
				
				levelString = Localization.String_Label_Level.ToUpper();
				scoreString = Localization.String_Label_Score.ToUpper();
			}
			
		}
		
		//
		// EXIT SCREEN
		//
		public override void ExitScreen()
		{
			// Restores the music volume that Activate lowered.
			audioPolicy.SetSongVolume(1.0f,0.05f);
			
			base.ExitScreen();	
		}

		//
		// UNLOAD
		//
		public override void Unload()
		{
			content.Unload();
			base.Unload();
		}
		
		//
		// ON CANCEL
		//
		protected override void OnCancel()
		{
			ExitScreen();
			
			base.OnCancel();
		}
		
		
		/// <summary>
		/// Replaces the ticker text with a message and restarts scrolling from the first character.
		/// The title returns once the message has scrolled through or timed out.
		/// </summary>
		public void SetMessage(string message)
		{
			MessageString = message;
			tickerIndex = 0;
			tickerElapsed = 0;
		}
		
		
		//
		// UPDATE
		//
		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			ScreenState prevState = ScreenState;
			
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
			
			ScreenState curState = ScreenState;
			
			// Runs once, on the frame the transition finishes. posDelt is computed after
			// base.Update, so tap areas receive the same resting offset Draw gives the buttons.
			// The transition position is squared and scaled by -200, then 46 is subtracted.
			if(prevState == ScreenState.TransitionOn && curState == ScreenState.Active)
			{
				float posDelt = (float)Math.Pow(TransitionPosition,2);
				posDelt *= -200;
				posDelt -= 46;
				
				foreach(LabelButton button in MenuButtons)
				{
					button.TapArea.Y += (int)posDelt;
					button.SecondaryTapArea.Y += (int)posDelt;
				}
			}
			
			if(!coveredByOtherScreen)
			{
				//ticker logic
				tickerElapsed += gameTime.ElapsedGameTime.Milliseconds;
				
				// Text longer than the window scrolls. It holds for more than 2000 ms at index 0,
				// then advances one character after each further 200 ms. For a 20-character string
				// with a limit of 13, Draw shows 13 characters, then fewer, until index 20
				// triggers a reset to the title.
				if(tickerString.Length > tickerLimit)
				{
					// Checked before advancing, so Draw gets one frame with index equal to the
					// length, which yields an empty substring, before the reset.
					if(tickerIndex >= tickerString.Length)
					{
						MessageString = null;
						tickerIndex = 0;
						tickerElapsed = 0;
					}
					
					if( (tickerIndex == 0 && tickerElapsed > 2000) || (tickerIndex > 0 && tickerElapsed > 200) )
					{
						tickerIndex +=1;
						tickerElapsed = 0;
					}
					
					if( (tickerIndex == 0 && tickerElapsed > 2000) || (tickerIndex > 0 && tickerElapsed > 200) )
					{
						tickerIndex +=1;
						tickerElapsed = 0;
					}
				}				
				else
				{
					// Short text does not scroll. A message is shown for just over 3000 ms before
					// reverting to the title.
					if(tickerElapsed > 3000)
					{
						MessageString = null;
						tickerIndex = 0;
						tickerElapsed = 0;
					}
				}
				
				if(MessageString != null)
				{
					tickerString = MessageString.ToUpper();
				}
				else
				{
					tickerString = TitleString.ToUpper();
				}
				
				
				//handle actions
				
				actionElapsedTime += gameTime.ElapsedGameTime.Milliseconds;
				
				// The loop lets several states pass in one update when their durations are 0.
				// Elapsed time resets at each step, so leftover milliseconds are discarded rather
				// than carried over.
				while(actionElapsedTime >= actionDuration && actionState != ActionState.Idle)
				{
					actionElapsedTime = 0;
					
					switch(actionState)
					{
					case ActionState.PreAction:
						actionState = ActionState.Fanfare;
						actionDuration = preActionDuration;
						break;
					case ActionState.Fanfare:
						if(fanfareSoundID != 0)
						{
							audioPolicy.PlaySound(fanfareSoundID,1.0f,0,false,true);
						}
						actionState = ActionState.Led1;
						actionDuration = fanfareDuration;
						break;
					case ActionState.Led1:
						// Each LED state lights its LED only if Score exceeds the LED's index. Its
						// duration and transition still apply, so timing does not depend on Score.
						if(Score>0)
						{
							lightUpLed = 1;
							
							if(ledSoundID != 0)
							{
								audioPolicy.PlaySound(ledSoundID,1.0f,0,false,true);
							}
						}
						
						actionDuration = led1Duration;
						actionState = ActionState.Led2;
						break;
					case ActionState.Led2:
						
						if(Score>1)
						{
							lightUpLed = 2;
							if(led2SoundID != 0)
							{
								audioPolicy.PlaySound(led2SoundID,1.0f,0,false,true);
							}
						}

						
						actionDuration = led2Duration;
						actionState = ActionState.Led3;
						break;
					case ActionState.Led3:
						if(Score>2)
						{
							lightUpLed = 3;
							if(led3SoundID != 0)
							{
								audioPolicy.PlaySound(led3SoundID,1.0f,0,false,true);	
							}
						}
						
						actionDuration = led3Duration;
						actionState = ActionState.PostAction;
						break;
					
					
					case ActionState.PostAction:
						
						if(awardPopup > 0)
						{
							ScreenManager.AddScreen(new AwardPopupScreen(0,awardPopup), ControllingPlayer);
							awardPopup = 0;
						}
						
						actionState = ActionState.Idle;
						break;
					}
				}
				
			}
		}

		//
		// DRAW
		//
		public override void Draw(GameTime gameTime)
		{
			GraphicsDevice graphicsDevice = ScreenManager.GraphicsDevice;
			SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
			SpriteFont font = ScreenManager.titleFont;
			
			// Same offset formula as in Update. During transitions the popup slides upward by up
			// to 200 pixels, and it rests 46 pixels up.
			float posDelt = (float)Math.Pow(TransitionPosition,2);
			posDelt *= -200;
			posDelt -= 46;
			
			// Immediate mode draws sprites in call order. The counter digits drawn first therefore
			// end up beneath the background texture.
			spriteBatch.Begin(SpriteSortMode.Immediate, null, null, null, null, null, ScreenManager.Scale);
			
			//background
			spriteBatch.Draw(counterTexture,new Vector2(235,356+posDelt), drawArea_levelPack, Color.White * TransitionAlpha);			
			spriteBatch.Draw(counterTexture,new Vector2(290,356+posDelt), drawArea_levelUpper, Color.White * TransitionAlpha);
			spriteBatch.Draw(counterTexture,new Vector2(328,356+posDelt), drawArea_levelLower, Color.White * TransitionAlpha);
			
			
			// Centres the background horizontally on x=240.
			int bgX = 240-(backgroundTexture.Width/2);
			spriteBatch.Draw(backgroundTexture,new Vector2(bgX,posDelt), Color.White * TransitionAlpha);
			spriteBatch.Draw(titleTexture,new Vector2(67,252+posDelt), Color.White * TransitionAlpha);
			
			// Shows at most tickerLimit characters starting at tickerIndex, clamped so the
			// substring never runs past the end.
			spriteBatch.DrawString(ScreenManager.transponderFont, tickerString.Substring(tickerIndex, Math.Min(tickerLimit,tickerString.Length-tickerIndex)), new Vector2(97, 267+posDelt), TitleStringColor * TransitionAlpha);
			
			spriteBatch.DrawString(font, levelString, new Vector2(113, 359+chineseLabelOffsetY+posDelt), new Color(161,162,167) * TransitionAlpha, 0, Vector2.Zero, 0.75f, SpriteEffects.None, 0);
			spriteBatch.DrawString(font, scoreString, new Vector2(113, 397+chineseLabelOffsetY+posDelt), new Color(161,162,167) * TransitionAlpha, 0, Vector2.Zero, 0.75f, SpriteEffects.None, 0);
			
			// Only switches LEDs on. Because lightUpLed only rises, previously lit entries never
			// need resetting here.
			if(lightUpLed == 1)
			{
				greenLightTexture[0] = ScreenManager.greenLightOn;
			}
			
			else if(lightUpLed == 2)
			{
				greenLightTexture[0] = ScreenManager.greenLightOn;
				greenLightTexture[1] = ScreenManager.greenLightOn;
			}
			else if(lightUpLed == 3)
			{
				greenLightTexture[0] = ScreenManager.greenLightOn;
				greenLightTexture[1] = ScreenManager.greenLightOn;
				greenLightTexture[2] = ScreenManager.greenLightOn;
			}
			
			Vector2 pos = new Vector2(221,367+posDelt);
			
			for(int i=0; i<3; i++)
			{
				spriteBatch.Draw(greenLightTexture[i], pos, Color.White * TransitionAlpha);	
				pos.X += 40;
			}
			
			
			foreach(LabelButton button in MenuButtons)
			{
				// Buttons receive the same offset so they slide with the popup.
				button.Draw(this,(int)posDelt);
			}

			spriteBatch.End();
			
			base.Draw(gameTime);
		}
	}
}
