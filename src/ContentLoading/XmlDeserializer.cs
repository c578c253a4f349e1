using System.Xml.Serialization;
using Android.App;

namespace Fenvivel.ContentLoading
{
    /// <summary>
    /// Reads XML content files from the app's assets. Activity must be set before the first
    /// call; MainActivity does it in OnCreate.
    /// </summary>
    public class XmlDeserializer
    {
        static XmlDeserializer self;

        public static XmlDeserializer Self
        {
            get
            {
                if (self == null)
                    self = new XmlDeserializer();
                return self;
            }
        }

        public Activity Activity { get; set; }

        /// <summary>
        /// fileName is an asset path, e.g. "Content/Animations/playeranimations.achx".
        /// </summary>
        public T XmlDeserialize<T>(string fileName)
        {
            using (var stream = this.Activity.Assets.Open(fileName))
            {
                var serializer = new XmlSerializer(typeof(T));
                return (T)serializer.Deserialize(stream);
            }
        }
    }
}
