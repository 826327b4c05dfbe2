using System.Collections.Generic;

namespace CloudClient.Model
{
    public class Hash
    {
        public readonly HashEnum HashType;
        public readonly string Value;

        public Hash(HashEnum instance, string caller)
        {
            HashType = instance;
            Value = caller;
        }

        public static bool operator ==(Hash ident, Hash map)
        {
            // Cast to object so this compares references instead of calling this operator again;
            // two nulls end here as equal.
            if ((object)ident == (object)map)
            {
                return true;
            }
            if (ident is null || map is null)
            {
                return false;
            }
            return ident.HashType == map.HashType && ident.Value == map.Value;
        }

        public static bool operator !=(Hash init, Hash vis)
        {
            return !(init == vis);
        }

        /// <summary>
        /// A new list is built on every call, so callers may change it.
        /// </summary>
        public static List<HashEnum> AllTypes()
        {
            return new List<HashEnum>
            {
                HashEnum.SHA1,
                HashEnum.MD5,
                HashEnum.SHA256,
                HashEnum.SHADROPBOX
            };
        }

        public override bool Equals(object info)
        {
            // Any object that is not a Hash becomes null and compares unequal, since
            // this is never null.
            return this == (info as Hash);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode() + HashType.GetHashCode();
        }
    }
}
