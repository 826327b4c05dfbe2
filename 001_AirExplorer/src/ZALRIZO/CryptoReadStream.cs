/*
 * Wraps a file stream for forward-only reading. When not decrypting, Read passes straight through
 * to the file. When decrypting, a key and IV are derived from the password, and Read first returns
 * an in-memory header, then the file's bytes run through the same AesCtrCipher, whose counter
 * carries on from the header. Seeking, writing and flushing throw NotSupportedException.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace ZALRIZO
{
	internal class CryptoReadStream:Stream
	{
		FileStream
			baseStream;
		bool decrypting;
		byte[] derivedKey;
		MemoryStream
			headerStream;
		AesCtrCipher
			cipher;

		public override bool CanRead {
			get {
				return true;
			}
		}
		public override bool CanWrite {
			get {
				return false;
			}
		}
		public override bool CanSeek {
			get {
				return false;
			}
		}
		public override long Length {
			get {
				// 96 is the header size: 8 + 8 + 64 random bytes + 16 MD5 bytes.
				return 96L + baseStream.Length;
			}
		}
		public override void Flush() {
			throw new NotSupportedException();
		}
		public override long Position {
			get {
				long pos = 0;
				if (headerStream != null)
					pos = headerStream.Position;
				if (baseStream != null)
					pos += baseStream.Position;
				return pos;
			}
			set {
				throw new NotSupportedException();
			}
		}
		public override Int32 Read(byte[] buffer, Int32 offset, Int32 count){
			if (!decrypting)
				return baseStream.Read(buffer, offset, count);
			// A read that runs past the end of the header closes it and fills the rest from the
			// file by calling itself. For example, a 100-byte read at the start returns 96 header
			// bytes plus up to 4 file bytes.
			if (headerStream != null && headerStream.Position < headerStream.Length) {
				int result = headerStream.Read(buffer, offset, count);
				if (headerStream.Position>=headerStream.Length) {
					headerStream.Close();
					headerStream = null;
					if (result<count)
						return result + Read(buffer,offset+result,count - result);
				}
				return result;
			}
			byte[] enc = new byte[count];
			// The buffer is trimmed on a short read so that Transform handles only the bytes
			// actually read.
			int countfinal = baseStream.Read(enc,0,count);
			if (countfinal < count) {
				byte[] correnc = new byte[countfinal];
				System.Buffer.BlockCopy(enc,0,correnc,0,countfinal);
				enc = correnc;
			}
			byte[] dec = cipher.Transform(enc);
			System.Buffer.BlockCopy(dec,0,buffer,offset,countfinal);
			return countfinal;
		}
		public override void Close(){
			if (headerStream!=null) {
				headerStream.Close();
			}
			if (baseStream!=null) {
				baseStream.Close();
			}
		}

		public override long Seek(
			long offset,SeekOrigin origin){
			throw new NotSupportedException();
		}
		public override void SetLength(long value) {
			throw new NotSupportedException();
		}
		public override void Write(byte[] buffer, Int32 offset, Int32 count) {
			throw new NotSupportedException();
		}

		public CryptoReadStream(FileStream BaseStream,bool Decrypting,string Password) {
			baseStream = BaseStream;
			decrypting = Decrypting;
			if (decrypting) {
				var SaultBytes = new byte[]{0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00};
				var DerivedPass = new PasswordDeriveBytes(Password, SaultBytes);
				// The 32-byte key gives AES-256. The IV reuses key bytes 1 to 8 in a fixed order,
				// and its last eight bytes are replaced by the counter in AesCtrCipher.
				derivedKey = DerivedPass.GetBytes(32);
				var IV =
					new byte[16]{
					derivedKey[2],
					derivedKey[1],
					derivedKey[4],
					derivedKey[3],
					derivedKey[5],
					derivedKey[6],
					derivedKey[7],
					derivedKey[8],
					0, 0, 0, 0, 0, 0, 0, 0
				};
				cipher = new AesCtrCipher(derivedKey ,IV);
			    InitialiseCryptoStream();
			}
		}
		void InitialiseCryptoStream(){
			headerStream = new MemoryStream();
			var writer = new BinaryWriter(headerStream);
			writer.Write((Int64)0xCEFCEF00000000);
			writer.Write((Int64)1);
			var rand = RandomNumberGenerator.Create();
			var rnd = new byte[64];
			rand.GetBytes(rnd);
			// Encrypting 64 bytes uses counter values 0 to 3, so the file data starts at counter
			// 4.
			var enc = cipher.Transform(rnd);
			writer.Write(enc);
			var md5=new MD5CryptoServiceProvider();
			var hash = md5.ComputeHash(rnd, 0, rnd.Length);
			writer.Write(hash);
			// Rewinding lets Read serve the header from its first byte.
			headerStream.Seek(0, SeekOrigin.Begin);
		}
	}
}
