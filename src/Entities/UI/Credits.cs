/*
 * Shows a credits screen built from centered white labels. They are created once while hidden,
 * placed around the layer's center by Show, and then scrolled upward by Activity. The scroll
 * starts 2 seconds after Show and rises at 10 units per second until the node's PositionY reaches
 * ContentSize.Height + 565. Show resets both the position and the timer, so each call restarts the
 * sequence.
 */
using CocosSharp;
using Fenvivel.Utils;
using System;
using Microsoft.Xna.Framework;

namespace Fenvivel.Entities.UI
{
    public class Credits : CCNode
    {

        private CCLabel lblAuthorLabel;
        private CCLabel lblAuthor;
        private CCLabel lblMoreCredits;
        private CCLabel lblMoreCredits2;
        private CCLabel lblMoreCredits3;
        private CCLabel lblMoreCredits4;

        private CCLabel lblTap;

        /// <summary>
        /// Its ContentSize sets the label positions and the scroll limit.
        /// </summary>
        private CCLayer layer;

        /// <summary>
        /// Reset by Show. Scrolling waits until it passes 2 seconds.
        /// </summary>
        float timeSinceStart;

        public Credits(CCLayer layer)
        {
            this.Visible = false;
            this.layer = layer;
            lblAuthorLabel = MC.Curr.GetLabel("作者为", 40, "CloisterBlack");
            lblAuthorLabel.IsAntialiased = true;
            lblAuthorLabel.HorizontalAlignment = CCTextAlignment.Center;
            lblAuthorLabel.Color = new CCColor3B(255, 255, 255);
            AddChild(lblAuthorLabel, 0);

            lblAuthor = MC.Curr.GetLabel("Jordan Reyes", 30, "CloisterBlack");
            lblAuthor.IsAntialiased = true;
            lblAuthor.HorizontalAlignment = CCTextAlignment.Center;
            lblAuthor.Color = new CCColor3B(255, 255, 255);
            AddChild(lblAuthor, 0);


            var credits = "\r\n音乐作者为Alex Morgan\r\n(www.composer.example)\r\n\r\n图形作者为OpenGameArt.org:\r\n单位绘图为SpriteSmith\r\n\r\n在知识共享下的公共领域奉献\r\n(https://creativecommons.org/publicdomain/zero/1.0)\r\n\r\nSounds:\r\nExplodemini 音效作者为Chris Holloway sound-studio.example\nLicensed under CC BY 3.0 http://creativecommons.org/licenses/by/3.0/\nHosted on opengameart.org\r\n\r\nFonts:\r\nCloister Black by Jamie Fletcher \r\nMunro font by Ten by Twenty - FontSpace\r\n";


            lblMoreCredits = MC.Curr.GetLabel(credits, 20, "CloisterBlack");
            lblMoreCredits.IsAntialiased = true;
            lblMoreCredits.HorizontalAlignment = CCTextAlignment.Center;
            // Sized to the screen with word wrapping so long credit lines break inside it.
            lblMoreCredits.Dimensions = new CCSize(GConst.ScreenWidth, GConst.ScreenHeight);
            lblMoreCredits.LineBreak = CCLabelLineBreak.Word;
            lblMoreCredits.Color = new CCColor3B(255, 255, 255);
            AddChild(lblMoreCredits, 0);

            lblTap = MC.Curr.GetLabel("触摸以返回", 40, "CloisterBlack");
            lblTap.IsAntialiased = true;
            lblTap.HorizontalAlignment = CCTextAlignment.Center;
            lblTap.Color = new CCColor3B(255, 255, 255);
            AddChild(lblTap, 0);

            Schedule(Activity);
        }


        public void Show()
        {

            Visible = true;
            // Resetting PositionY lets a repeated Show restart the scroll from the start.
            this.PositionY = 0;
            lblAuthorLabel.PositionX = layer.ContentSize.Width / 2;
            lblAuthorLabel.PositionY = layer.ContentSize.Height / 2;

            lblAuthor.PositionX = layer.ContentSize.Width / 2;
            lblAuthor.PositionY = layer.ContentSize.Height / 2 - 45;

            lblMoreCredits.PositionX = layer.ContentSize.Width / 2;
            // Offsets below center are 45 for the author, 260 for the credits block and 565 for
            // the tap prompt.
            lblMoreCredits.PositionY = layer.ContentSize.Height / 2 - 260;

            lblTap.PositionX = layer.ContentSize.Width / 2;
            lblTap.PositionY = layer.ContentSize.Height / 2 - 565;

            timeSinceStart = 0;
        }


        public void Activity(float seconds)
        {
            try
            {
                timeSinceStart = timeSinceStart + seconds;
                // Scheduled every frame from the constructor, whether or not the node is visible.
                // For example, 5 seconds after Show the node has risen about 30 units, which is 3
                // seconds past the pause at 10 per second.
                if (timeSinceStart > 2 && PositionY < layer.ContentSize.Height + 565)
                {

                    PositionY = PositionY + (seconds * 10);
                }
            }
            catch (Exception ex)
            {
                MC.Curr.ShowException(ex);
            }
        }



    }
}
