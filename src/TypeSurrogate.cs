using System;
using System.Runtime.Serialization;

namespace Fenvivel
{
	/// <summary>
	/// Lets a save hold a Type field (UnitEntity.BuildingRequired), which .NET does not serialize
	/// itself: the type is written by name as this holder, and reading the holder gives the type
	/// again. It is registered for Type as well, which the formatter looks up for a null field.
	/// </summary>
	[Serializable]
	public class TypeSurrogate : ISerializationSurrogate, IObjectReference
	{
		private string name;

		public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
		{
			info.SetType(typeof(TypeSurrogate));
			info.AddValue("name", ((Type)obj).AssemblyQualifiedName);
		}

		public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
		{
			return Type.GetType(info.GetString("name"));
		}

		public object GetRealObject(StreamingContext context)
		{
			return Type.GetType(name);
		}
	}
}
