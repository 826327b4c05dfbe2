using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Renci.Writers
{
    class EncryptingStream : Stream
    {
        private Stream _StateInstance;
        private bool m_SpecificationInstance;
        private string _ItemInstance;
        private byte[] m_BroadcasterInstance;
        private MemoryStream _IssuerInstance;
        private Common.AesCtrTransform connectionInstance;

        public override bool CanRead => true;

        public override bool CanWrite
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override long Length
        {
            get { return 96L + _StateInstance.Length; }
        }

        public override void Flush()
        {
            throw new NotImplementedException();
        }

        public override long Position
        {
            get
            {
                long _EventInstance = 0;

                if (_IssuerInstance != null)
                    _EventInstance = _IssuerInstance.Position;

                if (_StateInstance != null)
                    _EventInstance += _StateInstance.Position;

                return _EventInstance;
            }
            set { throw new NotImplementedException(); }
        }

        public override void SetLength(long valuePosition)
        {
            throw new NotImplementedException();
        }

        public override void Write(byte[] init, int b, int position_pool)
        {
            throw new NotImplementedException();
        }

        public override long Seek(long end_init, SeekOrigin vis)
        {
            throw new NotImplementedException();
        }

        public void DefineParser()
        {
            _StateInstance.Seek(0, SeekOrigin.Begin);

            CloneParser();
        }

        public bool SearchParser()
        {
            return _StateInstance?.CanSeek ?? false;
        }

        public EncryptingStream(Stream setup, bool isvisitor, string role)
        {
            _StateInstance = setup;
            m_SpecificationInstance = isvisitor;
            _ItemInstance = role;

            CloneParser();
        }

        private void CloneParser()
        {
            if (m_SpecificationInstance)
            {
                var _ReferenceInstance = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

                var definerKey = new PasswordDeriveBytes(_ItemInstance, _ReferenceInstance);
                m_BroadcasterInstance = definerKey.GetBytes(32);

                var invoker = new byte[] { m_BroadcasterInstance[2], m_BroadcasterInstance[1], m_BroadcasterInstance[4], m_BroadcasterInstance[3], m_BroadcasterInstance[5], m_BroadcasterInstance[6], m_BroadcasterInstance[7], m_BroadcasterInstance[8], 0, 0, 0, 0, 0, 0, 0, 0 };

                connectionInstance = new Common.AesCtrTransform(m_BroadcasterInstance, invoker);

                InsertParser();
            }
        }

        private void InsertParser()
        {
            _IssuerInstance = new MemoryStream();
            var writer = new BinaryWriter(_IssuerInstance);

            const long magic = 58261948629778432L;
            writer.Write(magic);

            writer.Write(1L);

            var writer_const = RandomNumberGenerator.Create();
            var provider = new byte[64];
            writer_const.GetBytes(provider);

            var reader = connectionInstance.Transform(provider);
            writer.Write(reader);

            var arg = new MD5CryptoServiceProvider();
            var args = arg.ComputeHash(provider, 0, provider.Length);

            writer.Write(args);

            _IssuerInstance.Seek(0L, SeekOrigin.Begin);
        }

        public override int Read(byte[] info, int indexOf_b, int consumersize)
        {
            if (!m_SpecificationInstance)
                return _StateInstance.Read(info, indexOf_b, consumersize);

            int read_m;

            if (_IssuerInstance != null && (_IssuerInstance.Position < _IssuerInstance.Length))
            {
                read_m = _IssuerInstance.Read(info, indexOf_b, consumersize);

                if ((_IssuerInstance.Position >= _IssuerInstance.Length) && (read_m < consumersize))
                    return read_m + Read(info, indexOf_b + read_m, (consumersize - read_m));

                return read_m;
            }

            var provider = new byte[consumersize];
            byte[] copyArray;

            if ((read_m = _StateInstance.Read(provider, 0, consumersize)) < consumersize)
            {
                copyArray = new byte[read_m];

                Buffer.BlockCopy(provider, 0, copyArray, 0, read_m);

                provider = copyArray;
            }

            copyArray = connectionInstance.Transform(provider);

            Buffer.BlockCopy(copyArray, 0, info, indexOf_b, read_m);

            return read_m;
        }

        public override void Close()
        {
            if (_IssuerInstance != null)
                _IssuerInstance.Close();

            if (_StateInstance != null)
                _StateInstance.Close();
        }
    }
}
