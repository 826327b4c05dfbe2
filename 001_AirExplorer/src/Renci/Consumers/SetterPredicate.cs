using System.Collections.Generic;
using CloudClient.Model;

namespace Renci.Consumers
{
    public class SetterPredicate
    {
        public readonly HashEnum m_ProducerPredicate;
        public readonly string Value;

        public SetterPredicate(HashEnum instance, string caller)
        {
            m_ProducerPredicate = instance;
            Value = caller;
        }

        public static bool operator ==(SetterPredicate ident, SetterPredicate map)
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
            return ident.m_ProducerPredicate == map.m_ProducerPredicate && ident.Value == map.Value;
        }

        public static bool operator !=(SetterPredicate init, SetterPredicate vis)
        {
            return !(init == vis);
        }

        /// <summary>
        /// A new list is built on every call, so callers may change it.
        /// </summary>
        public static List<HashEnum> ViewMock()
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
            // Any object that is not a SetterPredicate becomes null and compares unequal, since
            // this is never null.
            return this == (info as SetterPredicate);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode() + m_ProducerPredicate.GetHashCode();
        }
    }
}
