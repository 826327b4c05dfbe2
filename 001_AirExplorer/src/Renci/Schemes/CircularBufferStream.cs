using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Renci.Schemes
{
    internal sealed class CircularBufferStream : Stream
    {
        private readonly object _AccountInstance = new object();
        private byte[] _PoolInstance;
        private volatile int _PublisherInstance;
        private volatile int _InfoInstance;
        private volatile bool m_ProxyInstance;
        private bool m_ObserverDatabase;
        private readonly EventWaitHandle _FactoryDatabase = new EventWaitHandle(false, EventResetMode.ManualReset);
        private readonly EventWaitHandle _UtilsDatabase = new EventWaitHandle(true, EventResetMode.ManualReset);
        private bool _ModelDatabase;
        private long _TokenDatabase;
        private long _AttributeDatabase;
        private bool listenerDatabase;

        public int CalcParser()
        {
            return _PoolInstance.Length;
        }

        public override bool CanRead => true;
        public override bool CanWrite => true;

        public void PatchParser()
        {
            _ModelDatabase = true;
        }

        public override bool CanSeek => _ModelDatabase;

        public override long Position
        {
            get { return _TokenDatabase; }
            set
            {
                if (value != _TokenDatabase)
                    throw new NotSupportedException();
            }
        }

        public long CreateParser()
        {
            return _AttributeDatabase;
        }

        private long m_ExpressionDatabase = -1;
        public override long Length => this.m_ExpressionDatabase;

        public bool VerifyParser()
        {
            return listenerDatabase;
        }

        private void DestroyParser(bool verifyparam)
        {
            this.listenerDatabase = verifyparam;
        }

        public CircularBufferStream(int instance_High)
        {
            _PoolInstance = new byte[instance_High];
            m_ObserverDatabase = false;
        }

        public override int Read(byte[] reference, int cfg, int indexOfres)
        {
            if (reference == null)
                throw new ArgumentNullException("buffer");

            if (cfg < 0 || cfg > reference.Length)
                throw new ArgumentOutOfRangeException("offset");

            if ((cfg + indexOfres) > reference.Length)
            {
                throw new ArgumentOutOfRangeException("count");
            }

            var params_err = 0;

            while (params_err != indexOfres)
            {
                if (m_ProxyInstance && (_InfoInstance == 0))
                    break;

                if (VerifyParser())
                    throw new ObjectDisposedException("CircularBufferStream");

                _FactoryDatabase.WaitOne();

                if (m_ObserverDatabase)
                    return 0;

                lock (_AccountInstance)
                {
                    var err_to = (_PublisherInstance + _InfoInstance) % _PoolInstance.Length;

                    int num_col;

                    if (_InfoInstance == 0)
                        num_col = 0;
                    else if (_InfoInstance == _PoolInstance.Length)
                        num_col = _PoolInstance.Length - _PublisherInstance;
                    else if (_PublisherInstance < err_to)
                        num_col = err_to - _PublisherInstance;
                    else
                        num_col = _PoolInstance.Length - _PublisherInstance;

                    var err_obj = Math.Min(num_col, indexOfres - params_err);

                    Buffer.BlockCopy(_PoolInstance, _PublisherInstance, reference, cfg + params_err, err_obj);

                    params_err += err_obj;
                    _TokenDatabase += err_obj;
                    _InfoInstance -= err_obj;
                    _PublisherInstance += err_obj;
                    _PublisherInstance %= _PoolInstance.Length;

                    if (_InfoInstance == 0)
                        _FactoryDatabase.Reset();

                    if (_InfoInstance < _PoolInstance.Length)
                        _UtilsDatabase.Set();
                }
            }

            return params_err;
        }

        public override void Write(byte[] first, int insert_POLAt, int max_util)
        {
            if (first == null)
                throw new ArgumentNullException("buffer");

            if (insert_POLAt < 0 || insert_POLAt > first.Length)
                throw new ArgumentOutOfRangeException("offset");

            if (max_util + insert_POLAt > first.Length)
                throw new ArgumentOutOfRangeException("count");

            var err_str = 0;

            while (err_str != max_util)
            {
                if (VerifyParser())
                    throw new ObjectDisposedException("CircularBufferStream");

                _UtilsDatabase.WaitOne();

                if (m_ObserverDatabase)
                    return;

                lock (_AccountInstance)
                {
                    var err_trace = (_PublisherInstance + _InfoInstance) % _PoolInstance.Length;

                    int params_dest;

                    if (_InfoInstance == _PoolInstance.Length)
                        params_dest = 0;
                    else if (_InfoInstance == 0)
                    {
                        _PublisherInstance = 0;
                        err_trace = 0;
                        params_dest = _PoolInstance.Length;
                    }
                    else if (err_trace < _PublisherInstance)
                        params_dest = _PublisherInstance - err_trace;
                    else
                        params_dest = _PoolInstance.Length - err_trace;

                    var num_objy = Math.Min(params_dest, max_util - err_str);

                    Buffer.BlockCopy(first, insert_POLAt + err_str, _PoolInstance, err_trace, num_objy);

                    err_str += num_objy;
                    _AttributeDatabase += num_objy;
                    _InfoInstance += num_objy;

                    if (_InfoInstance == _PoolInstance.Length)
                        _UtilsDatabase.Reset();

                    if (_InfoInstance > 0)
                        _FactoryDatabase.Set();
                }
            }
        }

        public void PopParser()
        {
            try
            {
                this.m_ProxyInstance = true;

                if (!VerifyParser())
                    _FactoryDatabase.Set();
            }
            catch
            {
                // ignored
            }
        }

        public override void SetLength(long icounter)
        {
            this.m_ExpressionDatabase = icounter;
        }

        public override long Seek(long no_reference, SeekOrigin reg)
        {
            if (no_reference != this.Position)
            {
                throw new NotSupportedException();
            }

            return this.Position;
        }

        public override void Flush()
        {
        }

        protected override void Dispose(bool setres)
        {
            this.m_ObserverDatabase = true;
            this._PoolInstance = null;

            try
            {
                if (!VerifyParser())
                {
                    _FactoryDatabase.Set();
                    _FactoryDatabase.Close();
                    _UtilsDatabase.Set();
                    _UtilsDatabase.Close();
                }
            }
            catch
            {
                // ignored
            }
            finally
            {
                this.DestroyParser(true);
                base.Dispose(setres);
            }
        }
    }
}
