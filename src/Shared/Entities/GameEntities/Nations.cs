/*
 * Defines six playable civilizations as subclasses of Civilization. Each one fixes a fill colour
 * and a border colour and runs a private InitCiv from both of its constructors. InitCiv sets the
 * display name, the leader name and the aggressiveness, appends the city names in order, and then
 * sets the leader head sprite file and calls InitLeaderHead. The classes differ only in these
 * values.
 */
using System;
using Microsoft.Xna.Framework;
using Fenvivel.Entities;
using Fenvivel.Entities.UI;
using Fenvivel.Utils;
using CocosSharp;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;
using Fenvivel.Entities.GameEntities;

namespace Fenvivel.Shared.Entities.GameEntities
{
    /// <summary>
    /// Fill alpha 15 out of 255 makes the area colour faint, while the border alpha of 150 is much
    /// more opaque.
    /// </summary>
    [Serializable]
    public class ByzantineEmpire : Civilization
    {
        public override CCColor4B CivColor
        {
            // The getter builds a new CCColor4B value (red, green, blue, alpha) on each read.
            get { return new CCColor4B(0, 240, 0, 15); }
        }

        public override CCColor4B BorderColor
        {
            // Byzantine, Russian and English borders use this same value, so the border alone does
            // not tell these three apart.
            get { return new CCColor4B(159, 8, 7, 150); }
        }

        /// <summary>
        /// Initializes the Civilization
        /// </summary>
        public ByzantineEmpire()
        {
            // The implicit base constructor runs before InitCiv, so the values set there are
            // applied on top of whatever the base has set up.
            InitCiv();
        }

        private void InitCiv()
        {
            Name = "拜占庭";
            LeaderName = "查士丁尼";
            Aggresiveness = 8;
            // The names are appended in this order, 16 of them.
            CityNames.Add("罗马");
            CityNames.Add("佛罗伦萨");
            CityNames.Add("君士坦丁堡");
            CityNames.Add("米兰");
            CityNames.Add("希腊");
            CityNames.Add("雪城");
            CityNames.Add("威尼斯");
            CityNames.Add("巴勒莫");
            CityNames.Add("几内亚");
            CityNames.Add("拉文纳");
            CityNames.Add("阿奎拉");
            CityNames.Add("尼亚波利");
            CityNames.Add("布林迪西");
            CityNames.Add("锡拉库扎");
            CityNames.Add("比萨");
            CityNames.Add("维罗纳");

            // The sprite name is set just before InitLeaderHead, so it is already in place when
            // that call runs.
            LeaderHeadSpriteFileName = "RomanLeaderHead.png";
            InitLeaderHead();
        }

        /// <summary>
        /// The id and player type go to the base constructor first, and then the same InitCiv runs
        /// as in the parameterless constructor.
        /// </summary>
        public ByzantineEmpire(int id, PlayerType playerType)
            : base(id, playerType)
        {
            InitCiv();
        }
    }

    /// <summary>
    /// Uses fill alpha 20 with a dark purple border.
    /// </summary>
    [Serializable]
    public class FranceCivilization : Civilization
    {
        public override CCColor4B CivColor
        {
            get { return new CCColor4B(212, 79, 226, 20); }
        }

        public override CCColor4B BorderColor
        {
            get { return new CCColor4B(97, 51, 102, 150); }
        }


        /// <summary>
        /// Initializes the Civilization
        /// </summary>
        public FranceCivilization()
        {
            // Runs the same setup as the two-argument constructor, only without an id or player
            // type.
            InitCiv();
        }


        private void InitCiv()
        {
            Name = "法兰西";
            LeaderName = "查理曼";
            // At 6, this sits between the Polish 5 and the German 7.
            Aggresiveness = 6;
            // Nine names, the shortest list in this file; one keeps its accented Latin spelling.
            CityNames.Add("帕斯");
            CityNames.Add("鲁昂");
            CityNames.Add("Orléans");
            CityNames.Add("拓尔思");
            CityNames.Add("波尔多");
            CityNames.Add("里昂");
            CityNames.Add("第戎");
            CityNames.Add("兰斯");
            CityNames.Add("梅斯");

            LeaderHeadSpriteFileName = "FranksLeaderHead.png";
            InitLeaderHead();
        }

        public FranceCivilization(int id, PlayerType playerType)
            : base(id, playerType)
        {
            InitCiv();
        }
    }

    /// <summary>
    /// Uses a red fill at alpha 20.
    /// </summary>
    [Serializable]
    public class PolishCivilization : Civilization
    {
        public override CCColor4B CivColor
        {
            get { return new CCColor4B(215, 43, 64, 20); }
        }

        public override CCColor4B BorderColor
        {
            // The border is pure white at alpha 150; it is the only white border here.
            get { return new CCColor4B(255, 255, 255, 150); }


        }

        /// <summary>
        /// Initializes the Civilization
        /// </summary>
        public PolishCivilization()
        {
            InitCiv();
        }

        private void InitCiv()
        {
            Name = "波兰";
            LeaderName = "卡奇米日维洛基";
            // 5 is the lowest aggressiveness of the six civilizations.
            Aggresiveness = 5;
            // 13 names, several of them in Latin script with Polish diacritics.
            CityNames.Add("克拉科夫");
            CityNames.Add("Poznań");
            CityNames.Add("格涅兹诺");
            CityNames.Add("华沙");
            CityNames.Add("Gdańsk");
            CityNames.Add("Zamość");
            CityNames.Add("卢布林");
            CityNames.Add("Toruń");
            CityNames.Add("Płock");
            CityNames.Add("Lwów");
            CityNames.Add("Przemyśl");
            CityNames.Add("莱格尼察");
            CityNames.Add("Wrocław");

            LeaderHeadSpriteFileName = "PolishLeaderHead.png";
            InitLeaderHead();
        }

        public PolishCivilization(int id, PlayerType playerType)
            : base(id, playerType)
        {
            InitCiv();
        }
    }

    /// <summary>
    /// Uses a yellow fill at alpha 20.
    /// </summary>
    [Serializable]
    public class GermanCivilization : Civilization
    {
        public override CCColor4B CivColor
        {
            get { return new CCColor4B(255, 204, 30, 20); }
        }

        public override CCColor4B BorderColor
        {
            // The border is almost black, with each channel at 7.
            get { return new CCColor4B(7, 7, 7, 150); }


        }

        /// <summary>
        /// Initializes the Civilization
        /// </summary>
        public GermanCivilization()
        {
            InitCiv();
        }

        private void InitCiv()
        {
            Name = "德意志";
            LeaderName = "奥托一世";
            // 7 is the second highest aggressiveness value used here.
            Aggresiveness = 7;
            // 15 names, appended in list order like the others.
            CityNames.Add("柏林");
            CityNames.Add("Straßburg");
            CityNames.Add("汉堡");
            CityNames.Add("乌尔姆");
            CityNames.Add("马格德堡");
            CityNames.Add("特里尔");
            CityNames.Add("亚琛");
            CityNames.Add("雷根斯堡");
            CityNames.Add("美因茨");
            CityNames.Add("科隆");
            CityNames.Add("布拉格");
            CityNames.Add("维也纳");
            CityNames.Add("但泽");
            CityNames.Add("纽伦堡");
            CityNames.Add("Lübeck");

            LeaderHeadSpriteFileName = "GermanLeaderHead.png";
            InitLeaderHead();
        }

        public GermanCivilization(int id, PlayerType playerType)
            : base(id, playerType)
        {
            InitCiv();
        }
    }

    /// <summary>
    /// Uses a yellow-green fill at alpha 15 and the shared dark red border.
    /// </summary>
    [Serializable]
    public class RussianCivilization : Civilization
    {
        public override CCColor4B CivColor
        {
            get { return new CCColor4B(211, 226, 0, 15); }
        }

        public override CCColor4B BorderColor
        {
            get { return new CCColor4B(159, 8, 7, 150); }
        }


        /// <summary>
        /// Initializes the Civilization
        /// </summary>
        public RussianCivilization()
        {
            InitCiv();
        }


        private void InitCiv()
        {
            Name = "俄罗斯";
            LeaderName = "伊凡大帝";
            // Uses 8, the highest value in this file, which the Byzantine and English
            // civilizations share.
            Aggresiveness = 8;
            // 14 names.
            CityNames.Add("诺夫哥罗德");
            CityNames.Add("莫斯科");
            CityNames.Add("别尔哥罗德");
            CityNames.Add("切尔尼戈夫");
            CityNames.Add("基辅");
            CityNames.Add("明斯克");
            CityNames.Add("波洛茨克");
            CityNames.Add("罗斯托夫");
            CityNames.Add("梁赞");
            CityNames.Add("斯摩棱斯克");
            CityNames.Add("维什戈罗德");
            CityNames.Add("沃洛格达");
            CityNames.Add("苏兹达尔");
            CityNames.Add("圣彼得堡");

            // The file name is assigned before InitLeaderHead, as in every class here.
            LeaderHeadSpriteFileName = "RussianLeaderHead.png";
            InitLeaderHead();
        }

        public RussianCivilization(int id, PlayerType playerType)
            : base(id, playerType)
        {
            InitCiv();
        }
    }

    /// <summary>
    /// Uses a blue fill at alpha 15 and the shared dark red border.
    /// </summary>
    [Serializable]
    public class EnglishCivilization : Civilization
    {
        public override CCColor4B CivColor
        {
            get { return new CCColor4B(0, 7, 226, 15); }
        }

        public override CCColor4B BorderColor
        {
            get { return new CCColor4B(159, 8, 7, 150); }
        }


        /// <summary>
        /// Initializes the Civilization
        /// </summary>
        public EnglishCivilization()
        {
            InitCiv();
        }


        private void InitCiv()
        {
            Name = "英格兰";
            LeaderName = "开拓者威廉";
            // Uses 8, the highest aggressiveness in the file.
            Aggresiveness = 8;
            // 17 names, the longest city list in this file.
            CityNames.Add("伦敦");
            CityNames.Add("纽约");
            CityNames.Add("布里斯托尔");
            CityNames.Add("纽卡斯尔");
            CityNames.Add("考文垂");
            CityNames.Add("林肯");
            CityNames.Add("诺维奇");
            CityNames.Add("牛津");
            CityNames.Add("波士顿");
            CityNames.Add("伊普斯维奇");
            CityNames.Add("索尔兹伯里");
            CityNames.Add("坎特伯雷");
            CityNames.Add("剑桥");
            CityNames.Add("斯坦福");
            CityNames.Add("雷丁");
            CityNames.Add("科尔切斯特");
            CityNames.Add("诺丁汉");

            LeaderHeadSpriteFileName = "EnglishLeaderHead.png";
            InitLeaderHead();
        }

        /// <summary>
        /// Like the other civilizations, the id and player type reach only the base constructor;
        /// InitCiv does not use them.
        /// </summary>
        public EnglishCivilization(int id, PlayerType playerType)
            : base(id, playerType)
        {
            InitCiv();
        }
    }
}
