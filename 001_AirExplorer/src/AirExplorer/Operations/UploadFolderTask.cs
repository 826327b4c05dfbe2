/*
 * Uploads a local folder tree to a cloud folder as one parent task, with the actual transfers done
 * by per-file child tasks. StartJob sets GettingLink and runs ProcessJob on the thread pool.
 * ProcessJob resolves or creates the destination folder, then walks the source tree with
 * CreateFileUploadTasks, which mirrors each subfolder remotely and builds one UploadFileTask per
 * file. It then inserts new children through AirExplorerTaskManager or resumes matching existing
 * ones. Cancel, Pause and Resume fan out to the inner task list under a lock on that list, and
 * Save writes XML in the shape the XmlNode constructor reads back.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Threading;
using CloudClient.Model;

#endregion

namespace AirExplorer.Operations
{
    internal class UploadFolderTask : AirExplorerTask
    {
        #region Event
        /// <summary>
        /// Raised with the parent folder after a remote subfolder is created, and with each
        /// finished file task's completed folder, always with true as the last argument.
        /// </summary>
        public event CloudFileTaskEndHandler CloudFileTaskEnd;
        #endregion

        #region Fields
        /// <summary>
        /// Null after restoring from XML; ProcessJob then resolves it from Destination before any
        /// scanning.
        /// </summary>
        private ICloudFolder _destinationFolder;
        /// <summary>
        /// One downloader instance is passed to every UploadFileTask this task creates, both when
        /// building new subtasks and when restoring saved ones.
        /// </summary>
        private CloudFileDownloader _downloader;
        /// <summary>
        /// Passed unchanged into each UploadFileTask; restoring from XML resets it to false.
        /// </summary>
        private bool _fileExist;
        /// <summary>
        /// Passed unchanged into each UploadFileTask; the XML constructor never sets it, so
        /// restored tasks keep the default false.
        /// </summary>
        private bool _isSkipped;
        #endregion

        #region ~
        /// <summary>
        /// The destination folder must be non-null here because its FullPath is read immediately to
        /// fill Destination.
        /// </summary>
        public UploadFolderTask(ICloudFolder destinationFolder, string source, CloudFileDownloader downloader, Logger logger, bool fileExist, bool isSkipped)
            : base(logger, null)
        {
            SecurityManager.Current.CheckSecurity();
            _downloader = downloader;
            this.Operation = AirExplorerTaskOperations.Upload;
            this.State = AirExplorerTaskStates.Queued;
            this.Destination = destinationFolder.FullPath;
            this.Source = source;
            _destinationFolder = destinationFolder;
            _fileExist = fileExist;
            _isSkipped = isSkipped;
            // Raised only after every field is assigned, so a listener reading the task sees the
            // queued state with its source and destination already filled in.
            OnTaskChange();
        }

        /// <summary>
        /// Reads the layout written by Save: several property children, each carrying one or two
        /// attributes, plus a Subtasks element holding one node per file task.
        /// </summary>
        public UploadFolderTask(XmlNode node)
            : base(null, null)
        {
            SecurityManager.Current.CheckSecurity();
            string strState = node.SelectSingleNode("property/@State").Value;
            string strDestination = node.SelectSingleNode("property/@Destination").Value;
            string strSource = node.SelectSingleNode("property/@Source").Value;
            string strAccount = node.SelectSingleNode("property/@Account").Value;
            string strType = node.SelectSingleNode("property/@Provider").Value;
            string strSize = node.SelectSingleNode("property/@Size").Value;
            // The saved destination is turned back into a full cloud path for the saved provider
            // before it is stored and used to build the downloader.
            strDestination = CloudPathUtility.GetXCloudFullPath(strType, strDestination);
            // The cloud client is looked up by provider and account name, the same pair Save
            // writes into one property element.
            this.SetCloudClient(AirExplorerTaskManager.GetInstance().GetCloudClient(strType, strAccount));
            this.Operation = AirExplorerTaskOperations.Upload;
            this.Destination = strDestination;
            this.Source = strSource;
            this.Size = long.Parse(strSize);
            _destinationFolder = null;
            _fileExist = false;
            // Parsing ignores case, but a state name that is not a member of the enum still throws
            // and aborts the restore.
            this.State = (AirExplorerTaskStates)Enum.Parse(typeof(AirExplorerTaskStates), strState, true);
            // Built from the destination path alone, so ProcessJob's null check never creates a
            // second downloader for a restored task.
            _downloader = new CloudFileDownloader(this.Destination);
            // Parse file transfer tasks.
            XmlNodeList fileTransferTaskNodes = node.SelectNodes("Subtasks/*");

            //Create sub tasks list.
            this.SetInnerTaskList(new List<AirExplorerTask>());

            //Parse file transfer tasks.
            List<AirExplorerTask> subTasks = new List<AirExplorerTask>();

            // Each subtask is restored with this task as its parent and with the shared
            // downloader.
            foreach (XmlNode subTaskNode in fileTransferTaskNodes)
            {
                // A subtask node that fails to parse is dropped, and the remaining nodes are still
                // restored.
                try
                {
                    UploadFileTask subTask = new UploadFileTask(subTaskNode, this, _downloader);
                    subTasks.Add(subTask);
                }
                catch
                {
                    //When Error in deserialization , skip this and process the subsequence:
                    continue;
                }
            }

            //Add parsed tasks to the lst of AirExplorerTaskManager
            AirExplorerTaskManager.GetInstance().Tasks.AppendTasks(subTasks);
            // A started task without subtasks goes back to the queue.
            if (State == AirExplorerTaskStates.GettingLink || State == AirExplorerTaskStates.Downloading || State == AirExplorerTaskStates.Running)
            {
                // The inner list was just reset to empty, so this only stays false if appending
                // the subtasks to the manager attached them to this task; a started task with no
                // children has nothing running, so it is queued again.
                if (this.GetInnerTaskList().Count == 0)
                {
                    State = AirExplorerTaskStates.Queued;
                }
            }

            if (State == AirExplorerTaskStates.Completed)
            {
                // A completed task is shown as fully done, because its progress value is not part
                // of the saved XML.
                this.Progress = 100;
            }

            OnTaskChange();
        }
        #endregion

        #region Public APIs

        #region Operational APIs
        /// <summary>
        /// The state is set to Cancelled first so that a CreateFileUploadTasks walk still in
        /// progress stops at its next folder and ProcessJob skips starting any child.
        /// </summary>
        public override void Cancel()
        {
            //更新任务状态；
            this.State = AirExplorerTaskStates.Cancelled;
            OnTaskChange();
            //递归调用子任务的Cancel
            if (GetInnerTaskList() != null)
            {
                // Every caller that walks the inner list locks the list object itself, so children
                // cannot be walked here while another thread iterates them.
                lock (GetInnerTaskList())
                {
                    //开始批量操作
                    BatchOperation(true);
                    foreach (AirExplorerTask task in GetInnerTaskList())
                    {
                        task.Cancel();
                    }
                    //批量操作完成
                    BatchOperation(false);
                    //触发一个Task的OnTaskChanged的event,通知事件观察者刷新
                    AirExplorerTask.OnSingleTaskChanged(this);
                }
            }
        }

        /// <summary>
        /// The destination folder field is passed as thread-pool state, but ProcessJob reads the
        /// field directly rather than its argument.
        /// </summary>
        public override void StartJob()
        {
            //改变状态
            this.State = AirExplorerTaskStates.GettingLink;
            OnTaskChange();
            ThreadPool.QueueUserWorkItem(ProcessJob, _destinationFolder);
        }

        //递归创建folders和files的上传任务
        private void CreateFileUploadTasks(ICloudFolder destination, string sourcePath, List<UploadFileTask> uploadFileTasks)
        {
            // Any exception during the walk, such as an unreadable local directory, only sets
            // Error, which keeps ProcessJob from starting children.
            try
            {
                //Check whether is cancelled.
                if (this.State == AirExplorerTaskStates.Cancelled)
                {
                    return;
                }
                //handle this folder: create a folder with current name in the correspondingest destination folder
                string[] strPathList = sourcePath.Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
                // The folder name is the last path segment, and empty segments are removed; for
                // example, C:\Photos\2020\ splits into C:, Photos and 2020, giving 2020.
                string currentFolderName = strPathList[strPathList.Length - 1];
                if (destination.GetSubfolderByName(currentFolderName) == null)
                {
                    bool createResult = false;
                    int maxFolderCreationRetryTimes = AirExplorerConfiguration.GetInstance().AppConfig.GetValue("MaxRetries", 6);
                    // Up to MaxRetries attempts, default 6, with a wait of 3^i × 300 ms after each
                    // failure: 900, 2700, 8100 ms and so on, up to 218700 ms after the sixth. The
                    // wait also follows the last failure, so six failures block this thread for
                    // about 327.6 seconds in all.
                    for (int i = 1; !createResult; i++)
                    {
                        if (i > maxFolderCreationRetryTimes)
                        {
                            break;
                        }

                        if ( ! (createResult = destination.CreateSubfolder(currentFolderName)))
                        {
                            Thread.Sleep((int) Math.Pow(3, i) * 300);
                        }
                    }

                    //我们便无需再重试了
                    if ( CloudFileTaskEnd != null)
                    {
                        // Listeners hear about the new folder only when creation succeeded; on
                        // failure the lookup below returns null and the task errors out.
                        if ( createResult)
                            CloudFileTaskEnd(destination, null, createResult);
                    }
                }

                // 没有失败， 依次对每一个子目录创建UploadTask, 把这些UploadTask挂在当前任务下 
                ICloudFolder curFolder = destination.GetSubfolderByName(currentFolderName);
                // The lookup is repeated so that a folder that already existed and one just
                // created are handled the same way.
                if (curFolder == null)
                {
                    // Error is set but the method returns without throwing, so a sibling directory
                    // walked by the caller's loop can still add tasks to the list.
                    this.State = AirExplorerTaskStates.Error;
                    OnTaskChange();
                    return;
                }
                // 获取sourcePath 目录下面的所有子目录
                string[] directories = Directory.GetDirectories(sourcePath);
                // 获取sourcePath目录下面的所有的文件列表
                string[] files = Directory.GetFiles(sourcePath);
                // 为当前目录下面的每一个文件创建一个Uppload TAsk，最终这些Associated Upload Task都会被挂载在当前文件夹的Upload Task目录下面
                foreach (string file in files)
                {
                    // Each file task targets the mirrored remote folder, shares this task's cloud
                    // client and downloader, and is created with this task as its parent.
                    UploadFileTask fileUploadTask = new UploadFileTask(curFolder, file, _downloader, GetCloudClient(), this, _fileExist, _isSkipped);
                    // Each file task's end is forwarded through this task's CloudFileTaskEnd
                    // event.
                    fileUploadTask.TaskEnd +=
                        new TaskEndHandler(SingleFileUploadTaskEnd);
                    uploadFileTasks.Add(fileUploadTask);
                }

                // Files of a folder are queued before its subfolders, which are walked
                // depth-first, so the list order follows the folder tree.
                foreach (string directory in directories)
                {
                    CreateFileUploadTasks(curFolder, directory, uploadFileTasks);
                }
            }
            catch
            {
                this.State = AirExplorerTaskStates.Error;
                OnTaskChange();
            }
           
        }

        //单个文件传输任务成功后，我们需要触发整个任务的 CloudFileTaskEnd 事件
        private void SingleFileUploadTaskEnd(AirExplorerTask send)
        {
            UploadFileTask task = send as UploadFileTask;
            if (CloudFileTaskEnd != null)
            {
                // Listeners get the folder that the finished file task reports as complete, not
                // this task's destination root.
                CloudFileTaskEnd(task.GetCompleteFolder(), null, true);
            }
        }

        private void ProcessJob(Object stateInfo)
        {
            //如果没有get到目标文件夹，我们进行新建文件夹操作
            if (_destinationFolder == null)
            {
                // A task restored from XML has no folder object, so the folder is looked up by
                // path first and created from the path only when the lookup finds nothing.
                _destinationFolder = (ICloudFolder) GetCloudClient().GetItemByPath(this.Destination);
                
                if (_destinationFolder == null)
                {
                        _destinationFolder = GetCloudClient()
                                 .CreateCloudFolderFromPath(this.Destination);
                }
            }

            //如果没有 file downloader,我们新建一个
            if (_downloader == null)
            {
                // Only reached when the first constructor was given a null downloader.
                _downloader = new CloudFileDownloader(_destinationFolder, new List<string> { this.Source });
            }

            // 这个时候job 没有get到folder，我们便不继续下去了
            if (_destinationFolder == null)
            {
                // Without a destination folder there is nowhere to mirror the tree, so the job
                // ends before scanning.
                this.State = AirExplorerTaskStates.Error;
                return;
            }

            // The whole tree is scanned and every remote folder created before any file task is
            // started.
            List<UploadFileTask> uploadFileTasks = new List<UploadFileTask>();
            //我们开始创建file upload task
            CreateFileUploadTasks(_destinationFolder, this.Source, uploadFileTasks);

            //Parse finished task:
            if (GetInnerTaskList() == null)
            {
                //If there are no Finished Task:
                this.SetInnerTaskList(new List<AirExplorerTask>());
            }
            else
            {
                //If there are some InnerTasks:
                List<AirExplorerTask> taskToRemove = new List<AirExplorerTask>();
                // Finished children are collected under the lock and handed to the manager for
                // removal only after the lock is released and the walk has ended.
                lock (GetInnerTaskList())
                {
                    foreach (AirExplorerTask task in GetInnerTaskList())
                    {
                        // Children that are not Cancelled, Completed or Error stay in the list, so
                        // the matching step below can find them.
                        if (task.State == AirExplorerTaskStates.Cancelled ||
                            task.State == AirExplorerTaskStates.Completed ||
                            task.State == AirExplorerTaskStates.Error)
                        {
                            taskToRemove.Add(task);
                        }
                    }
                }
                foreach (AirExplorerTask task in taskToRemove)
                {
                    AirExplorerTaskManager.GetInstance().Tasks.RemoveTask(task);
                }
            }


            //开始 FileTask
            if (this.State == AirExplorerTaskStates.Error || this.State == AirExplorerTaskStates.Cancelled)
            {
                // Covers cancellation during the scan and any folder-creation or walk error it
                // reported.
                return;
            }
            this.State = AirExplorerTaskStates.Running;
            OnTaskChange();
            AirExplorerTask fileTransferTask;

            // A child with the same Source and Destination is resumed instead of inserting the
            // newly built task, so a retry does not add a duplicate; when several match, the last
            // one found is used.
            foreach (UploadFileTask task in uploadFileTasks)
            {
                #region Check if FileTask already exists;
                fileTransferTask = null;

                lock (GetInnerTaskList())
                {
                    foreach (AirExplorerTask innerTask in GetInnerTaskList())
                    {
                        if (innerTask.Source == task.Source &&
                            innerTask.Destination == task.Destination)
                        {
                            fileTransferTask = innerTask;
                        }
                    }
                }
                #endregion

                #region Deal with new/existing Tasks

                //Process Tasks:
                if (fileTransferTask == null)
                {
                    // New tasks go through the manager with this task as parent rather than being
                    // added to the inner list directly.
                    AirExplorerTaskManager.GetInstance().Tasks.InsertIntoTasks(task, this);
                }
                else
                {
                    fileTransferTask.Resume();
                }

                #endregion
            }
        }

        /// <summary>
        /// True only while the state is Downloading; in any other state Pause does nothing.
        /// </summary>
        public override bool IsPauseable()
        {
            if (this.State == AirExplorerTaskStates.Downloading)
                return true;
            else
                return false;
        }

        public override bool IsResumeable()
        {
            if (this.State == AirExplorerTaskStates.Paused)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Only children that report themselves pauseable are paused, inside the same batch bracket
        /// and lock pattern used by Cancel.
        /// </summary>
        public override void Pause()
        {
            if (IsPauseable())
            {
                lock (this.GetInnerTaskList())
                {
                    BatchOperation(true);
                    //Just pause all subtasks for now
                    foreach (AirExplorerTask task in GetInnerTaskList())
                    {
                        if (task.IsPauseable())
                        {
                            task.Pause();
                        }
                    }

                    BatchOperation(false);
                    AirExplorerTask.OnSingleTaskChanged(this);
                }
            }
        }

        /// <summary>
        /// Resumes only when this task is Paused, and then only the children that report themselves
        /// resumable.
        /// </summary>
        public override void Resume()
        {
            if (IsResumeable())
            {
                lock (this.GetInnerTaskList())
                {
                    BatchOperation(true);
                    //Just resume all subtasks for now
                    foreach (AirExplorerTask task in this.GetInnerTaskList())
                    {
                        if (task.IsResumeable())
                        {
                            task.Resume();
                        }
                    }

                    BatchOperation(false);
                    AirExplorerTask.OnSingleTaskChanged(this);
                }
            }
        }

        /// <summary>
        /// A task with no children can always be retried; one with children can be retried if any
        /// child reports it can, and the check stops at the first such child.
        /// </summary>
        public override bool IsRetryable()
        {
            //1. Whether it is LeafNode
            if (this.GetInnerTaskList() == null || this.GetInnerTaskList().Count == 0)
            {
                return true;
            }

            //2. If it has children. Check whether any of its subTasks is retryable.
            bool result = false;
            // 递归检查每一个subtask的状态，如果有一个是可以Retry的话，那么我们就直接设置成可以一个Retry的任务
            lock (GetInnerTaskList())
            {
                foreach (AirExplorerTask task in GetInnerTaskList())
                {
                    if (task.IsRetryable())
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A folder upload never reports a conflict, whatever its state.
        /// </summary>
        public override bool IsConflicting()
        {
            return false;
        }

        /// <summary>
        /// Retrying reruns the whole scan and relies on ProcessJob's Source and Destination
        /// matching to resume existing children instead of duplicating them.
        /// </summary>
        public override void Retry()
        {
            StartJob();
        }

        /// <summary>
        /// The Account and Provider attributes share the last property element, and each child
        /// appends its own node under Subtasks, which the XmlNode constructor reads back.
        /// </summary>
        public override void Save(XmlElement taskCollection)
        {
            XmlDocument xmlDocument = taskCollection.OwnerDocument;
            XmlElement task = xmlDocument.CreateElement("Task");
            XmlAttribute type = xmlDocument.CreateAttribute("type");
            type.Value = "UploadFolder";
            task.Attributes.Append(type);
            XmlElement property = xmlDocument.CreateElement("property");
            XmlAttribute propertyState = xmlDocument.CreateAttribute("State");
            propertyState.Value = this.State.ToString();
            property.Attributes.Append(propertyState);
            task.AppendChild(property);
            property = xmlDocument.CreateElement("property");
            XmlAttribute propertyDestination = xmlDocument.CreateAttribute("Destination");
            propertyDestination.Value = this.Destination;
            property.Attributes.Append(propertyDestination);
            task.AppendChild(property);
            property = xmlDocument.CreateElement("property");
            XmlAttribute propertySource = xmlDocument.CreateAttribute("Source");
            propertySource.Value = this.Source;
            property.Attributes.Append(propertySource);
            task.AppendChild(property);
            property = xmlDocument.CreateElement("property");
            XmlAttribute propertySize = xmlDocument.CreateAttribute("Size");
            propertySize.Value = this.Size.ToString();
            property.Attributes.Append(propertySize);
            task.AppendChild(property);
            property = xmlDocument.CreateElement("property");
            XmlAttribute propertyAccount = xmlDocument.CreateAttribute("Account");
            // Requires a cloud client; the account name and provider written here are the pair the
            // XmlNode constructor uses to find the client again.
            propertyAccount.Value = this.GetCloudClient().Account.Name;
            property.Attributes.Append(propertyAccount);
            XmlAttribute propertyType = xmlDocument.CreateAttribute("Provider");
            propertyType.Value = this.GetCloudClient().Account.Provider;
            property.Attributes.Append(propertyType);
            task.AppendChild(property);
            XmlElement subTasks = xmlDocument.CreateElement("Subtasks");
            if (GetInnerTaskList() != null)
            {
                lock (GetInnerTaskList())
                {
                    foreach (AirExplorerTask subTask in GetInnerTaskList())
                    {
                        subTask.Save(subTasks);
                    }
                }
            }

            task.AppendChild(subTasks);
            taskCollection.AppendChild(task);
        }

        /// <summary>
        /// Uses the provider's 16x16 icon, or returns null when no cloud client is set.
        /// </summary>
        public override Image GetSmallIcon()
        {
            if (GetCloudClient() != null)
            {
                return GetCloudClient().Provider.Icon16x16;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The large icon is the same stock icon for every folder upload, requested with the Small
        /// option and converted to a bitmap.
        /// </summary>
        public override Image GetLargeIcon()
        {
            return IconReader.GetInstance().Get(".MYCOMPUTER", IconReader.StockIconOptions.Small).ToBitmap();
        }
        #endregion

        #endregion
    }
}
