using System;
using System.IO;
using System.Runtime.Serialization;
public static class ObjectCopier
{
    /// <summary>
    /// Perform a deep Copy of the object.
    /// </summary>
    /// <typeparam name="T">The type of object being copied.</typeparam>
    /// <param name="source">The object instance to copy.</param>
    /// <returns>The copied object.</returns>
    public static T Clone<T>(T source)
    {
        // The type check runs before the null check, so a non-serializable T throws even when
        // source is null.
        if (!typeof(T).IsSerializable)
        {
            throw new ArgumentException("The type must be serializable.", "source");
        }

        // Don't serialize a null object, simply return the default for that object
        if (Object.ReferenceEquals(source, null))
        {
            return default(T);
        }

        // Writing and then reading through the same serializer gives back a separate object graph,
        // not a shared reference.
        DataContractSerializer serializer = new DataContractSerializer(typeof(T));
        Stream stream = new MemoryStream();
        using (stream)
        {
            serializer.WriteObject(stream, source);
            // Rewinding is required because the write leaves the position at the end, where
            // ReadObject would find no data.
            stream.Seek(0, SeekOrigin.Begin);
            return (T)serializer.ReadObject(stream);
        }
    }
}
