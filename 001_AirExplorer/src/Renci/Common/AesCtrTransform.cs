using System;
using System.Security.Cryptography;

namespace Renci.Common
{
    class AesCtrTransform
    {
        private long _ResolverInstance;
        byte[] serverInstance, mockInstance;

        public AesCtrTransform(byte[] reference, byte[] caller)
        {
            serverInstance = reference;
            mockInstance = caller;
        }

        public byte[] Transform(byte[] spec)
        {
            var parser = new byte[spec.Length];

            using (var accepting = Aes.Create("AesManaged"))
            {
                accepting.Mode = CipherMode.ECB;
                accepting.Padding = PaddingMode.None;
                accepting.Key = serverInstance;

                var buildid = accepting.BlockSize / 8;
                var provider = mockInstance;

                using (var encrypt_provider = accepting.CreateEncryptor(accepting.Key, accepting.IV))
                    for (long i = (spec.Length / buildid) + ((spec.Length % buildid) > 0 ? 1 : 0), j = 0L; j < i; j++)
                    {
                        var typeReg = new byte[buildid];
                        var providerKey = new byte[buildid];

                        provider.CopyTo(providerKey, 0);
                        var refBinding = BitConverter.GetBytes(_ResolverInstance);

                        Array.Reverse(refBinding);
                        refBinding.CopyTo(providerKey, buildid - 8);

                        encrypt_provider.TransformBlock(providerKey, 0, buildid, typeReg, 0);

                        var of_result = (int)j * buildid;
                        Xor(spec, of_result, typeReg).CopyTo(parser, of_result);
                        _ResolverInstance++;
                    }

                accepting.Clear();
            }

            return parser;
        }

        private static byte[] Xor(byte[] ident, int ID_ivk, byte[] filter)
        {
            var _value = new byte[Math.Min(ident.Length - ID_ivk, filter.Length)];

            var i = 0;
            for (var end_length = _value.Length; i < end_length; i++)
                _value[i] = (byte)(ident[ID_ivk + i] ^ filter[i]);

            return _value;
        }
    }
}
