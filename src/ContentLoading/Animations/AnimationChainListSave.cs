using System.Collections.Generic;
using System.Xml.Serialization;

namespace Fenvivel.ContentLoading.Animations
{
    /// <summary>
    /// Root of an .achx file: its animations, in file order. Held by XmlSerializer.
    /// </summary>
    public class AnimationChainListSave
    {
        [XmlElement("AnimationChain")]
        public List<AnimationChainSave> AnimationChains = new List<AnimationChainSave>();
    }
}
