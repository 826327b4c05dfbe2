/*
 * Applies AES in counter mode: each 16-byte block of input is XORed with the ECB encryption of the
 * vector, whose last 8 bytes are replaced by a big-endian block counter. The counter belongs to
 * the instance and keeps rising across Transform calls, so successive calls continue one keystream
 * and must receive the data in order.
 */
using System;
using System.Security.Cryptography;

namespace ZALRIZO
{
	internal class AesCtrCipher
	{
		private long counter;
		private byte[] keyBytes;
		private byte[] vectorBytes;

		public AesCtrCipher(byte[] key, byte[] vector)
		{
			keyBytes = key;
			vectorBytes = vector;
		}

		public byte[] Transform(byte[] data)
		{
			byte[] res = new byte[data.Length];
			using (RijndaelManaged rj=new RijndaelManaged()) {
				rj.Mode=CipherMode.ECB;
				rj.Padding=PaddingMode.None;
				rj.Key=keyBytes;
				int blocksize=rj.BlockSize/8;
				byte[] vector = vectorBytes;
				using (ICryptoTransform ct=rj.CreateEncryptor(rj.Key,rj.IV)) {
					// Runs once per started block: 40 bytes give 2 + 1 = 3 blocks, and XOR trims
					// the last block to 8 bytes.
					for (long i=0;i<data.Length/blocksize+(data.Length%blocksize>0?1:0);i++) {
						byte[] encrypted=new byte[blocksize];
						byte[] vectorwithcounter=new byte[blocksize];
						vector.CopyTo(vectorwithcounter,0);
						byte[] longdata=BitConverter.GetBytes(counter);
						Array.Reverse(longdata);
						longdata.CopyTo(vectorwithcounter,blocksize-8);
						ct.TransformBlock(vectorwithcounter, 0, blocksize, encrypted, 0);
						int blockindex=(int)i*blocksize;
						(XOR(data,blockindex,encrypted)).CopyTo(res,blockindex);
						counter++;
					}
				}
				rj.Clear();
			}
			return res;
		}

		private static byte[] XOR(byte[] input,int offset,byte[] element)
		{
			int dataoffset=Math.Min(input.Length-offset,element.Length);
			byte[] result=new byte[dataoffset];
			for (int i=0;i<dataoffset;i++) {
				result[i]=(byte)(input[offset+i]^element[i]);
			}
			return result;
		}
	}
}
