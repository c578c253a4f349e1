/*
 * Builds the new-game panel: back and start buttons, a caption, a label naming the selected
 * civilization, and one leader-head image button per civilization in
 * GameController.Scene.Civilizations. The constructor runs Initialize, so GameController.Scene and
 * its Civilizations must already exist when a StartOptions is created. Clicking a civilization
 * makes it the only Player in the row and sets Scene.SelectedCiv. Start hides the panel, calls
 * Scene.CreateCivs and sets several Scene flags. Back restores the backdrop and Menu. Every
 * handler does nothing while Node is hidden.
 */
using System;
using System.Collections.Generic;
using CocosSharp;
using Fenvivel.Shared.Entities.GameEntities;
using Fenvivel.Utils;

namespace Fenvivel.Entities.UI
{
    [System.Serializable]
    public class StartOptions
    {
        [System.NonSerialized]
        private CCNode node;
        /// <summary>
        /// Field initializers run before the constructor body, so this list already exists when
        /// Initialize fills it.
        /// </summary>
        [System.NonSerialized]
        private List<ImageButton> chooseCivButtons = new List<ImageButton>();
        [System.NonSerialized]
        private Button startButton;
        [System.NonSerialized]
        private Button backButton;
        /// <summary>
        /// Assigned outside this class and dereferenced by BackButton_Click, so it must be set
        /// before the panel is shown.
        /// </summary>
        [System.NonSerialized]
        public CCMenu Menu;
        [System.NonSerialized]
        public CCNode chooseCivNode;
        [System.NonSerialized]
        private CCLabel SelectedCivLabel;

        public CCNode Node
        {
            get
            {
                if (node == null)
                {
                    node = new CCNode();
                }

                return node;
            }
        }

        public StartOptions()
        {
            Initialize();
        }
        private void BackButton_Click(object sender, EventArgs e)
        {
            if (Node.Visible)
            {
                // Shows the regular backdrop and the menu, keeps the full-screen backdrop hidden,
                // and then hides this panel.
                GameController.Scene.DrawBackdrop.Visible = true;
                GameController.Scene.DrawBackdropFullScreen.Visible = false;
                Menu.Visible = true;
                Node.Visible = false;
            }
        }

        /// <summary>
        /// Only the two text buttons are redrawn here; the civilization buttons are redrawn when
        /// the selection changes.
        /// </summary>
        public void Update()
        {
            backButton.Draw();
            startButton.Draw();
        }

        public void Show()
        {
            Update();
            Node.Visible = true;
        }

        /// <summary>
        /// The back and start buttons share the row y 54 at x 128 and 328. Node.PositionY shifts
        /// the whole panel down by 20.
        /// </summary>
        internal void Initialize()
        {
            Node.Visible = false;
            Node.PositionY = -20;

            backButton = new Button("返回", 155, 48, 26, true);
            backButton.Click += BackButton_Click;
            backButton.Node.Position = new CCPoint(128, 54.000004f);

            Node.AddChild(backButton.Node, 99999);

            startButton = new Button("开始", 155, 48, 26, true);
            startButton.Click += StartButton_Click;
            startButton.Node.Position = new CCPoint(328, 54.000004f);

            Node.AddChild(startButton.Node, 99999);

            InitializeChooseCiv();
            Update();
        }

        private void InitializeChooseCiv()
        {
            // The null check means the civilization row is built only once, even if this method is
            // called again.
            if (this.chooseCivNode == null)
            {
                chooseCivNode = new CCNode();
                chooseCivNode.Position = new CCPoint(300, 270);
                this.Node.AddChild(chooseCivNode, 99999);

                var capLabel = MC.Curr.GetLabel("选择返回", 36, "CloisterBlack");
                capLabel.Scale = 1;

                capLabel.IsAntialiased = true;
                capLabel.Dimensions = new CCSize(400, 32);
                capLabel.HorizontalAlignment = CCTextAlignment.Center;
                capLabel.VerticalAlignment = CCVerticalTextAlignment.Center;

                chooseCivNode.AddChild(capLabel, 0);

                SelectedCivLabel = MC.Curr.GetLabel("", 28, "CloisterBlack");
                SelectedCivLabel.Scale = 1;
                SelectedCivLabel.PositionY = -100;
                SelectedCivLabel.Color = CCColor3B.Yellow;
                
                SelectedCivLabel.IsAntialiased = true;
                SelectedCivLabel.Dimensions = new CCSize(400, 32);
                SelectedCivLabel.HorizontalAlignment = CCTextAlignment.Center;
                SelectedCivLabel.VerticalAlignment = CCVerticalTextAlignment.Center;

                chooseCivNode.AddChild(SelectedCivLabel, 0);

                // Worked layout: space starts at -36 and grows by 54 per civilization, so buttons
                // sit at x = -120 + space = -156, -102, -48, 6 and so on, relative to
                // chooseCivNode at (300, 270). All of them sit at y = 1 + (-75) = -74, between the
                // caption at 0 and the selected-name label at -100.
                float space = -36;
                float height = -75;

                foreach (var civ in GameController.Scene.Civilizations)
                {
                    var ib = new ImageButton(" ", 15, civ.LeaderHeadSpriteFileName, 98, 89);
                    ib.Label.Color = new CCColor3B(133, 76, 48);
                    ib.Node.PositionX = -120 + space;
                    ib.Node.Scale = .5f;
                    ib.Node.PositionY = 1 + height;
                    ib.ChosenCiv = civ;
                    ib.Click += ChooseCiv_Click;

                    chooseCivNode.AddChild(ib.Node, 0);

                    chooseCivButtons.Add(ib);
                    // Initial selection follows each civilization's existing PlayerType. If
                    // several are Player, the label ends up showing the last of them; if none is,
                    // the label stays empty until a click.
                    if (civ.PlayerType == PlayerType.Player)
                    {
                        ib.IsSelected = true;
                        UpdateSelectedCiv(ib);
                    }
                    else
                        ib.IsSelected = false;

                    ib.Draw();

                    space += 54;
                }


            }
        }

        /// <summary>
        /// Every civilization in the row is demoted to AI before the clicked one is promoted, so
        /// afterwards exactly one of them is Player. The sender cast relies on this handler being
        /// attached only to ImageButton clicks, as InitializeChooseCiv does.
        /// </summary>
        private void ChooseCiv_Click(object sender, EventArgs e)
        {
            if (Node.Visible)
            {
                foreach (var b in chooseCivButtons)
                {
                    b.ChosenCiv.PlayerType = PlayerType.AI;
                    b.IsSelected = false;
                    b.Draw();
                }
                
                var ib = (ImageButton) sender;
                ib.IsSelected = true;
                ib.ChosenCiv.PlayerType = PlayerType.Player;
                ib.Draw();
                UpdateSelectedCiv(ib);
                GameController.Scene.SelectedCiv = ib.ChosenCiv;
            }
        }

        private void UpdateSelectedCiv(ImageButton ib)
        {
            // The label shows the leader name, a space, then the civilization name.
            SelectedCivLabel.Text = ib.ChosenCiv.LeaderName+ " " + ib.ChosenCiv.Name;
        }

        /// <summary>
        /// CreateCivs runs before the flags are changed. LoadFromSave, CanResume and
        /// StartGameRequested are left set on Scene for code elsewhere to read; none of them is
        /// acted on in this class.
        /// </summary>
        private void StartButton_Click(object sender, System.EventArgs e)
        {
            if (Node.Visible)
            {
                Node.Visible = false;

                GameController.Scene.CreateCivs();

                GameController.Scene.Loading.Visible = true;
                GameController.Scene.DrawBackdrop.Visible = false;
                GameController.Scene.DrawBackdropFullScreen.Visible = false;

                GameController.Scene.LoadFromSave = false;
                GameController.Scene.Menu.Visible = false;
                GameController.Scene.Sky1.Visible = false;

                GameController.Scene.CanResume = false;
                GameController.Scene.StartGameRequested = true;
            }
        }
    }
}
