/*
 * Runs a step-by-step tutorial as a panel over the game, using a fixed chain of steps linked by
 * NextStepName from Start through End to Finish. Each step has message text and ok and exit
 * captions. A callback scheduled on Node adds to TutorialTimer each frame; once more than one
 * second has passed and MC.Curr.Options.TutorialEnabled is set, it shows the current step and
 * pauses play by clearing Scene.GamePlaying. Ok dismisses a step so the player can try it. Other
 * code then reports the action through CompleteStep, and Activity advances once the timer passes
 * one second again. Exit, and ok on the End step, turn the tutorial option off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CocosSharp;
using Fenvivel.Shared.Entities;
using Fenvivel.Shared.Entities.GameEntities;
using Fenvivel.Utils;

namespace Fenvivel.Entities.UI
{

    public class Tutorial
    {
        [System.NonSerialized]
        private CCNode node;
        [System.NonSerialized]
        private CCDrawNode drawNode = new CCDrawNode();
        [System.NonSerialized]
        private CCEventListenerTouchAllAtOnce touchListener;
        [System.NonSerialized]
        private CCLabel label;
        [System.NonSerialized]
        private Button okButton;
        [System.NonSerialized]
        private Button exitButton;
        public TutorialStepName CurrentStep;
        private List<TutorialStep> steps = new List<TutorialStep>();
        /// <summary>
        /// Set by CompleteStep and consumed by Activity, which defers the actual advance until the
        /// timer passes one second.
        /// </summary>
        private bool goToNextStep;
        /// <summary>
        /// Seconds since the last reset. Ok and CompleteStep reset it to 0 (or -3), and it is
        /// compared against 1 to gate the first display, each advance and the exit button.
        /// </summary>
        public float TutorialTimer;
        /// <summary>
        /// Stops Activity from showing the first step on every frame. Exit clears it, so the panel
        /// can reappear if the option is turned back on.
        /// </summary>
        private bool tutorialStarted;

        public CCNode Node
        {
            get
            {
                if (node == null)
                    node = new CCNode();

                return node;
            }
        }

        public Tutorial()
        {
            Node.PositionX = 50;
            Node.PositionY = 50;
            // Background box with a translucent dark grey fill (alpha 160 of 255) and a 1-unit
            // white border, at z-order 0 behind the label.
            drawNode.DrawRect(new CCRect(-10, 40, 525, 230), new CCColor4B(40, 40, 40, 160), 1, new CCColor4B(255, 255, 255, 255));
            Node.AddChild(drawNode, 0);
            Node.Visible = false;

            label = MC.Curr.GetLabel("", 21, "CloisterBlack");
            label.IsAntialiased = true;
            label.Dimensions = new CCSize(420, 252);
            label.LineBreak = CCLabelLineBreak.Word;
            label.HorizontalAlignment = CCTextAlignment.Center;
            label.PositionX = 250;
            label.PositionY = 130;

            Node.AddChild(label, 101);

            touchListener = new CCEventListenerTouchAllAtOnce();

            touchListener.OnTouchesBegan = HandleTouchesBegan;

            Node.AddEventListener(touchListener, null);

            // Both buttons start hidden with empty captions; ShowMessage sets the caption and
            // visibility for each step.
            okButton = new Button("", 150, 48, 22, true);
            okButton.Click += OkButton_Click;
            okButton.Node.Position = new CCPoint(120, 50);
            okButton.Node.Visible = false;

            Node.AddChild(okButton.Node, 0);

            exitButton = new Button("", 150, 48, 22, true);
            exitButton.Click += ExitButton_Click;
            exitButton.Node.Position = new CCPoint(280, 50);
            exitButton.Node.Visible = false;

            Node.AddChild(exitButton.Node, 0);

            // Steps are looked up by StepName with FirstOrDefault, so list order does not matter,
            // but each NextStepName must name a step in the list. Finish has no entry and ends the
            // chain.
            steps.Add(new TutorialStep() {
                StepName = TutorialStepName.Start,
                OkButtonText = "OK",
                ExitButtonText = "No",
                NextStepName = TutorialStepName.Moving,
                Text = "欢迎来到符号时代！\r\n\r\n 请注意此版本为抢先体验版所以还有很多要素需要加入。你需要教程吗？\r\n",
            });

            steps.Add(new TutorialStep()
            {
                StepName = TutorialStepName.Moving,
                OkButtonText = "试试",
                ExitButtonText = "跳过教程",
                NextStepName = TutorialStepName.Jumping,
                Text = "控制十字键来移动你的角色。你的角色会随十字键指向的方向移动。试试吧。",
            });

            steps.Add(new TutorialStep()
            {
                StepName = TutorialStepName.Jumping,
                OkButtonText = "试试",
                ExitButtonText = "跳过教程",
                NextStepName = TutorialStepName.Zooming,
                Text = "很好！现在试着按住十字键的左上方来跳跃。",
            });

            steps.Add(new TutorialStep()
            {
                StepName = TutorialStepName.Zooming,
                OkButtonText = "试试",
                ExitButtonText = "跳过教程",
                NextStepName = TutorialStepName.Digging,
                Text = "在屏幕上捏手势来缩放。尝试放大。",
            });

            steps.Add(new TutorialStep()
            {
                StepName = TutorialStepName.Digging,
                OkButtonText = "试试",
                ExitButtonText = "跳过教程",
                NextStepName = TutorialStepName.Chopping,
                Text = "牛逼！您可以通过打孔或使用适当的工具来获取资源。靠近你想挖掘的块然后使用右十字键向正确的方向推。试着挖些草。",
            });

            steps.Add(new TutorialStep()
            {
                StepName = TutorialStepName.Chopping,
                OkButtonText = "试试",
                ExitButtonText = "跳过教程",
                NextStepName = TutorialStepName.Crafting,
                Text = "试着推树干来砍倒最近的树。没有工具的话这或许会花掉一些时间。",
            });

            steps.Add(new TutorialStep()
            {
                StepName = TutorialStepName.Crafting,
                OkButtonText = "试试",
                ExitButtonText = "跳过教程",
                NextStepName = TutorialStepName.Sticks,
                Text = "牛逼！现在你拥有足够的资源了，是时候来造些东西了。点击目录里的锤子，选择树干然后放入手工栏。然后点击“创造”按钮来制造木板。",
            });

            steps.Add(new TutorialStep()
            {
                StepName = TutorialStepName.Sticks,
                OkButtonText = "试试",
                ExitButtonText = "跳过教程",
                NextStepName = TutorialStepName.PickAxe,
                Text = "吊炸天！现在我们要来做真正的工具啦！首先我们需要几根棍子。点击锤子然后把木板放进手工栏，最后点击“创造”按钮。",
            });

            steps.Add(new TutorialStep()
            {
                StepName = TutorialStepName.PickAxe,
                OkButtonText = "试试",
                ExitButtonText = "跳过教程",
                NextStepName = TutorialStepName.Build,
                Text = "想做稿我们需要一些石头。你可以通过点击“列表”按钮，来查看制造菜单里可用的列表。查看稿的目录然后尝试制造它。",
            });

            steps.Add(new TutorialStep()
            {
                StepName = TutorialStepName.Build,
                OkButtonText = "试试",
                ExitButtonText = "跳过教程",
                NextStepName = TutorialStepName.BuildInBackground,
                Text = "现在我们来试试建一些房子。点击右上角的橙色镐。它会改变到建筑模式。现在，您可以通过从库存中选择它们并点击角色附近的瓦片来放置块。",
            });

            steps.Add(new TutorialStep()
            {
                StepName = TutorialStepName.BuildInBackground,
                OkButtonText = "试试",
                ExitButtonText = "跳过教程",
                NextStepName = TutorialStepName.Attach,
                Text = "您也可以在背景放置块。 要这样做，只需在库存中选择木板，然后点击上一步中放置的木板。 它将在背景创建墙壁。",
            });

            steps.Add(new TutorialStep()
            {
                StepName = TutorialStepName.Attach,
                OkButtonText = "试试",
                ExitButtonText = "跳过教程",
                NextStepName = TutorialStepName.End,
                Text = "牛逼，你现在可以在墙壁上放火把。 尝试使用棒和煤制作一个火炬，然后尝试将火把放到墙上。",
            });

            // End has an empty exit caption, so ShowMessage shows only the ok button on this step.
            steps.Add(new TutorialStep()
            {
                StepName = TutorialStepName.End,
                OkButtonText = "Play the game",
                ExitButtonText = "",
                NextStepName = TutorialStepName.Finish,
                Text = "罗马不是在一天中建造的，而另一方面，天空是有极限的，其实这真的很有意思）;探索这部游戏的乐趣吧！",
            });

            // Registers Activity to run every frame, receiving the elapsed seconds.
            Node.Schedule(Activity);
        }

        /// <summary>
        /// Worked timing: after CompleteStep sets the timer to 0, the advance happens on the first
        /// frame where the sum exceeds 1, about one second later. For Chopping the timer starts at
        /// -3, so the delay is about four seconds. Once CurrentStep is Finish the timer stops and
        /// the panel is kept hidden. Exceptions go to MC.Curr.ShowException instead of escaping the
        /// scheduled callback.
        /// </summary>
        private void Activity(float seconds)
        {
            try
            {
                if (CurrentStep != TutorialStepName.Finish)
                {
                    TutorialTimer += seconds;
                    if (!tutorialStarted  && MC.Curr.Options.TutorialEnabled && TutorialTimer > 1)
                    {
                        Node.Visible = true;
                        tutorialStarted = true;
                        DisplayCurrentStep();
                    }

                    // This check runs even when the tutorial option is off, but NextStep itself
                    // does nothing then.
                    if (TutorialTimer > 1 && goToNextStep)
                    {
                        goToNextStep = false;
                        NextStep();
                    }
                }
                else
                    Node.Visible = false;
            }
            catch (Exception ex)
            {
                MC.Curr.ShowException(ex);
            }
        }

        /// <summary>
        /// Play stays paused while a step's message is up, until ok or exit sets GamePlaying back
        /// to true.
        /// </summary>
        private void DisplayCurrentStep()
        {
            GameController.Scene.GamePlaying = false;
            var step = steps.FirstOrDefault((s) => s.StepName == CurrentStep);
            this.ShowMessage(step.Text, step.OkButtonText, step.ExitButtonText);
        }

        private void ExitButton_Click(object sender, EventArgs e)
        {
            // The timer check makes exit clicks within the first second after a reset do nothing.
            if (Node.Visible && TutorialTimer > 1)
            {
                Node.Visible = false;
                // CurrentStep is left unchanged and tutorialStarted is cleared, so re-enabling the
                // option later shows the same step again.
                MC.Curr.Options.TutorialEnabled = false;
                GameController.Scene.GamePlaying = true;
                tutorialStarted = false;
            }
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            if (Node.Visible)
            {
                // Start needs no in-game action, so ok advances straight to the next step. On End,
                // ok closes the tutorial by turning the option off. On any other step, ok only
                // hides the panel and resumes play, and that step stays current until CompleteStep
                // reports it.
                if (CurrentStep == TutorialStepName.Start)
                {
                    NextStep();
                }
                else if (CurrentStep == TutorialStepName.End)
                {
                    TutorialTimer = 0;
                    MC.Curr.Options.TutorialEnabled = false;
                    Node.Visible = false;
                    GameController.Scene.GamePlaying = true;
                }
                else
                {
                    TutorialTimer = 0;
                    Node.Visible = false;
                    GameController.Scene.GamePlaying = true;
                }

            }
        }

        /// <summary>
        /// A null or empty caption hides its button; otherwise the caption is set and the button is
        /// redrawn to show it.
        /// </summary>
        private void ShowMessage(string text, string okButtonText, string exitButtonText)
        {
            label.Text = text;
            if (!string.IsNullOrEmpty(okButtonText))
            {
                okButton.Node.Visible = true;
                okButton.Caption = okButtonText;
                okButton.Draw();
            }
            else
                okButton.Node.Visible = false;

            if (!string.IsNullOrEmpty(exitButtonText))
            {
                exitButton.Node.Visible = true;
                exitButton.Caption = exitButtonText;
                exitButton.Draw();
            }
            else
                exitButton.Node.Visible = false;
        }
        private void HandleTouchesBegan(List<CCTouch> touches, CCEvent touchEvent)
        {
            try
            {
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        /// <summary>
        /// Moves CurrentStep to its successor and displays it, but only while the option is on. If
        /// CurrentStep has no entry in steps, as with Finish, nothing changes.
        /// </summary>
        internal void NextStep()
        {
            if (MC.Curr.Options.TutorialEnabled)
            {
                Node.Visible = true;
                var step = steps.FirstOrDefault((s) => s.StepName == CurrentStep);
                if (step != null)
                {
                    CurrentStep = step.NextStepName;
                    DisplayCurrentStep();
                }
            }
        }

        /// <summary>
        /// A report for any step other than the current one is ignored, so steps cannot be
        /// completed out of order. The check reads MC.Curr.Tutorial's CurrentStep, while the timer
        /// and flag it sets belong to this instance.
        /// </summary>
        internal void CompleteStep(TutorialStepName step)
        {
            if (MC.Curr.Options.TutorialEnabled && MC.Curr.Tutorial.CurrentStep == step)
            {
                if (MC.Curr.Tutorial.CurrentStep == TutorialStepName.Chopping)
                    TutorialTimer = -3;
                else
                    TutorialTimer = 0;

                goToNextStep = true;
            }
        }


        /// <summary>
        /// One link of the chain: message text, the captions for the two buttons (an empty caption
        /// hides its button), and the step that follows.
        /// </summary>
        private class TutorialStep
        {
            public TutorialStepName StepName;
            public string Text;
            public string OkButtonText;
            public string ExitButtonText;
            public TutorialStepName NextStepName;
        }
    }
}
