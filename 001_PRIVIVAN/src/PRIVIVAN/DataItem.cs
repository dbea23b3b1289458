/*
 * Holds one string key and a value of type T, and implements ISerializable: GetObjectData stores
 * both under "Key" and "Value", and the serialization constructor reads those same two names back,
 * casting the value to T.
 */
using System;
using System.Runtime.Serialization;

namespace PRIVIVAN
{
    [Serializable]
    public class DataItem<T> : ISerializable
    {
        public string Key;

        public T Value;

        public DataItem()
        {
            Key = "";
            Value = default(T);
        }

        public DataItem(string k, T v)
        {
            Key = k;
            Value = v;
        }

        /// <summary>
        /// The names read here must match the ones written in GetObjectData, or deserialization
        /// fails.
        /// </summary>
        public DataItem(SerializationInfo info, StreamingContext ctxt)
        {

            Key = info.GetString("Key");
            Value = (T)info.GetValue("Value", typeof(T));


        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("Key", Key);
            info.AddValue("Value", Value);
        }

    }

}
