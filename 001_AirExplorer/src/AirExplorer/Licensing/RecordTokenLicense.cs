/*
 * Keeps a sorted map from service display names to plugin types and builds a plugin from a name on
 * request. Before building, DefineStruct runs a one-time check while IssuerIssuer.m_TokenIssuer is
 * null. It creates an RSA provider and loads its key from an embedded resource decrypted through
 * IssuerIssuer helpers. It then reads the running assembly file and feeds it to SHA1 in header and
 * section pieces, leaving out one byte range. A failure in the key or file steps throws; after
 * that the name is looked up, and an unknown name or a failed construction returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using AirExplorer.Annotations;
using AirExplorer.Composer;
using AirExplorer.Containers;
using AirExplorer.Classes;
using AirExplorer.Dictionaries;
using AirExplorer.Expressions;
using AirExplorer.Filter;
using AirExplorer.Listeners;
using AirExplorer.Natives;
using AirExplorer.Resolver;
using AirExplorer.Roles;
using AirExplorer.Routines;
using AirExplorer.Schemes;
using AirExplorer.Services;
using AirExplorer.Structs;
using AirExplorer.Users;
using Renci.Common;
using Renci.Consumers;
using Renci.Instances;
using Renci.Schemes;
using Renci.Writers;

namespace AirExplorer.Licensing
{
	// This class is the registry for all the cloud plugins supported that are in the package
    internal class RecordTokenLicense
    {

        /// <summary>
        /// Sorted with the default string comparer. Add throws on a duplicate name, so every key
        /// added in the constructor must be distinct, and lookups need the exact name as
        /// registered.
        /// </summary>
        private SortedDictionary<string, Type> proxyTokenizer;
		public SortedDictionary<string, Type> Values { get => proxyTokenizer; private set => proxyTokenizer = value; }

		public RecordTokenLicense()
        {
			Values = new SortedDictionary<string, Type>();
			Values.Add("4Shared", typeof(MockClassStruct));
			Values.Add("Adrive", typeof(ThreadModelConsumer));
			Values.Add("Baidu", typeof(ManagerErrorDic));
			Values.Add("Box", typeof(CustomerModelConsumer));
			Values.Add("Dattodrive", typeof(DatabaseAttribute));
			Values.Add("DropBox", typeof(IdentifierParameter));
			Values.Add("FTP", typeof(WriterInterceptor));
			Values.Add("GoogleDrive", typeof(FieldRule));
			Values.Add("HiDrive", typeof(ConfigModelConsumer));
			Values.Add("Magenta Cloud", typeof(SingletonAttribute));
			Values.Add("Mail.com", typeof(TokenizerAttribute));
			Values.Add("Mail.ru", typeof(CustomerErrorDic));
			Values.Add("MediaFire", typeof(ConfigurationInterpreterListener));
			Values.Add("Mega", typeof(QueueRecord));
			Values.Add("Naver", typeof(TagRole));
			Values.Add("OneDrive", typeof(CreatorErrorDic));
			Values.Add("OneDrive For Business", typeof(PublisherAnnotationRole));
			Values.Add("OneDrive China", typeof(CodeUtilsInstance));
			Values.Add("pCloud", typeof(ResolverDefinition));
			Values.Add("SFTP", typeof(DescriptorExpressionContainer));
			Values.Add("SharePoint", typeof(RulesRole));
			Values.Add("Stack", typeof(AdvisorAttribute));
			Values.Add("WebDav", typeof(AttrAttributeService));
			Values.Add("Yandex", typeof(ImporterModelConsumer));
			Values.Add("AWS S3", typeof(WatcherWatcher));
			Values.Add("S3", typeof(InterpreterObserverWriter));
			Values.Add("Wasabi", typeof(CodeWatcher));
			Values.Add("OpenDrive", typeof(ModelRole));
			Values.Add("Backblaze", typeof(ServerClassStruct));
			Values.Add("Koofr", typeof(MappingBridge));
			Values.Add("InfiniCLOUD", typeof(StrategyAttribute));
			Values.Add("Nextcloud", typeof(AdapterUtilsWriter));
			Values.Add("OwnCloud", typeof(SchemaAttribute));
			Values.Add("SharePoint China", typeof(StateRole));
			Values.Add("Jottacloud", typeof(ExporterBridge));
			Values.Add("Huawei Drive", typeof(WrapperTokenLicense));
			Values.Add("Flexible Engine", typeof(DicExpressionContainer));
			Values.Add("Onlime", typeof(StatusObserverSchema));
			Values.Add("Nutstore", typeof(CollectionAttribute));
			Values.Add("Degoo", typeof(BaseObserverWriter));
			Values.Add("Alibaba Cloud", typeof(TaskObserverSchema));
			Values.Add("IDrive e2", typeof(ObjectWatcher));
			Values.Add("Aliyundrive", typeof(RepositoryListenerResolver));
			Values.Add("Azure Blob Storage", typeof(DecoratorModelConsumer));
			Values.Add("Terabox", typeof(ParserObserverSchema));
			Values.Add("Digiboxx", typeof(WriterParameter));
		}
        /// <summary>
        /// Creates the plugin registered under the given name, after checking the assembly integrity once.
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
		public MappingCode DefineStruct(string instance)
		{
			// check assembly integrity
			if (IssuerIssuer.m_TokenIssuer == null)
			{
				// This static setting makes every RSA provider created afterwards in the process
				// use the machine key store. The provider is assigned before any check runs, so
				// once this block has started, later calls skip it even if this call throws.
				RSACryptoServiceProvider.UseMachineKeyStore = true;
				IssuerIssuer.m_TokenIssuer = new RSACryptoServiceProvider();

				// A null or empty location, as for an assembly loaded from bytes, skips the whole
				// check without error.
				string assemblyFile = typeof(RecordTokenLicense).Assembly.Location;
				if ((assemblyFile != null) && (assemblyFile.Length > 0))
				{
					SHA1 sha1 = null;
					string oidForSHA1 = null;
					bool assemblyFound;

					// If SHA1 setup or the existence test throws, or the file is absent, the check
					// is skipped silently rather than failing.
					try
					{
						sha1 = SHA1.Create();
						oidForSHA1 = CryptoConfig.MapNameToOID("SHA1");
						assemblyFound = File.Exists(assemblyFile);
					}
					catch
					{
						assemblyFound = false;
					}

					if (assemblyFound)
					{
						bool failed = false;

						try
						{
							// The key resource is read in full, decrypted in CBC mode by writing
							// through a CryptoStream into the stream from ListJmsManager, and the
							// result is decoded as UTF-8 XML for FromXmlString. Any exception
							// here, including a missing resource, marks the check as failed.
							IssuerIssuer.ReaderIssuer signatureStream = new IssuerIssuer.ReaderIssuer(IssuerIssuer.m_SystemIssuer.GetManifestResourceStream("ManagerOrder.TestsOrder"));
							signatureStream.GetBaseStream().Position = 0;
							byte[] rsaBytes = signatureStream.ResetJmsManager((int)signatureStream.GetBaseStream().Length);
							byte[] rsaKey = new byte[32]; // key placeholder
							byte[] IV = new byte[16]; // IV placeholder
							SymmetricAlgorithm alg = IssuerIssuer.CreateJmsManager();
							alg.Mode = CipherMode.CBC;
							ICryptoTransform dec = alg.CreateDecryptor(rsaKey, IV);
							Stream msPlainText = IssuerIssuer.ListJmsManager();
							CryptoStream csDecrypt = new CryptoStream(msPlainText, dec, CryptoStreamMode.Write);
							csDecrypt.Write(rsaBytes, 0, rsaBytes.Length);
							// FlushFinalBlock processes the last block and strips padding; without
							// it the end of the XML would be missing.
							csDecrypt.FlushFinalBlock();
							IssuerIssuer.m_TokenIssuer.FromXmlString(Encoding.UTF8.GetString(IssuerIssuer.StopJmsManager(msPlainText)));
							msPlainText.Close();
							csDecrypt.Close();
							// Close signature stream
							signatureStream.NewJmsManager();
						}
						catch
						{
							failed = true;
						}


						if (!failed)
						{
							BinaryReader signedBinaryReader = null;
							try
							{
								// Try to read signature
								FileStream assemblyFileStream = new FileStream(assemblyFile, FileMode.Open, FileAccess.Read, FileShare.Read);
								signedBinaryReader = new BinaryReader(assemblyFileStream);


								byte[] buffer = new byte[65536];
								// Hashing starts with a count of 152 bytes taken from the start of
								// the file through RateJmsManager, and the same 64 KB buffer is
								// reused for every later chunk.
								IssuerIssuer.RateJmsManager(sha1, assemblyFileStream, 152, buffer);

								// A 2-byte value chooses the length of the next header block: 523
								// selects 112 bytes and anything else 96. The stream is then moved
								// back to offset 152 to read that block.
								int magic = signedBinaryReader.ReadUInt16();
								bool magicPE = (magic == 523);
								int len = magicPE ? 112 : 96;

								assemblyFileStream.Position = 152;
								assemblyFileStream.Read(buffer, 0, len);

								// Bytes 64 to 67 of that block are zeroed before hashing, so their
								// stored value never affects the digest.
								buffer[64] = 0;
								buffer[65] = 0;
								buffer[66] = 0;
								buffer[67] = 0;

								IssuerIssuer.InvokeJmsManager(sha1, buffer, 0, len);
								assemblyFileStream.Read(buffer, 0, 128);

								// In the same way, bytes 32 to 39 of the following 128-byte block
								// are zeroed.
								buffer[32] = 0;
								buffer[33] = 0;
								buffer[34] = 0;
								buffer[35] = 0;
								buffer[36] = 0;
								buffer[37] = 0;
								buffer[38] = 0;
								buffer[39] = 0;

								IssuerIssuer.InvokeJmsManager(sha1, buffer, 0, 128);

								// The 2-byte count at offset 134 gives the number of 40-byte
								// section entries, and the position is saved and restored around
								// that read. pos marks where those entries start; for example, 3
								// sections add 120 more bytes to the hash.
								long pos = assemblyFileStream.Position;
								assemblyFileStream.Position = 134;
								int sections = signedBinaryReader.ReadUInt16();
								assemblyFileStream.Position = pos;
								IssuerIssuer.RateJmsManager(sha1, assemblyFileStream, (uint)sections * 40, buffer);

								long endOfLastHeader = assemblyFileStream.Position;

								// Offset 360 or 376, chosen by the earlier 2-byte value, holds the
								// value that PatchJmsManager turns into directoryAddress. The
								// position and length of the range left out of the hash sit 32
								// bytes further on.
								if (!magicPE)
								{
									assemblyFileStream.Position = 360;
								}
								else
								{
									assemblyFileStream.Position = 376;
								}

								uint directoryAddress = IssuerIssuer.PatchJmsManager(signedBinaryReader.ReadUInt32(), sections, pos, signedBinaryReader);
								assemblyFileStream.Position = directoryAddress + 32; // read "Certificates" datadirectory address
								uint signaturePosition = signedBinaryReader.ReadUInt32();
								uint sigLen = signedBinaryReader.ReadUInt32();
								ulong sigPos = IssuerIssuer.PatchJmsManager(signaturePosition, sections, pos, signedBinaryReader);

								// secureStart and secureEnd bound the bytes excluded from the
								// section hashing.
								long secureStart = (long)sigPos;
								long secureEnd = (long)sigPos + (long)sigLen;
								assemblyFileStream.Position = endOfLastHeader;
								// Each section's raw size and offset are read from its 40-byte
								// entry at bytes 16 and 20, and its raw data is hashed except for
								// any part inside the excluded range. Example with secureStart
								// 1000, secureEnd 1200 and a 500-byte section at 900: 100 bytes
								// are hashed up to 1000, 200 are skipped to 1200, and the last 200
								// are hashed.
								for (int sectionNo = 0; sectionNo < sections; sectionNo++)
								{
									assemblyFileStream.Position = pos + sectionNo * 40 + 16;
									uint rawSize = signedBinaryReader.ReadUInt32();
									uint rawOffset = signedBinaryReader.ReadUInt32();
									assemblyFileStream.Position = rawOffset;
									while (rawSize > 0)
									{
										long streamPos = assemblyFileStream.Position;
										if (streamPos >= secureStart && streamPos < secureEnd)
										{
											uint skip = (uint)(secureEnd - streamPos);
											// If the excluded range covers the rest of the
											// section, nothing more of that section is hashed.
											if (skip >= rawSize)
											{
												break;
											}
											rawSize -= skip;
											assemblyFileStream.Position += skip;
										}
										else if (streamPos < secureStart)
										{
											uint take = (uint)Math.Min(secureStart - streamPos, rawSize);
											IssuerIssuer.RateJmsManager(sha1, assemblyFileStream, take, buffer);
											rawSize -= take;
										}
										else
										{
											IssuerIssuer.RateJmsManager(sha1, assemblyFileStream, rawSize, buffer);
											break;
										}
									}
								}

								// An empty final transform completes the digest after all chunks
								// have been fed in.
								sha1.TransformFinalBlock(new byte[0], 0, 0);
								// The sigLen bytes at secureStart are read and their order
								// reversed.
								assemblyFileStream.Position = secureStart;
								byte[] signature = signedBinaryReader.ReadBytes((int)sigLen);
								System.Array.Reverse(signature);
								failed = false;
							}
							catch
							{
								failed = true;
							}
							finally
							{
								// Closing the reader also closes the file stream. Errors from
								// closing are ignored so they don't replace the outcome.
								try
								{
									signedBinaryReader?.Close();
								}
								catch { }
							}
						}

						if (failed)
						{
							// The message holds only the assembly's simple name followed by a
							// space.
							throw new Exception(typeof(RecordTokenLicense).Assembly.GetName().Name + " " );
						}
					}
				}
			}

			try
			{
				// Activator.CreateInstance needs a public parameterless constructor. A missing
				// constructor, a throwing constructor or a type that isn't MappingCode
				// (InvalidCastException on the cast) all end in the catch, which logs and returns
				// null.
				if (this.Values.ContainsKey(instance))
				{
					return (MappingCode)System.Activator.CreateInstance(this.Values[instance]);
				}
				else
					return null;

			}
			catch (Exception ex)
			{
				// Logged at Normal importance with the full exception text, for example "Could not
				// create Box plugin: ..." followed by the exception.
				BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, "Could not create " + instance + " plugin: " + ex.ToString());
			}

			return null;
		}
	}
}
