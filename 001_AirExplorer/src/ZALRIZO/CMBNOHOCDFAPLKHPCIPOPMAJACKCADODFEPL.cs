/*
 * Keeps a two-level list of tasks and persists it to tasks.xml. Root tasks sit in
 * OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID; a task whose LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE() list
 * is non-null holds child tasks, and its MPEDDOBODEJJALOFMOCNPFKMJJLBIHMGBBKH() flag decides
 * whether those children are counted and indexed as rows. Each add, remove or purge updates the
 * lists under locks on the root list and on the child lists. It then raises
 * FNAJKIPEDJMCEEAJKGNKGNKOHCOLONOLGFAL with the new row count and rebuilds the flattened flatTasks
 * cache. AMPMGDCNCAAFGOKEIAIFNDHMPECBCHCGDICP sums sizes and speeds from that cache, so the cache
 * has to be built before totals are taken.
 */
using System.IO;
using System.Xml;
using System.Linq;
using System.Collections.Generic;

namespace ZALRIZO
{
	internal class CMBNOHOCDFAPLKHPCIPOPMAJACKCADODFEPL
	{
		/// <summary>
		/// Raised with the current row count from IPBEIFIDGLFOACNDAJLGILJNOOAGBAKNLMOK after the
		/// list or a group's flag changes; the null check before each raise lets the class work
		/// with no subscribers.
		/// </summary>
		public event PCNANFPGFKJBLBPLEKAEBHGKAGOMHNELKJDE FNAJKIPEDJMCEEAJKGNKGNKOHCOLONOLGFAL;

		public long FHMEIDMAPJNLGGGKAFNBHAEPDMDEABIKIICL()
		{
			return this.totalSize;
		}

		private void SetTotalSize(long value)
		{
			this.totalSize = value;
		}

		public long ANKOCNBFKKOKLCNHAKKPKEHKOOMCFMLOIKJN()
		{
			return this.transferredSize;
		}

		private void SetTransferredSize(long value)
		{
			this.transferredSize = value;
		}

		public double BJABLHMPMJDPBGLFMOBEHNPMILNFCGIJNEKF()
		{
			return this.uploadSpeed;
		}

		protected void IAGHGEANFINLMNHKNJJFCMAEEKFFCMFECIBE(double value)
		{
			this.uploadSpeed = value;
		}

		public double JOMCDKJLMHHOIHNHAECEDLHLGCOFKDNEOCDM()
		{
			return this.downloadSpeed;
		}

		protected void GEIIOAJMJHNBJFEGCHPEPIIKBFINBCBFLECN(double value)
		{
			this.downloadSpeed = value;
		}

		/// <summary>
		/// Calls
		/// CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK()
		/// before any state is set up, then creates an empty root list; flatTasks stays null until
		/// first built.
		/// </summary>
		public CMBNOHOCDFAPLKHPCIPOPMAJACKCADODFEPL()
		{
			CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK();
			this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID = new List<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB>();
			this.AOOKEEGJMCFNFMLMKDPHFIOFIMBKMHBEBHKO = -1;
			this.DFILHEGKFODPMBNEIOCALHFMJHKAPKBFOGCL = -1;
		}

		/// <summary>
		/// Row count: each root task counts 1, plus its child count when it has children and its
		/// flag is set, e.g. roots A (flag set, 2 children) and B give 3; valid indexes for
		/// KGCNDNPFPGGJCCFCENHHMJBCHJOJMNPJPGIH are then 0 to 2.
		/// </summary>
		public int IPBEIFIDGLFOACNDAJLGILJNOOAGBAKNLMOK()
		{
			int result;
			lock (this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID)
			{
				List<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB> list = this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID;
				result = list.Sum(new System.Func<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB, int>(CMBNOHOCDFAPLKHPCIPOPMAJACKCADODFEPL.CountWithChildren));
			}
			return result;
		}

		/// <summary>
		/// Builds the flattened cache on first use only; later calls return the cached list, which
		/// the mutating methods replace after each change.
		/// </summary>
		public List<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB> MMGFOKFKGHCGCDFAHMGBELBMNELJCKKPDAJB()
		{
			if (this.flatTasks == null)
			{
				this.NBDPIDEOJKPEBFCBODIJKBPKFMPIDIEHBABG();
			}
			return this.flatTasks;
		}

		/// <summary>
		/// Flattens one level: a root task without a child list goes in as itself, while a task
		/// with a child list is replaced by its children, so group tasks never appear in the
		/// result; the flag is not consulted here.
		/// </summary>
		public List<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB> NBDPIDEOJKPEBFCBODIJKBPKFMPIDIEHBABG()
		{
			List<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB> list = new List<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB>();
			lock (this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID)
			{
				foreach (MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task in this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID)
				{
					if (task.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE() == null)
					{
						list.Add(task);
					}
					else
					{
						lock (task.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE())
						{
							list.AddRange(task.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE());
						}
					}
				}
			}
			// The cache is replaced by a new list rather than cleared, so callers holding the
			// previous list keep an unchanged snapshot.
			this.flatTasks = list;
			return this.flatTasks;
		}

		/// <summary>
		/// Appends each task to the child list of the task returned by its
		/// INOPKEECJLEBJAOFOAALLGDDOOGLJCJJJJNG(); every task passed must have a non-null parent
		/// there, and the parent is not added to the root list by this method.
		/// </summary>
		public void LPFFFKJLMPOACDOOBAKCBHMMEACOMFENFHGI(List<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB> list)
		{
			foreach (MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task in list)
			{
				lock (task.INOPKEECJLEBJAOFOAALLGDDOOGLJCJJJJNG().LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE())
				{
					task.INOPKEECJLEBJAOFOAALLGDDOOGLJCJJJJNG().LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE().Add(task);
				}
			}
			// The event is raised before the cache is rebuilt, so a handler reading the flattened
			// list still sees the old one.
			if (this.FNAJKIPEDJMCEEAJKGNKGNKOHCOLONOLGFAL != null)
			{
				this.FNAJKIPEDJMCEEAJKGNKGNKOHCOLONOLGFAL(this.IPBEIFIDGLFOACNDAJLGILJNOOAGBAKNLMOK());
			}
			this.NBDPIDEOJKPEBFCBODIJKBPKFMPIDIEHBABG();
		}

		public void NCEIBKPMHDEOHJHBNEMIAFIHDOFLOKPBMBKO(MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task, MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB parent)
		{
			// With no parent the task joins the root list once; with a parent, the parent is put
			// in the root list if absent and the task is appended to the parent's children, where
			// no duplicate check is made.
			if (task.INOPKEECJLEBJAOFOAALLGDDOOGLJCJJJJNG() == null)
			{
				lock (this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID)
				{
					if (!this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID.Contains(task))
					{
						this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID.Add(task);
					}
				}
			}
			else
			{
				lock (this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID)
				{
					if (!this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID.Contains(task.INOPKEECJLEBJAOFOAALLGDDOOGLJCJJJJNG()))
					{
						this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID.Add(task.INOPKEECJLEBJAOFOAALLGDDOOGLJCJJJJNG());
					}
				}
				lock (task.INOPKEECJLEBJAOFOAALLGDDOOGLJCJJJJNG().LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE())
				{
					task.INOPKEECJLEBJAOFOAALLGDDOOGLJCJJJJNG().LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE().Add(task);
				}
			}
			if (this.FNAJKIPEDJMCEEAJKGNKGNKOHCOLONOLGFAL != null)
			{
				this.FNAJKIPEDJMCEEAJKGNKGNKOHCOLONOLGFAL(this.IPBEIFIDGLFOACNDAJLGILJNOOAGBAKNLMOK());
			}
			this.NBDPIDEOJKPEBFCBODIJKBPKFMPIDIEHBABG();
		}

		/// <summary>
		/// Removes the task from the root list when parent is null, otherwise from that parent's
		/// child list only; a parent left with no children stays in the root list.
		/// </summary>
		public void NKAOFLPJCJOADNLNBGOOMAIDBLEAGMFGMGGF(MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task, MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB parent)
		{
			if (parent == null)
			{
				lock (this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID)
				{
					this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID.Remove(task);
				}
			}
			else
			{
				lock (parent.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE())
				{
					parent.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE().Remove(task);
				}
			}
			if (this.FNAJKIPEDJMCEEAJKGNKGNKOHCOLONOLGFAL != null)
			{
				this.FNAJKIPEDJMCEEAJKGNKGNKOHCOLONOLGFAL(this.IPBEIFIDGLFOACNDAJLGILJNOOAGBAKNLMOK());
			}
			this.NBDPIDEOJKPEBFCBODIJKBPKFMPIDIEHBABG();
		}

		/// <summary>
		/// Only tasks with a child list are flipped; the event fires while the root lock is held,
		/// because flipping the flag changes the row count.
		/// </summary>
		public void JNOPBNCDBACIFHBNHMEHEGEPLDCIHOOCMLJE(MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task)
		{
			if (task.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE() != null)
			{
				lock (this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID)
				{
					task.FMBAKIFGCIJCPKGHGAPLIKBHCBFCLLDKEODL(!task.MPEDDOBODEJJALOFMOCNPFKMJJLBIHMGBBKH());
					if (this.FNAJKIPEDJMCEEAJKGNKGNKOHCOLONOLGFAL != null)
					{
						this.FNAJKIPEDJMCEEAJKGNKGNKOHCOLONOLGFAL(this.IPBEIFIDGLFOACNDAJLGILJNOOAGBAKNLMOK());
					}
				}
			}
		}

		/// <summary>
		/// Maps a row index to a task, walking roots in order and stepping into the children of
		/// flagged groups. With A (flag set, children c0, c1) and B: index 0 gives A, index 1 gives
		/// c0 via children[1-0-1], and index 3 skips past A's 2 children and A itself to reach B at
		/// num 3.
		/// </summary>
		public MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB KGCNDNPFPGGJCCFCENHHMJBCHJOJMNPJPGIH(int index)
		{
			int num = 0;
			lock (this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID)
			{
				foreach (MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task in this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID)
				{
					if (num == index)
					{
						return task;
					}
					if (task.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE() != null)
					{
						lock (task.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE())
						{
							if (task.MPEDDOBODEJJALOFMOCNPFKMJJLBIHMGBBKH())
							{
								// The children of the task at position num occupy rows num+1 to
								// num+Count, so this test plus the index - num - 1 offset lands
								// inside that range.
								if (num + task.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE().Count >= index)
								{
									return task.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE()[index - num - 1];
								}
								num += task.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE().Count;
							}
						}
					}
					num++;
				}
			}
			// An index past the last row, or a negative one, falls through to null.
			return null;
		}

		/// <summary>
		/// Inverse of KGCNDNPFPGGJCCFCENHHMJBCHJOJMNPJPGIH: for A (flag set, children c0, c1)
		/// followed by B, c1 gives 0 + 1 + 1 = 2, and B gives 2 + 1 = 3; a child of a group whose
		/// flag is clear is not found and yields -1.
		/// </summary>
		public int DLJKAGEIFPGAHLLCHHGNLFKAKNMIFFDMKKAN(MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB item)
		{
			int num = 0;
			lock (this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID)
			{
				foreach (MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task in this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID)
				{
					if (item == task)
					{
						return num;
					}
					if (task.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE() != null && task.MPEDDOBODEJJALOFMOCNPFKMJJLBIHMGBBKH())
					{
						lock (task.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE())
						{
							List<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB> list = task.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE();
							int num2 = list.FindIndex(child => child == item);
							if (num2 >= 0)
							{
								num += num2 + 1;
								return num;
							}
							num += task.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE().Count;
						}
					}
					num++;
				}
			}
			return -1;
		}

		/// <summary>
		/// Sets the flag on every task that has a child list; iterates the root list without taking
		/// its lock.
		/// </summary>
		public void DNMDEDALNGLHFOGKHKOLAJAPEDJGODPHCCAB()
		{
			foreach (MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task in this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID)
			{
				if (task.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE() != null)
				{
					task.FMBAKIFGCIJCPKGHGAPLIKBHCBFCLLDKEODL(true);
				}
			}
			if (this.FNAJKIPEDJMCEEAJKGNKGNKOHCOLONOLGFAL != null)
			{
				this.FNAJKIPEDJMCEEAJKGNKGNKOHCOLONOLGFAL(this.IPBEIFIDGLFOACNDAJLGILJNOOAGBAKNLMOK());
			}
		}

		/// <summary>
		/// Counterpart of the previous method, clearing the flag on every task with a child list.
		/// </summary>
		public void PLLDBIEJLLLAIOPLIAIOCGENHHOCIPHMPAGD()
		{
			foreach (MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task in this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID)
			{
				if (task.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE() != null)
				{
					task.FMBAKIFGCIJCPKGHGAPLIKBHCBFCLLDKEODL(false);
				}
			}
			if (this.FNAJKIPEDJMCEEAJKGNKGNKOHCOLONOLGFAL != null)
			{
				this.FNAJKIPEDJMCEEAJKGNKGNKOHCOLONOLGFAL(this.IPBEIFIDGLFOACNDAJLGILJNOOAGBAKNLMOK());
			}
		}

		/// <summary>
		/// Calls BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI() on the task's parent and returns that
		/// parent, or null without side effects when the task has none.
		/// </summary>
		internal MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB CFPLBAIEILLCJKMNLIFJNKOECFLEJDMDMOMN(MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task)
		{
			MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB parent = task.INOPKEECJLEBJAOFOAALLGDDOOGLJCJJJJNG();
			if (parent != null)
			{
				parent.BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
			}
			return parent;
		}

		/// <summary>
		/// Removes one task wherever it sits: first among the children of each group, then as a
		/// root task; a group left empty is removed from the root, otherwise the group gets
		/// BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI().
		/// </summary>
		internal void NKAOFLPJCJOADNLNBGOOMAIDBLEAGMFGMGGF(MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB item)
		{
			lock (this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID)
			{
			foreach (MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task in this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID)
			{
				if (task.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE() != null)
				{
					lock (task.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE())
					{
						foreach (MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB child in task.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE())
						{
							if (child == item)
							{
								// Each removal is followed by an immediate return, so neither
								// enumerator is advanced after its list has changed.
								task.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE().Remove(item);
								if (task.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE().Count == 0)
								{
									lock (this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID)
									{
										this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID.Remove(task);
									}
								}
								else
								{
									task.BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
								}
								this.NBDPIDEOJKPEBFCBODIJKBPKFMPIDIEHBABG();
								if (this.FNAJKIPEDJMCEEAJKGNKGNKOHCOLONOLGFAL != null)
								{
									this.FNAJKIPEDJMCEEAJKGNKGNKOHCOLONOLGFAL(this.IPBEIFIDGLFOACNDAJLGILJNOOAGBAKNLMOK());
								}
								return;
							}
						}
						// Skips the equality test below for tasks that have a child list, so a
						// group passed as item is never removed here.
						continue;
					}
				}
				if (task == item)
				{
					lock (this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID)
					{
						this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID.Remove(task);
					}
					this.NBDPIDEOJKPEBFCBODIJKBPKFMPIDIEHBABG();
					if (this.FNAJKIPEDJMCEEAJKGNKGNKOHCOLONOLGFAL != null)
					{
						this.FNAJKIPEDJMCEEAJKGNKGNKOHCOLONOLGFAL(this.IPBEIFIDGLFOACNDAJLGILJNOOAGBAKNLMOK());
						return;
					}
					return;
				}
			}
			}
		}

		/// <summary>
		/// Removes every task that matches conditionMethod and returns how many were removed.
		/// Children are tested inside each group, while group tasks themselves are never tested; a
		/// group with no children left, including one that was already empty, is queued for
		/// removal, and the rest get BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI(). Root tasks without
		/// children are tested directly.
		/// </summary>
		internal int JCGOOKGLKKDFAMONILEKCGDPKGPBAPPEMCAH(System.Func<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB, bool> conditionMethod)
		{
			int num = 0;
			List<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB> list2 = new List<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB>();
			lock (this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID)
			{
				foreach (MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task in this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID)
				{
					if (task.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE() != null)
					{
						lock (task.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE())
						{
							int num2 = 0;
							lock (task.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE())
							{
								List<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB> list3 = task.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE();
								num2 = list3.RemoveAll(child => conditionMethod(child));
							}
							if (num2 > 0)
							{
								num += num2;
							}
						}
						// Checked after the removal, so a group whose 2 children both match adds 2
						// to num and is then queued for removal.
						if (task.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE().Count == 0)
						{
							list2.Add(task);
						}
						else
						{
							task.BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
						}
					}
					else if (conditionMethod(task))
					{
						num++;
						list2.Add(task);
					}
				}
			}
			// Root removals happen after the enumeration ends, since changing a List<T> during
			// foreach makes the enumerator throw.
			foreach (MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB removed in list2)
			{
				lock (this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID)
				{
					this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID.Remove(removed);
					// When only empty groups were removed, num is raised from 0 to 1 so that the
					// cache rebuild and the event below still run.
					if (num == 0)
					{
						num++;
					}
				}
			}
			if (num > 0)
			{
				this.NBDPIDEOJKPEBFCBODIJKBPKFMPIDIEHBABG();
				if (this.FNAJKIPEDJMCEEAJKGNKGNKOHCOLONOLGFAL != null)
				{
					this.FNAJKIPEDJMCEEAJKGNKGNKOHCOLONOLGFAL(this.IPBEIFIDGLFOACNDAJLGILJNOOAGBAKNLMOK());
				}
			}
			return num;
		}

		/// <summary>
		/// Purges tasks whose State is Completed, whatever their type.
		/// </summary>
		internal void GDBJAJEALGLDBADBOPPGBGCCKFCMAFAMAGEI()
		{
			System.Func<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB, bool> conditionMethod = CMBNOHOCDFAPLKHPCIPOPMAJACKCADODFEPL.IsCompleted;
			this.JCGOOKGLKKDFAMONILEKCGDPKGPBAPPEMCAH(conditionMethod);
		}

		/// <summary>
		/// Purges Completed tasks of the four types listed in IsCompletedBasicTask only.
		/// </summary>
		internal void BDFJMENNIMEKHFMKGNDIIIGOGFDEIGIDLJEN()
		{
			System.Func<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB, bool> conditionMethod = CMBNOHOCDFAPLKHPCIPOPMAJACKCADODFEPL.IsCompletedBasicTask;
			this.JCGOOKGLKKDFAMONILEKCGDPKGPBAPPEMCAH(conditionMethod);
		}

		internal void PPIBIAAKHFBOGOKFGDMBIKFIJOAEODBCPPJD()
		{
			System.Func<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB, bool> conditionMethod = CMBNOHOCDFAPLKHPCIPOPMAJACKCADODFEPL.IsFailed;
			this.JCGOOKGLKKDFAMONILEKCGDPKGPBAPPEMCAH(conditionMethod);
		}

		internal void PKNMHIDHNIGFMBKCJDPONHBDFJHJLMPNJFEN()
		{
			System.Func<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB, bool> conditionMethod = CMBNOHOCDFAPLKHPCIPOPMAJACKCADODFEPL.IsCancelled;
			this.JCGOOKGLKKDFAMONILEKCGDPKGPBAPPEMCAH(conditionMethod);
		}

		/// <summary>
		/// Cancelled tasks always match; Completed ones match for any type when onlybasicTasks is
		/// false, or only for the four listed types when it is true; the count from the purge is
		/// returned.
		/// </summary>
		internal int PFDDOMBEBLGBIKPGKELBNICEBPEBJDMGPJAJ(bool onlybasicTasks)
		{
			System.Func<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB, bool> conditionMethod = t => t.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Cancelled || (t.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Completed && (!onlybasicTasks || t is MBJNIAALLPFPGDOHOGIKICEIMAFBLPANEGHM || t is LKIIIBBHAJMJEGBPADNBEPPJIDJMEFEGFNON || t is PGJJDFFHKLAKCBGINDKLIOJHLMCPHKCHMLBC || t is CPELLJBFDHMODGPPBCCOMJEIGBODGGBOPPCB));
			return this.JCGOOKGLKKDFAMONILEKCGDPKGPBAPPEMCAH(conditionMethod);
		}

		/// <summary>
		/// Totals are taken from flatTasks, which must already have been built; locking a null
		/// reference would throw ArgumentNullException.
		/// </summary>
		public void AMPMGDCNCAAFGOKEIAIFNDHMPECBCHCGDICP()
		{
			List<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB> tasks = this.flatTasks;
			lock (tasks)
			{
				List<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB> tasks2 = this.flatTasks;
				this.SetTotalSize(tasks2.Sum(new System.Func<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB, long>(CMBNOHOCDFAPLKHPCIPOPMAJACKCADODFEPL.GetSize)));
				List<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB> tasks3 = this.flatTasks;
				this.SetTransferredSize(tasks3.Sum(new System.Func<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB, long>(CMBNOHOCDFAPLKHPCIPOPMAJACKCADODFEPL.GetTransferredSize)));
				List<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB> tasks4 = this.flatTasks;
				System.Func<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB, bool> func = CMBNOHOCDFAPLKHPCIPOPMAJACKCADODFEPL.IsDownloadTask;
				// POMPLICJGOOOOKLDAMKJCHFMNPPHONINGIFL passes both IsDownloadTask and
				// IsUploadTask, so its Speed is added to both totals.
				this.GEIIOAJMJHNBJFEGCHPEPIIKBFINBCBFLECN(tasks4.Where(func).Sum(new System.Func<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB, double>(CMBNOHOCDFAPLKHPCIPOPMAJACKCADODFEPL.GetDownloadSpeed)));
				List<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB> tasks5 = this.flatTasks;
				System.Func<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB, bool> func2 = CMBNOHOCDFAPLKHPCIPOPMAJACKCADODFEPL.IsUploadTask;
				this.IAGHGEANFINLMNHKNJJFCMAEEKFFCMFECIBE(tasks5.Where(func2).Sum(new System.Func<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB, double>(CMBNOHOCDFAPLKHPCIPOPMAJACKCADODFEPL.GetUploadSpeed)));
			}
			// These two calls run after the lock on the cache is released.
			EPBLBGPGCKBMEPOGNAGDECLFAKKKCFNJLIJM.GKOBCKCHEMJFFJLHLHOOLPCHKJHDBNKKIOJM();
			EPBLBGPGCKBMEPOGNAGDECLFAKKKCFNJLIJM.GDFGNFNPLACKMHAECBIIOPANINNOPLLDAACH();
		}

		/// <summary>
		/// Rewrites tasks.xml with a CloudTasks root. When empty is true no Tasks element is
		/// appended, so the file holds only the root; otherwise each root task writes itself into
		/// the Tasks element through FCKIFCEPFBIFEKINIIGIEHLEGDKONOFFKELJ.
		/// </summary>
		public void GFHMBNBJHPHEMBJDIEAPILIPEPEGKCCGGJPI(bool empty)
		{
			lock (this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID)
			{
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.LoadXml("<?xml version=\"1.0\"?>\n<CloudTasks version = \"1.0\" />");
				XmlElement xmlElement = xmlDocument.CreateElement("Tasks");
				if (!empty)
				{
					foreach (MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task in this.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID)
					{
						task.FCKIFCEPFBIFEKINIIGIEHLEGDKONOFFKELJ(xmlElement);
					}
					xmlDocument.DocumentElement.AppendChild(xmlElement);
				}
				// FileMode.Create truncates an existing file, so each save replaces the previous
				// contents completely.
				FileStream fileStream = new FileStream(System.IO.Path.Combine(IMPKEPNLCCHPCCDAICMHHHBHJLJPPBDGMILI.LOHCMHPDKPCDFGACIKGMANCNEFCELKEDFCPK(), "tasks.xml"), FileMode.Create);
				xmlDocument.Save(fileStream);
				fileStream.Close();
			}
		}

		/// <summary>
		/// Loads tasks.xml and returns quietly if the file is absent. Each element under Tasks is
		/// built as the task class named by its type attribute and handed to
		/// MFPJPENMAEJECINHNOHMBALJALDDKLKDMLKJ on the object that task's
		/// KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ() returns.
		/// </summary>
		public void ENEAFDNFBGNGPEMAAGIJEDFKBEGHLIGEJGGP()
		{
			string path = System.IO.Path.Combine(IMPKEPNLCCHPCCDAICMHHHBHJLJPPBDGMILI.LOHCMHPDKPCDFGACIKGMANCNEFCELKEDFCPK(), "tasks.xml");
			if (!File.Exists(path))
			{
				return;
			}
			try
			{
				XmlDocument xmlDocument = new XmlDocument();
				// With no resolver the document does not fetch external entities or DTDs while
				// loading.
				xmlDocument.XmlResolver = null;
				xmlDocument.Load(path);
				XmlNodeList xmlNodeList = xmlDocument.SelectNodes("//Tasks/*");
				foreach (XmlNode xmlNode in xmlNodeList)
				{
					// Unknown type values match no case and are skipped; an element without a type
					// attribute throws outside the per-entry try blocks, so the outer catch ends
					// the whole load at that element.
					switch (xmlNode.Attributes["type"].Value)
					{
					case "Download":
						// Each entry has its own empty catch, so one entry that fails to build or
						// register does not stop the remaining entries from loading.
						try
						{
							CILHJBFPGAJPBOOIOGICPGIBODOJEJPDOECA downloadTask = new CILHJBFPGAJPBOOIOGICPGIBODOJEJPDOECA(xmlNode, null);
							downloadTask.KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ().MFPJPENMAEJECINHNOHMBALJALDDKLKDMLKJ(downloadTask);
						}
						catch
						{
						}
						continue;
					case "DownloadFolder":
						try
						{
							IFPCOAHGFHIFBBGGEOOPKNGEFHJEJBGLCANN downloadFolderTask = new IFPCOAHGFHIFBBGGEOOPKNGEFHJEJBGLCANN(xmlNode);
							downloadFolderTask.KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ().MFPJPENMAEJECINHNOHMBALJALDDKLKDMLKJ(downloadFolderTask);
						}
						catch
						{
						}
						continue;
					case "Upload":
						try
						{
							CMNKACFAAIFNGBCAHPINNFKJBABONOCGFEAM uploadTask = new CMNKACFAAIFNGBCAHPINNFKJBABONOCGFEAM(xmlNode, null, null);
							uploadTask.KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ().MFPJPENMAEJECINHNOHMBALJALDDKLKDMLKJ(uploadTask);
						}
						catch
						{
						}
						continue;
					case "UploadFolder":
						try
						{
							ALBKLDIJMOGONFHDIAHHLDHJJKHENHHKBBND uploadFolderTask = new ALBKLDIJMOGONFHDIAHHLDHJJKHENHHKBBND(xmlNode);
							uploadFolderTask.KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ().MFPJPENMAEJECINHNOHMBALJALDDKLKDMLKJ(uploadFolderTask);
						}
						catch
						{
						}
						continue;
					case "Transfer":
						try
						{
							POMPLICJGOOOOKLDAMKJCHFMNPPHONINGIFL transferTask = new POMPLICJGOOOOKLDAMKJCHFMNPPHONINGIFL(xmlNode, null);
							transferTask.KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ().MFPJPENMAEJECINHNOHMBALJALDDKLKDMLKJ(transferTask);
						}
						catch
						{
						}
						continue;
					case "TransferFolder":
						try
						{
							JFGGMNIOJJGELNHBGFGJDNKEMGIJJCPKMEDN transferFolderTask = new JFGGMNIOJJGELNHBGFGJDNKEMGIJJCPKMEDN(xmlNode);
							transferFolderTask.KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ().MFPJPENMAEJECINHNOHMBALJALDDKLKDMLKJ(transferFolderTask);
						}
						catch
						{
						}
						continue;
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Row count of one root task for the Sum above: 1, plus its child count when the child
		/// list exists and the flag is set, e.g. 1 + 3 = 4.
		/// </summary>
		private static int CountWithChildren(MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task)
		{
			return 1 + ((task.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE() != null && task.MPEDDOBODEJJALOFMOCNPFKMJJLBIHMGBBKH()) ? task.LNCOJCDMJHIPAODAANAMGJGJAJDOGJKHOHEE().Count : 0);
		}

		private static bool IsCompleted(MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task)
		{
			return task.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Completed;
		}

		/// <summary>
		/// Completed and of one of four concrete task types; completed tasks of other types do not
		/// match.
		/// </summary>
		private static bool IsCompletedBasicTask(MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task)
		{
			return task.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Completed && (task is MBJNIAALLPFPGDOHOGIKICEIMAFBLPANEGHM || task is LKIIIBBHAJMJEGBPADNBEPPJIDJMEFEGFNON || task is PGJJDFFHKLAKCBGINDKLIOJHLMCPHKCHMLBC || task is CPELLJBFDHMODGPPBCCOMJEIGBODGGBOPPCB);
		}

		private static bool IsFailed(MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task)
		{
			return task.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Error;
		}

		private static bool IsCancelled(MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task)
		{
			return task.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Cancelled;
		}

		private static long GetSize(MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task)
		{
			return task.Size;
		}

		private static long GetTransferredSize(MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task)
		{
			return task.AJOKCBFBIKPJNKKMJMACBBJEOICPHCGDPKIO();
		}

		private static bool IsDownloadTask(MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task)
		{
			// Download speed takes tasks of CILHJBFPGAJPBOOIOGICPGIBODOJEJPDOECA or
			// POMPLICJGOOOOKLDAMKJCHFMNPPHONINGIFL, the first being the type
			// ENEAFDNFBGNGPEMAAGIJEDFKBEGHLIGEJGGP builds for "Download" entries.
			return task is CILHJBFPGAJPBOOIOGICPGIBODOJEJPDOECA || task is POMPLICJGOOOOKLDAMKJCHFMNPPHONINGIFL;
		}

		private static double GetDownloadSpeed(MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task)
		{
			return task.Speed;
		}

		private static bool IsUploadTask(MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task)
		{
			// Upload speed takes CMNKACFAAIFNGBCAHPINNFKJBABONOCGFEAM, built for "Upload" entries,
			// and also POMPLICJGOOOOKLDAMKJCHFMNPPHONINGIFL, built for "Transfer" entries.
			return task is CMNKACFAAIFNGBCAHPINNFKJBABONOCGFEAM || task is POMPLICJGOOOOKLDAMKJCHFMNPPHONINGIFL;
		}

		private static double GetUploadSpeed(MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task)
		{
			return task.Speed;
		}

		/// <summary>
		/// Root task list; it also serves as the lock object for every change to the root level, so
		/// code replacing the reference would split the locking.
		/// </summary>
		public List<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB> OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID;

		/// <summary>
		/// Starts at -1 from the constructor.
		/// </summary>
		public int AOOKEEGJMCFNFMLMKDPHFIOFIMBKMHBEBHKO;

		public int DFILHEGKFODPMBNEIOCALHFMJHKAPKBFOGCL;

		/// <summary>
		/// Flattened leaf snapshot built by NBDPIDEOJKPEBFCBODIJKBPKFMPIDIEHBABG; null until first
		/// built.
		/// </summary>
		private List<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB> flatTasks;

		/// <summary>
		/// Set only by AMPMGDCNCAAFGOKEIAIFNDHMPECBCHCGDICP, so it holds the value from the last
		/// refresh rather than a live figure.
		/// </summary>
		private long totalSize;

		private long transferredSize;

		private double uploadSpeed;

		private double downloadSpeed;
	}
}
