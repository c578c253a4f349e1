/*
 * Sets up the game view, its design resolution and first scene, loads the shared sprite sheet, and
 * saves and loads objects as binary files in the personal folder. Initialize must run before Run,
 * because Run hands the director the Scene that Initialize builds. Saves and loads use the same
 * surrogates, so CCNode and Type values are handled the same way in both directions. Saves run on
 * the thread pool under MC.LockObj and first copy the old file to a .bak backup, which LoadObject
 * can restore.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

using CocosSharp;
using Microsoft.Xna.Framework;
using Fenvivel.Entities;
using Fenvivel.Entities.UI;
using Fenvivel.Scenes;
using Fenvivel.Utils;

namespace Fenvivel
{
	public static class GameController
	{
		public static GameScene Scene { get; set; }

		public static CCSpriteSheet SpriteSheet { get; set; }

		public static CCSprite Sprite { get; set; }

		public static void InitializeData()
		{
			SpriteSheet = new CCSpriteSheet ("Data/sheet.plist", "Images/sheet");

			Sprite = new CCSprite ("Images/sheet.png");
			Sprite.BlendFunc = CCBlendFunc.NonPremultiplied;
			Sprite.IsAntialiased = false;
			Sprite.AnchorPoint = CCPoint.AnchorMiddle;
			// Crops the sprite to a 100 by 100 pixel square whose left edge is at x 1024 in the
			// texture.
			Sprite.TextureRectInPixels = new CCRect (1024, 0, 100, 100);

			var tile = Tiles.Instance.TempTiles[0];
		}

		public static CCGameView GameView { get; private set; }

		/// <summary>
		/// Initializes the resolution of the game.
		/// </summary>
		public static void Initialize(CCGameView gameView)
		{
			GameView = gameView;

			// 这个游戏界面设计分辨率
			GameView.DesignResolution = new CCSizeI (GConst.ScreenWidth, GConst.ScreenHeight);

			// Set the resolution policy to ShowAll, which will keep the aspect ratio of the game.  It may use letterbox on some devices.
			GameView.ResolutionPolicy = CCViewResolutionPolicy.ShowAll;

			// Turn on pixel halving so that we don't get scaling artifacts that can
			// sometimes occur on certain devices.
			CCSprite.DefaultHalfTexelOffset = true;

			// The scene is only built here; Run depends on both Scene and GameView being set by
			// this call.
			Scene = new GameScene(GameView);
		}

		/// <summary>
		/// Switches the current director's scene to the new game scene
		/// </summary>
		public static void Run()
		{
			GameView.Director.RunWithScene(Scene);
		}

		/// <summary>
		/// The surrogates a save is written and read with.
		/// </summary>
		static SurrogateSelector Surrogates()
		{
			// A new selector is built for each call, so SaveObject and LoadObject handle any
			// CCNode or Type in a graph with the same surrogate.
			SurrogateSelector selector = new SurrogateSelector ();
			selector.AddSurrogate (typeof(CCNode), new StreamingContext (StreamingContextStates.All), new CCNodeSurrogate());
			selector.AddSurrogate (typeof(Type), new StreamingContext (StreamingContextStates.All), new TypeSurrogate());
			selector.AddSurrogate (typeof(Type).GetType(), new StreamingContext (StreamingContextStates.All), new TypeSurrogate());
			return selector;
		}

		public static void SaveObject(object obj, string filename)
		{
			if (obj == null)
				return;

			string documentsPath = Environment.GetFolderPath (Environment.SpecialFolder.Personal);

			string filePath = Path.Combine (documentsPath, filename);

			BinaryFormatter formatter = new BinaryFormatter ();
			formatter.SurrogateSelector = Surrogates ();
			// The method returns before the file is written, and obj is read when the work item
			// runs. Failures are only logged, never thrown to the caller.
			ThreadPool.
				QueueUserWorkItem (o => {
					try {
					
						// Two queued saves take turns on MC.LockObj, so one cannot copy the file
						// while another writes it.
						lock (MC.LockObj) {
						
							// The previous save is copied to filename.bak, overwriting any older
							// backup.
							if (File.Exists(filePath))
								File.Copy(filePath, filePath + ".bak", true);
						
							using(FileStream  fs = File.OpenWrite (filePath))
							{
								formatter.Serialize (fs, obj);
							}
						}
					}
					catch(Exception ex)
					{
						MC.Curr.LogException(ex);
					}
				});
		}

		public static object LoadObject(string filename)
		{
			string documentsPath = Environment.GetFolderPath (Environment.SpecialFolder.Personal);

			string filePath = Path.Combine (documentsPath, filename);

			if (File.Exists (filePath)) {
				
				try {
					using (Stream input = File.OpenRead (filePath)) {
						var bnf = new  BinaryFormatter ();
						bnf.SurrogateSelector = Surrogates ();

						return bnf.Deserialize (input);
					}
				}
				catch (Exception ex) {
					MC.Curr.LogException(ex);

					// The backup is restored only when the name contains "world", a .bak exists
					// and the error is not a sharing violation. A corrupt world save is replaced
					// by its backup and read again, while a locked file gives null.
					if (!ex.Message.Contains ("Sharing violation") 
						&& filePath.Contains ("world") && File.Exists (filePath + ".bak")) {
					
						File.Copy (filePath + ".bak", filePath, true);
					
						// This second read is outside the try, so an exception thrown here reaches
						// the caller.
						using (Stream input = File.OpenRead (filePath)) {
							var bnf = new  BinaryFormatter ();
							bnf.SurrogateSelector = Surrogates ();
							
							return bnf.Deserialize (input);
						}
					}
				}
			}

			return null;
		}

	}
}
