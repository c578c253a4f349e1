using System.Runtime.Serialization;
using CocosSharp;

namespace Fenvivel
{
	/// <summary>
	/// Lets a save pass over a CCNode met in the object graph. Nothing of the node is written, and
	/// loading gives back a new, empty node: scene nodes are built again by Initialize.
	/// </summary>
	public class CCNodeSurrogate : ISerializationSurrogate
	{
		public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
		{
		}

		public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
		{
			return new CCNode();
		}
	}
}
