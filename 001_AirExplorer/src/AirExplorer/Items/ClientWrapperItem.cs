using System.IO;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using System.Threading;
using System.Management;
using System.Timers;
using AirExplorer.Lists;
using AirExplorer.Services;
using AirExplorer.Dictionaries;
using AirExplorer.Expressions;
using System.Web.Script.Serialization;
using Renci.Writers;
using Renci.Common;
using AirExplorer.Properties;
using Renci.Schemes;
using Renci.Consumers;
using AirExplorer.Composer;
using System.Linq;

	namespace AirExplorer.Items
	{
		class ClientWrapperItem : ProcessErrorDic
		{
			private AccountTokenList _AlgoRecord;
			private const int _GlobalRecord = 10;
			private DecoratorAttributeService fieldRecord;
			private Stream serializerRecord;
			private string paramRecord;
			private int[] helperRecord;
			private int processorRecord;
			private long descriptorRecord;
			private ExpressionObserverWriter m_MapperRecord;
			private long iteratorRecord;
			private bool _DicRecord;
			private bool _PrototypeRecord;
			private List<AttributeObserverWriter> propertyRecord;

			public ClientWrapperItem(AccountTokenList last, Stream col, string consumer, long first2, DateTime pred3, DateTime init4) : base(col, consumer, first2, pred3, init4, "")
			{
				_AlgoRecord = last;
				propertyRecord = new List<AttributeObserverWriter>();
			}

			public override bool SortBatchCreator()
			{
				try
				{
					string response;
					response = "[{\"a\":\"u\",\"s\":" + m_ClassCode.ToString() + "}]";
					// A reply beginning with "-" or "[-" is a server error code; an upload URL is
					// parsed only from other replies.
					response = ((QueueRecord)(object)_AlgoRecord.SetupMap()).CancelIterator(response, 30);
					if (!response.StartsWith("-") && !response.StartsWith("[-"))
					{
						paramRecord = Regex.Match(response, "\"p\"\\s*?:\\s*?\"(https?.*?)\"").Result("${1}");
						// The source stream is wrapped so that reads return encrypted data; the
						// original is kept so it can be restored and its checksum computed later.
						fieldRecord = new DecoratorAttributeService(valueCode);
						helperRecord = AttrRecord.RegisterDic(fieldRecord.ResolveDic(), fieldRecord.Length).ToArray();
						processorRecord = 0;
						descriptorRecord = 0;
						serializerRecord = valueCode;
						valueCode = fieldRecord;
						GetIterator();
						return true;
					}

					return false;
				}
				catch
				{
					return false;
				}
			}

			private bool GetIterator()
			{
				lock (this)
				{
					// Starts chunk writers until ten are in flight or every chunk size in
					// helperRecord has been used.
					while (!(propertyRecord.Count >= _GlobalRecord || processorRecord >= helperRecord.Length))
					{
						string nodeUrl;
						MemoryStream memoryStream;
						int chunkerRecord;
						AttributeObserverWriter writer;
						chunkerRecord = helperRecord[processorRecord];
						nodeUrl = paramRecord + "/" + descriptorRecord.ToString();
						memoryStream = new MemoryStream();
						int result;
						byte[] buffer;
						result = 0;
						buffer = new byte[chunkerRecord];
						// Reads until the chunk is full or the stream ends; a short read only
						// means more calls are needed, and zero means end of stream.
						while (result < chunkerRecord)
						{
							int num2;
							num2 = valueCode.Read(buffer, result, chunkerRecord - result);
							if (num2 == 0)
							{
								break;
							}

							memoryStream.Write(buffer, result, num2);
							result += num2;
						}

						// An empty chunk means the source ran out before the chunk list did; the
						// loop stops and reports false.
						if (memoryStream.Length != 0)
						{
							memoryStream.Seek(0, SeekOrigin.Begin);
							writer = new AttributeObserverWriter(memoryStream, nodeUrl, descriptorRecord);
							writer.RegisterCallback(InterruptIterator);
							writer.UpdateCallback(this.ForgotIterator);
							if (writer.SortBatchCreator())
							{
								propertyRecord.Add(writer);
								// The next chunk URL is the file URL plus the byte offset, so the
								// offset must advance by the chunk size only after the writer has
								// started.
								descriptorRecord += chunkerRecord;
								processorRecord++;
								continue;
							}
							else
							{
								// A writer that failed to start is detached from both callbacks so
								// it can no longer reach this item.
								writer.SelectCallback(InterruptIterator);
								writer.PatchCallback(this.ForgotIterator);
								return false;
							}
						}

						return false;
					}
				}

				return true;
			}

			private void ForgotIterator(object asset, CustomerSchema b)
			{
				lock (this)
				{
					// Progress is the bytes of finished chunks plus the partial progress of the
					// writers still running.
					long num = propertyRecord.Sum((AttributeObserverWriter c) => c.Progress);
					OrderBatchDescriptor(this, new CustomerSchema(iteratorRecord + num, m_ClassCode, iteratorRecord + num));
				}
			}

			private void InterruptIterator(object init, AsyncCompletedEventArgs b)
			{
				(init as AttributeObserverWriter).SelectCallback(InterruptIterator);
				(init as AttributeObserverWriter).PatchCallback(this.ForgotIterator);
				lock (this)
				{
					// The writer is dropped from the active list first, so the count checks below
					// see only the chunks still running.
					propertyRecord.Remove(init as AttributeObserverWriter);
					if (b.Cancelled)
					{
						// Cancellation is reported once, after the last running writer stops, and
						// never after an error has already been reported.
						if (propertyRecord.Count == 0 && !_DicRecord)
						{
							UpdateBatchCreator(new AsyncCompletedEventArgs(null, cancelled: true, this));
						}
					}
					else
					{
						if (b.Error != null)
						{
							// Setting the error flag before cancelling the other writers keeps
							// their cancelled callbacks from reporting a second completion.
							_DicRecord = true;
							foreach (AttributeObserverWriter item in propertyRecord)
							{
								item.Cancel();
							}

							UpdateBatchCreator(new AsyncCompletedEventArgs(b.Error, cancelled: false, this));
						}
						else if (!b.Cancelled && b.Error == null)
						{
							// Completed bytes are added before the next chunks start, so the
							// progress total never drops back.
							iteratorRecord += (init as AttributeObserverWriter).Size;
							string text;
							text = (init as AttributeObserverWriter).AwakeIterator();
							// Only the final chunk gets a completion handle from the server that
							// decodes to 27 bytes; that handle is then used to register the file.
							if (RefCandidateProperty.ChangeDic(text).Length == 27)
							{
								ComputeIterator(text);
							}
							else if (_PrototypeRecord)
							{
								if (propertyRecord.Count == 0 && !_DicRecord)
								{
									UpdateBatchCreator(new AsyncCompletedEventArgs(null, cancelled: true, this));
								}
							}
							else if (!GetIterator())
							{
								UpdateBatchCreator(new AsyncCompletedEventArgs(new Exception("Error starting chunks"), cancelled: false, this));
							}
						}
					}
				}
			}

			public override void Cancel()
			{
				_PrototypeRecord = true;
				// Writers are cancelled on a pool thread, so the caller never waits on the lock
				// held by running callbacks.
				ThreadPool.QueueUserWorkItem(ReadIterator);
			}

			private void ComputeIterator(string config)
			{
				string str;
				string text;
				byte[] attributesDic;
				byte[] header;
				str = AttrRecord.SelectDic(serializerRecord, m_DefinitionCode);
				text = "MEGA{\"n\":\"" + _CandidateCode + "\", \"c\":\"" + str + "\"}";
				attributesDic = ProducerObserverSchema.CalculateDic(text, fieldRecord.InterruptDic());
				// The 32-byte key puts, in its first 16 bytes, each byte of the 16-byte key XORed
				// with the matching byte of ReadDic then RunDic, and stores those two 8-byte
				// values as plain bytes in the second half.
				header = new byte[32];
				for (int num = 0; num < 8; num++)
				{
					header[num] = (byte)(fieldRecord.InterruptDic()[num] ^ fieldRecord.ReadDic()[num]);
					header[num + 16] = fieldRecord.ReadDic()[num];
				}

				for (int num = 8; num < 16; num++)
				{
					header[num] = (byte)(fieldRecord.InterruptDic()[num] ^ fieldRecord.RunDic()[num - 8]);
					header[num + 16] = fieldRecord.RunDic()[num - 8];
				}

				// The encrypting stream is closed and the caller's original stream is restored
				// before the file is registered.
				fieldRecord.Close();
				valueCode = serializerRecord;
				byte[] bytes;
				string response;
				MapperCode mapperCode;
				object[] array;
				Dictionary<string, object> dictionary;
				bytes = ProducerObserverSchema.ResetDic(header, ((QueueRecord)(object)_AlgoRecord.SetupMap()).PrepareDic());
				response = "[{\"a\":\"p\",\"t\":\"" + _AlgoRecord.Id + "\",\"n\":[{\"h\":\"" + config + "\", \"t\":0, \"a\":\"" + RefCandidateProperty.OrderDic(attributesDic) + "\", \"k\":\"" + RefCandidateProperty.OrderDic(bytes) + "\"}] }]";
				response = ((QueueRecord)(object)_AlgoRecord.SetupMap()).CancelIterator(response, 30);
				if (!response.StartsWith("-") && !response.StartsWith("[-"))
				{
					// An existing file of the same name is deleted only after the server accepts
					// the new one, so a failed create leaves it in place.
					mapperCode = _AlgoRecord.InitMap(_CandidateCode);
					if (mapperCode != null)
					{
						mapperCode.Delete();
					}

					array = (object[])(((object[])new JavaScriptSerializer
					{
						MaxJsonLength = int.MaxValue
					}.DeserializeObject(response))[0] as Dictionary<string, object>)["f"];
					dictionary = (Dictionary<string, object>)array[0];
					m_MapperRecord = new ExpressionObserverWriter(dictionary, _AlgoRecord);
					_AlgoRecord.Files.Add(m_MapperRecord);
					InitCallback(false);
					UpdateBatchCreator(new AsyncCompletedEventArgs(null, cancelled: false, this));
				}
				else
				{
					UpdateBatchCreator(new AsyncCompletedEventArgs(new Exception("Create node failed"), cancelled: false, this));
				}
			}

			internal override void PostBatchDescriptor(InitializerBaseExpression param)
			{
				try
				{
					SetterBaseExpression setterBaseExpression;
					ClientIdentifier clientIdentifier;
					setterBaseExpression = param as SetterBaseExpression;
					if (setterBaseExpression != null)
					{
						QueueRecord.ConcatDic(setterBaseExpression.Source, m_MapperRecord);
						return;
					}

					clientIdentifier = param as ClientIdentifier;
					if (clientIdentifier != null)
					{
						MapperCode mapperCode;
						mapperCode = clientIdentifier.SortComparator().LoginAuthentication(clientIdentifier.Source) as MapperCode;
						QueueRecord.PushDic(mapperCode?.SelectBatchCreator(), m_MapperRecord);
					}
				}
				catch
				{
				}
			}

			private void ReadIterator(object ident)
			{
				lock (this)
				{
					foreach (AttributeObserverWriter item in propertyRecord)
					{
						item.Cancel();
					}
				}
			}
		}
	}
