/*
 * Computes sky and sun colours from the in-game hour and passes the sun's brightness to the
 * world's lighting. Update works at most once per counted-down second: it refreshes every active
 * chunk's lightmap, sets SkyColor and Sun.SunColor for the current hour band, turns the sun colour
 * into a brightness byte no lower than GConst.MinSunLightValue, and stores that byte as
 * World.SunLightValue. SetSkyGradient records the second colour of each gradient as DestSkyColor.
 */
namespace Fenvivel.Entities
{
    using CocosSharp;
    using Microsoft.Xna.Framework;
    using System;

    public class Sky
    {
        /// <summary>
        /// Created lazily by the Node getter; not serialized.
        /// </summary>
        [NonSerialized]
        private CCNode node;

        public CCColor3B SkyColor;

        [NonSerialized]
        public Sun Sun;

        [NonSerialized]
        private CCDrawNode drawNode;

        /// <summary>
        /// Seconds left before the next sky update; it starts at 0, so the first Update call does
        /// the work.
        /// </summary>
        private float updateSkyTimer;
        private int cloudUpdateFrameskip;

        public CCColor3B DestSkyColor;

        public CCNode Node
        {
            get
            {
                if (node == null)
                    node = new CCNode();

                return node;
            }
        }

        private DateTime lastTimeUpdated = DateTime.Now;

        /// <summary>
        /// Exceptions during setup are logged and swallowed, so construction always completes. The
        /// initial gradient leaves DestSkyColor at (175, 204, 255).
        /// </summary>
        public Sky()
        {
            try
            {
                drawNode = new CCDrawNode();
                drawNode.BlendFunc = CCBlendFunc.NonPremultiplied;

                Sun = new Sun();
                SkyColor = new CCColor3B(255, 255, 255);
                SetSkyGradient(new Color(204, 248, 255), new Color(175, 204, 255));
            }
            catch (Exception exc)
            {
                Fenvivel.Utils.MC.Curr.LogException(exc);
            }
        }

        /// <summary>
        /// Weighted luminance with weights summing to 1, truncated to a byte; for example, (255,
        /// 200, 50) gives 54.213 + 143.04 + 3.61 = 200.863, which becomes 200.
        /// </summary>
        private byte GetColorBrightness(Color c)
        {
            return (byte)(c.R * 0.2126 + c.G * 0.7152 + c.B * 0.0722);
        }

        internal void Update(float TimeHour, float seconds)
        {
            try
            {
                // The call that drives the timer to zero or below still returns, so the work
                // happens on the call after that.
                if (updateSkyTimer > 0)
                {
                    updateSkyTimer -= seconds;
                    return;
                }

                // Lightmaps are refreshed before the new colours and SunLightValue are computed in
                // this call.
                foreach (var chunk in Fenvivel.Utils.MC.Curr.World.ActiveChunks)
                    chunk.UpdateLightmap(false);

                GetSunAndSkyColor(TimeHour);
                updateSkyTimer = 1;
                var lightestColor = new Color(Sun.SunColor.R, Sun.SunColor.G, Sun.SunColor.B);
                var sunBrightness = GetColorBrightness(lightestColor);

                // Clamped so nights never drop the world's sun light below the configured minimum.
                if (sunBrightness < GConst.MinSunLightValue)
                    sunBrightness = GConst.MinSunLightValue;

                Fenvivel.Utils.MC.Curr.World.SunLightValue = sunBrightness;

                // The sun is updated and shown only for hours strictly between 5 and 21.
                if (TimeHour > 5 && TimeHour < 21)
                {
                    Sun.Update();
                    Sun.Node.Visible = true;
                }
                else
                {
                    Sun.Node.Visible = false;
                }
            }
            catch (Exception exc)
            {
                Fenvivel.Utils.MC.Curr.LogException(exc);
            }
        }

        /// <summary>
        /// Each hour band has a fraction percent running from 0 to 1 through the band; c_top
        /// becomes SkyColor and c_bottom becomes the sun colour. For example, at hour 14 the 12–16
        /// band gives percent 0.5, so c_bottom is the grey 244 midway between 255 and 233. Hours
        /// below 0 or from 24 up match no band and leave both colours black.
        /// </summary>
        private void GetSunAndSkyColor(float TimeHour)
        {
            Color c_top = new Color(0, 0, 0);
            Color c_bottom = new Color(0, 0, 0);

            if (TimeHour >= 12 && TimeHour < 16) //12PM to 4PM
            {
                var percent = (TimeHour - 12) / 4.0f;
                c_top = Color.Lerp(new Color(204, 248, 255), new Color(175, 204, 255), percent);
                c_bottom = Color.Lerp(new Color(255, 255, 255), new Color(233, 233, 233), percent);
                SetSkyGradient(c_top, new Color(175, 204, 255));
            }
            else if (TimeHour >= 16 && TimeHour < 19) //4PM to 7PM
            {
                var percent = (TimeHour - 16) / 3.0f;

                c_top = Color.Lerp(new Color(175, 204, 255), new Color(102, 158, 255), percent);
                c_bottom = Color.Lerp(new Color(233, 233, 233), new Color(255, 200, 50), percent);
                SetSkyGradient(c_top, new Color(255, 200, 50));
            }
            else if (TimeHour >= 19 && TimeHour < 20) //7PM to 8PM
            {
                var percent = (TimeHour - 19) / 1.0f;

                c_top = Color.Lerp(new Color(102, 158, 255), new Color(102, 158, 255), percent);
                c_bottom = Color.Lerp(new Color(255, 200, 50), new Color(255, 137, 92), percent);
                SetSkyGradient(c_top, new Color(255, 131, 76));
            }
            else if (TimeHour >= 20 && TimeHour < 22) //8PM to 10PM
            {
                var percent = (TimeHour - 20) / 2.0f;
                c_top = Color.Lerp(new Color(102, 158, 255), new Color(21, 33, 53), percent);
                c_bottom = Color.Lerp(new Color(255, 137, 92), new Color(20, 20, 20), percent);
                SetSkyGradient(c_top, new Color(58, 97, 168));
            }
            else if (TimeHour >= 22 && TimeHour < 24) //10PM to 12AM
            {
                var percent = (TimeHour - 22) / 2.0f;

                c_top = Color.Lerp(new Color(21, 33, 53), new Color(21, 33, 53), percent);
                c_bottom = Color.Lerp(new Color(20, 20, 20), new Color(0, 0, 0), percent);
                SetSkyGradient(c_top, new Color(21, 33, 53));
            }
            else if (TimeHour >= 0 && TimeHour < 5) //12AM to 5AM
            {
                var percent = TimeHour / 5.0f;

                c_top = Color.Lerp(new Color(21, 33, 53), new Color(21, 33, 53), percent);
                c_bottom = Color.Lerp(new Color(0, 0, 0), new Color(11, 11, 11), percent);
                SetSkyGradient(new Color(21, 33, 53), c_top);
            }
            else if (TimeHour >= 5 && TimeHour < 6) //5AM to 6AM
            {
                var percent = (TimeHour - 5) / 1.0f;

                c_top = Color.Lerp(new Color(21, 33, 53), new Microsoft.Xna.Framework.Color(175, 204, 255), percent);
                c_bottom = Color.Lerp(new Color(180, 180, 180), new Color(255, 200, 50), percent);
                SetSkyGradient(new Color(21, 33, 53), c_top);
            }
            else if (TimeHour >= 6 && TimeHour < 7) //6AM to 7AM
            {
                var percent = (TimeHour - 6) / 1.0f;

                c_top = Color.Lerp(new Color(175, 204, 255), new Microsoft.Xna.Framework.Color(255, 200, 50), percent);
                c_bottom = Color.Lerp(new Color(255, 200, 50), new Color(233, 233, 233), percent);
                SetSkyGradient(new Color(175, 204, 255), c_top);
            }
            else if (TimeHour >= 6 && TimeHour < 12) //7AM to 12PM
            {
                var percent = (TimeHour - 7) / 5.0f;

                c_top = Color.Lerp(new Color(255, 200, 50), new Color(204, 248, 255), percent);
                c_bottom = Color.Lerp(new Color(233, 233, 233), new Color(255, 255, 255), percent);
                SetSkyGradient(new Color(204, 248, 255), c_top);
            }

            SkyColor = new CCColor3B(c_top.R, c_top.G, c_top.B);
            Sun.SunColor = new CCColor3B(c_bottom.R, c_bottom.G, c_bottom.B);
        }

        /// <summary>
        /// Stores only c2 as DestSkyColor; lastTimeUpdated advances only when more than a second
        /// has passed since its last value.
        /// </summary>
        private void SetSkyGradient(Color c1, Color c2)
        {
            DestSkyColor = new CCColor3B(c2.R, c2.G, c2.B);
            var now = DateTime.Now;

            if ((now - lastTimeUpdated).TotalSeconds > 1)
                lastTimeUpdated = now;
        }
    }
}
