/*
 * Holds game-wide state in one lazily created instance reached through Curr: options, tutorial,
 * world, HUD layer, debug flags and light colors. It also has helpers for audio, labels, logging,
 * debug text and pathfinding. PlayMusic and PlaySound read Options, and GetVolumeRelatedToPlayer
 * and GetPathTo read World, so those must be assigned first. LockObj is the static lock that
 * GameController.SaveObject holds around each save write.
 */
using System;
using System.Collections.Generic;
using CocosSharp;
using Microsoft.Xna.Framework;
using Fenvivel.Entities;
using Fenvivel.Entities.UI;
using Fenvivel.Utils.Pathfinder;

namespace Fenvivel.Utils
{
	public sealed class MC
	{
		public Options Options;
		public Tutorial Tutorial;

		public bool ShowDebugCollisions = false;
		public bool ShowDebugActionButtons = false;
		public bool ShowDebugInfo = false;
		public bool ShowDebugPathfinding = false;

		public World World;
		public CCLayer HudLayer;

		public float TimeScale = 45;
		public Dictionary<string, CCColor3B> LightColors = new Dictionary<string, CCColor3B>();
		private Dictionary<string, CCLabel> labels = new Dictionary<string, CCLabel>();

		public double DivisionByChunkWidth;
		public double DivisionByTileWidth;

		private MC ()
		{
			DivisionByChunkWidth = 0.015625;//  1 / 64;
			DivisionByTileWidth = 0.03125;  //  1 / 32;
		}

		public void PlayMusic(string musicFileName, float volume=1.0f, bool loop = true)
		{
			if (Options.Music) {
				CCAudioEngine.SharedEngine.BackgroundMusicVolume = volume;
				CCAudioEngine.SharedEngine.PlayBackgroundMusic (GConst.MusicPath + musicFileName, loop);
			}
		}

		public void StopMusic()
		{
			CCAudioEngine.SharedEngine.StopBackgroundMusic ();
		}

		public void PlaySound(string soundFileName, float volume=0.7f)
		{
			// Zero or negative volume plays nothing, and values above 1 are clamped to 1. The
			// engine-wide effects volume is set before playing. A null or empty name still changes
			// that volume but plays nothing, and playback errors are swallowed.
			if(Options.SoundEffects && volume > 0)
            {
				if (volume > 1.0f)
					volume = 1.0f;
				
				CCAudioEngine.SharedEngine.EffectsVolume = volume;
                try
                {
                    if (String.IsNullOrEmpty(soundFileName) == false)
                        CCAudioEngine.SharedEngine.PlayEffect(GConst.SoundsPath + soundFileName + ".wav", false);
                }
                catch
                {

                }
			}
		}

		/// <summary>
		/// Matches a few fixed English words exactly and case-sensitively, so "ally" comes back
		/// unchanged. The dictionary is rebuilt on every call.
		/// </summary>
		public static string getReplaceStr(String src_str) {
			Dictionary<String ,String > translations =new  Dictionary<string, string>() ;
			translations.Add ("Ally", "盟友");
			translations.Add ("Cautious", "微妙");
			translations.Add ("Neutral", "一般");
			translations.Add ("Hostile", "敌对");
			translations.Add ("Friendly", "友好");
			if (translations.ContainsKey (src_str)) {
				return translations [src_str];
			}
			return src_str;
		}
		internal CCLabel GetLabel(string text, int size, string font = "CloisterBlack")
		{
			// Labels come out 7 points smaller than asked: GetLabel("Ally", 20) gives a 13-point
			// label showing the replacement text for "Ally".
			size = size - 7;
			return new CCLabel(getReplaceStr(text), GConst.FontsPath + font + ".ttf", size, CCLabelFormat.SystemFont) { IsAntialiased = true};
		}

		public void LogException(Exception ex)
		{
			Android.Util.Log.Debug("Fenvivel", ex.Message + " " + ex.StackTrace);
		}

		public void ShowException(Exception ex)
		{
			LogException(ex);
		}

		public void ShowDebugText(string text)
		{
			if (HudLayer == null)
				return;

			// The backdrop and its container node are built on the first call and reused
			// afterwards.
			if (drawBackdrop == null) {
				drawBackdrop = new CCDrawNode ();
				drawBackdrop.DrawRect (new CCRect (0, 330, 600, 32), new CCColor4B (20, 20, 20, 150));

				debugInfo = new CCNode ();
				debugInfo.AddChild (drawBackdrop);
			}
			
			// If we have created an alert message alread then
			// we simply change its text as we need not create
			// a new CCLabel
			if (debugLabel == null)
			{
				// Create a label
				debugLabel = Curr.GetLabel(text, 20);
				debugLabel.IsAntialiased = true;
				debugLabel.Dimensions = new CCSize(584, 32);
				debugLabel.LineBreak = CCLabelLineBreak.Word;
				debugLabel.HorizontalAlignment = CCTextAlignment.Left;
				debugLabel.PositionX = 300;
				debugLabel.PositionY = 335;
				debugLabel.Color = new CCColor3B (255, 255, 255);

				// Attaching happens only on this first pass; later calls just change the text.
				debugInfo.AddChild (debugLabel, 99999);
				HudLayer.AddChild (debugInfo, 99999);
			}

			// Set the text
			debugLabel.Text = text;
		}

		private static volatile MC instance;
		private static object syncRoot = new Object();

		public static MC Curr
		{
			get 
			{
				// The volatile field lets the unlocked check skip the lock once an instance
				// exists. The second check under syncRoot stops two threads from both constructing
				// one.
				if (instance == null) 
				{
					lock (syncRoot) 
					{
						if (instance == null) 
							instance = new MC();
					}
				}
				return instance;
			}
		}

		public TouchScreenInput TouchScreen { get; internal set; }
		public MainActivity Activity { get; internal set; }
		private CCDrawNode drawBackdrop;
		private CCLabel debugLabel;
		private CCNode debugInfo;
		public static object LockObj = new object();

		internal float GetVolumeRelatedToPlayer(CCPoint position)
		{
			var distance = CCPoint.Distance (position, World.GameCursor.Center);

			// Volume falls linearly with distance from the cursor and is clamped at 0: 100 units
			// away gives 0.75, and 400 or more gives 0.
			float volume = 1 - (distance / 400f);

			if (volume < 0)
				volume = 0;
			
			return volume;
		}

		public List<Point> GetPathTo(Point startLocation, Point endLocation, bool canSwim, bool canWalk = true, UnitEntity unit = null)
		{
			List<Point> walkedLocations = null;
			// Only the start X is used to pick the map. When no map comes back, the method returns
			// null instead of a path.
			var pathfinderMap = World.GetPathfindingmap(startLocation.X, canSwim, canWalk, unit);
			if (pathfinderMap != null)
				walkedLocations = new MyPathFinder(new SearchParameters (startLocation, endLocation, pathfinderMap.Map)).FindPath ();
			
			return walkedLocations;
		}
	}
}
