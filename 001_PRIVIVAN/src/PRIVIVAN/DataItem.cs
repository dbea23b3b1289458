using System;
using System.Runtime.Serialization;

namespace PRIVIVAN
{
    [Serializable]
    public class DataItem<Type> : ISerializable
    {
        public string Key;

        public Type Value;

        public DataItem()
        {
            Key = "";
            Value = default(Type);
        }

        public DataItem(string k, Type v)
        {
            Key = k;
            Value = v;
        }

        public DataItem(SerializationInfo info, StreamingContext ctxt)
        {

            // The names "Key" and "Value" must match those written in GetObjectData, or
            // deserialization fails.
            Key = (string)info.GetString("Key");
            Value = (Type)info.GetValue("Value", typeof(Type));


        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("Key", Key);
            info.AddValue("Value", Value);
        }

    }

}
