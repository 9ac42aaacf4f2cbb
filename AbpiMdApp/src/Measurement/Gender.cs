/*
 * Protobuf-serializable gender option whose identity is its numeric Value. Two instances with the
 * same Value are equal and hash alike whatever their Description, and ToString shows the localized
 * Description.
 */
using ProtoBuf;

using System;

namespace AbpiMdApp.Measurement
{
    [Serializable]
    [ProtoContract]
    public class Gender : PropertyChangedTemplate
    {
        [ProtoMember(1, IsRequired = false)]
        public int Value { get; set; }
        [ProtoMember(2, IsRequired = false)]
        public string Description { get; set; }

        public override string ToString()
        {
            return Localization.Get(Description);
        }

        public override bool Equals(object obj)
        {
            Gender gender = obj as Gender;
            if (gender == null) return false;

            return gender.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }
    }
}
