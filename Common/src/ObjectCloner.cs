/*
 * Deep-copies an object graph by binary serialization into a memory stream and reading it back.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Common
{
    public class ObjectCloner
    {
        static public T Clone<T>(T source)
        {
            // The check uses the declared type T, not the instance's runtime type.
            if (!typeof(T).IsSerializable)
            {
                throw new Exception("object must be serializable to be cloned");
            }

            // A null source returns default(T) without serializing.
            if (Object.ReferenceEquals(source, null))
            {
                return default(T);
            }

            BinaryFormatter formatter = new BinaryFormatter();
            Stream stream = new MemoryStream();
            using (stream)
            {
                formatter.Serialize(stream, source);
                // The stream must be rewound to the start before deserializing.
                stream.Seek(0, SeekOrigin.Begin);
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
