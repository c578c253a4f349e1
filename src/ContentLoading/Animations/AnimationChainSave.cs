using System.Collections.Generic;
using System.Xml.Serialization;

namespace Fenvivel.ContentLoading.Animations
{
    /// <summary>
    /// One named animation of an .achx file, held by XmlSerializer.
    /// </summary>
    public class AnimationChainSave
    {
        public string Name;

        [XmlElement("Frame")]
        public List<AnimationFrameSave> Frames = new List<AnimationFrameSave>();
    }
}
