/*
 * Holds the player's settings (sound effects, music, tutorial, controller type, civilization
 * borders, grid) and builds a hidden panel of buttons that toggles them. The constructor calls
 * Initialize, which creates the buttons on the lazily created Node and fills their captions. Show
 * refreshes the captions and reveals the panel. Each click handler acts only while Node is
 * visible, flips one setting and refreshes the captions. The back button hands control back to
 * Menu and passes this instance to GameController.SaveObject. The [NonSerialized] marks keep the
 * UI objects and ShowGrid out of serialized state, leaving only the setting fields.
 */
using System;
using CocosSharp;
using Fenvivel.Shared.Entities.GameEntities;
using Fenvivel.Utils;

namespace Fenvivel.Entities.UI
{
    [System.Serializable]
    public class Options
    {
        [System.NonSerialized]
        private CCNode node;
        [System.NonSerialized]
        public bool ShowGrid;
        [System.NonSerialized]
        private Button soundsButton;
        [System.NonSerialized]
        private Button musicButton;
        [System.NonSerialized]
        private Button tutorialButton;
        [System.NonSerialized]
        private Button controllerButton;
        [System.NonSerialized]
        private Button backButton;
        /// <summary>
        /// Menu is assigned outside this class, and BackButton_Click dereferences it, so it must be
        /// set before the back button is clicked while the panel is visible.
        /// </summary>
        [System.NonSerialized]
        public CCMenu Menu;
        /// <summary>
        /// ShowCivBorders is serialized like the four setting fields below, but no button on this
        /// panel changes it.
        /// </summary>
        public bool ShowCivBorders = true;
        /// <summary>
        /// The node is created on first access rather than by a field initializer; Initialize, run
        /// from the constructor, is its first caller.
        /// </summary>
        public CCNode Node
        {
            get
            {
                if (node == null)
                    node = new CCNode();

                return node;
            }
        }

        public Options()
        {
            Initialize();
        }

        public bool SoundEffects = true;
        public bool Music = true;
        public bool TutorialEnabled = false;
        public ControllerType ControllerType = ControllerType.DPad;

        /// <summary>
        /// Settings reach GameController.SaveObject only here, so toggles made on the panel are
        /// handed on only when the player leaves through the back button.
        /// </summary>
        private void BackButton_Click(object sender, EventArgs e)
        {
            if (Node.Visible)
            {
                Menu.Visible = true;
                Node.Visible = false;
                GameController.SaveObject(this, GConst.OptionsFile);
            }
        }

        private void MusicButton_Click(object sender, EventArgs e)
        {
            if (Node.Visible)
            {
                // Turning music on starts "sb_jade.mp3" through MC.Curr.PlayMusic; turning it off
                // calls StopMusic.
                Music = !Music;
                if (Music)
                {
                    MC.Curr.PlayMusic("sb_jade.mp3", 1, true);
                }
                else
                    MC.Curr.StopMusic();

                SetButtonCaptions();
            }
        }

        private void SoundsButton_Click(object sender, EventArgs e)
        {
            if (Node.Visible)
            {
                SoundEffects = !SoundEffects;
                // A sound plays only when effects have just been switched on, so switching on is
                // audible and switching off is silent.
                if (SoundEffects)
                {
                    MC.Curr.PlaySound("mypop", 0.7f);
                }
                SetButtonCaptions();
            }
        }

        /// <summary>
        /// Picks an on or off caption for each toggle from the current field values, then redraws
        /// every button so the new caption appears. A ControllerType other than DPad or Standard
        /// leaves the controller caption unchanged. The buttons must already exist, so Initialize
        /// has to run first.
        /// </summary>
        public void SetButtonCaptions()
        {
            if (SoundEffects)
                soundsButton.Caption = "声音开启";
            else
                soundsButton.Caption = "声音关闭";

            if (Music)
                musicButton.Caption = "音乐开启";
            else
                musicButton.Caption = "音乐关闭";

            if (TutorialEnabled)
                tutorialButton.Caption = "教程开启";
            else
                tutorialButton.Caption = "教程关闭";

            if (ControllerType == ControllerType.DPad)
                controllerButton.Caption = "控制器：十字键";
            else if (ControllerType == ControllerType.Standard)
                controllerButton.Caption = "控制器：屏幕";

            soundsButton.Draw();
            musicButton.Draw();
            // The tutorial and controller buttons are hidden on every caption refresh, so only
            // sounds, music and back appear, although all five captions are kept current.
            tutorialButton.Node.Visible = false;
            tutorialButton.Draw();
            controllerButton.Node.Visible = false;
            controllerButton.Draw();
            backButton.Draw();
        }

        public void Show()
        {
            SetButtonCaptions();
            Node.Visible = true;
        }

        /// <summary>
        /// Layout: two columns at x 145 and 325, with rows at y 144 and 108. Back sits centred
        /// below at x 235, the midpoint (145 + 325) / 2. Every button uses z-order 99999, and
        /// Node.PositionY shifts the whole panel down by 20.
        /// </summary>
        internal void Initialize()
        {
            Node.Visible = false;
            Node.PositionY = -20;

            soundsButton = new Button("声音开启", 155, 48, 26, true);
            soundsButton.Click += SoundsButton_Click;
            soundsButton.Node.Position = new CCPoint(145, 144);

            Node.AddChild(soundsButton.Node, 99999);

            musicButton = new Button("音乐开启", 155, 48, 26, true);
            musicButton.Click += MusicButton_Click;
            musicButton.Node.Position = new CCPoint(325, 144);

            Node.AddChild(musicButton.Node, 99999);

            tutorialButton = new Button("教程开启", 155, 48, 26, true);
            tutorialButton.Click += TutorialButton_Click;
            tutorialButton.Node.Position = new CCPoint(145, 108.00001f);

            Node.AddChild(tutorialButton.Node, 99999);

            controllerButton = new Button("控制器：十字键", 155, 48, 22, true);
            controllerButton.Click += ControllerButton_Click;
            controllerButton.Node.Position = new CCPoint(325, 108.00001f);

            Node.AddChild(controllerButton.Node, 99999);

            backButton = new Button("返回", 155, 48, 26, true);
            backButton.Click += BackButton_Click;
            backButton.Node.Position = new CCPoint(235, 72);

            Node.AddChild(backButton.Node, 99999);

            this.SetButtonCaptions();
        }

        /// <summary>
        /// Switches between the two controller types; any value other than DPad becomes DPad.
        /// </summary>
        private void ControllerButton_Click(object sender, EventArgs e)
        {
            if (Node.Visible)
            {
                if (ControllerType == ControllerType.DPad)
                    ControllerType = ControllerType.Standard;
                else
                    ControllerType = ControllerType.DPad;

                SetButtonCaptions();
            }
        }

        private void TutorialButton_Click(object sender, EventArgs e)
        {
            if (Node.Visible)
            {
                TutorialEnabled = !TutorialEnabled;
                SetButtonCaptions();
            }

        }
    }
}
