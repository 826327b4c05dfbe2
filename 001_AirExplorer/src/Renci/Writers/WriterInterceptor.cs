using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net.FtpClient;
using CloudClient.Model;
using Renci.Consumers;
using CloudFTP;
using CloudFTP.Properties;
using System.Text;
using System.Net;
using AirExplorer.Items;
using AirExplorer.Roles;
using Listeners = AirExplorer.Listeners;
using Annotations = AirExplorer.Annotations;
using Lists = AirExplorer.Lists;

namespace Renci.Writers
{
    // Token: 0x02000536 RID: 1334
    internal class WriterInterceptor : MappingCode
    {
        // Token: 0x04001C19 RID: 7193
        private string m_ProcessInterceptor;

        // Token: 0x04001C1A RID: 7194
        private string _TestsInterceptor;

        // Token: 0x04001C1B RID: 7195
        private string _InitializerInterceptor;

        // Token: 0x04001C1C RID: 7196
        private int _SetterInterceptor;

        // Token: 0x04001C1D RID: 7197
        private bool _ProducerInterceptor;

        // Token: 0x04001C1E RID: 7198
        private bool _StatusInterceptor = false;

        // Token: 0x04001C1F RID: 7199
        private FilterModelConsumer adapterInterceptor = null;

        // Token: 0x04001C20 RID: 7200
        private WriterInterceptor.FTPEncoding m_ResolverInterceptor;

        // Token: 0x060050C4 RID: 20676 RVA: 0x00138E68 File Offset: 0x00137068
        public WriterInterceptor()
        {
            this.Name = "FTP";
            this.TestMap(Resources.ftpIcon16x16);
            this.DeleteMap(Resources.favicon_32_ftp);
            this.GetMap(Resources.favicon_48_ftp);
            this.ComputeMap(MappingCode.CloudTypes.NAS);
        }

        // Token: 0x060050C5 RID: 20677 RVA: 0x00138EF1 File Offset: 0x001370F1
        public FtpDataConnectionType ValidateContainer()
        {
            // Maps a stored PASV mode to AutoPassive so the comparison in CustomizeContainer
            // matches what it would build; any other mode is returned unchanged.
            if (this.adapterInterceptor.DeleteBatchPage == FtpDataConnectionType.PASV)
            {
                return FtpDataConnectionType.AutoPassive;
            }
            return this.adapterInterceptor.DeleteBatchPage;
        }

        // Token: 0x060050C6 RID: 20678 RVA: 0x00138F10 File Offset: 0x00137110
        public FilterModelConsumer CustomizeContainer()
        {
            // Reuses the cached client only while port, server, user name, password and passive
            // flag still match the current settings; any change builds a fresh client. The cast
            // compares against 0 for passive and 4 for active, the enum values this check relies
            // on. Encoding, SSL and timeout are not compared, so changing only those keeps the old
            // client.
            if (this.adapterInterceptor == null || this.adapterInterceptor.CheckBatchCreator != this._SetterInterceptor || this.adapterInterceptor.PatchBatchCreator != this._InitializerInterceptor || this.adapterInterceptor.RemoveBatchDescriptor.UserName != this.m_ProcessInterceptor || this.adapterInterceptor.RemoveBatchDescriptor.Password != this._TestsInterceptor || (int)this.ValidateContainer() != (this._ProducerInterceptor ? 0 : 4))
            {
                this.adapterInterceptor = new FilterModelConsumer();
                // Autodetect leaves the client's default encoding untouched.
                if (this.m_ResolverInterceptor == WriterInterceptor.FTPEncoding.ForceUTF8)
                {
                    this.adapterInterceptor.DeleteBatchQueue = Encoding.UTF8;
                }
                else if (this.m_ResolverInterceptor == WriterInterceptor.FTPEncoding.LocalEncoding)
                {
                    this.adapterInterceptor.DeleteBatchQueue = Encoding.Default;
                }
                this.adapterInterceptor.CheckBatchCreator = this._SetterInterceptor;
                this.adapterInterceptor.PatchBatchCreator = this._InitializerInterceptor;
                // The setting is in seconds and the client takes milliseconds, so the default of
                // 15 becomes 15000.
                this.adapterInterceptor.ValidateBatchPage = (int)this.RevertMap().TestServer(this.Name + ".ReadTimeout", 15) * 1000;
                this.adapterInterceptor.RemoveBatchDescriptor = new NetworkCredential(this.m_ProcessInterceptor, this._TestsInterceptor);
                this.adapterInterceptor.InsertBatchPage = (this._StatusInterceptor ? FtpEncryptionMode.Explicit : FtpEncryptionMode.None);
                this.adapterInterceptor.DeleteBatchPage = (this._ProducerInterceptor ? FtpDataConnectionType.AutoPassive : FtpDataConnectionType.AutoActive);
            }
            return this.adapterInterceptor;
        }

        // Token: 0x060050C7 RID: 20679 RVA: 0x00139030 File Offset: 0x00137230
        public override void InitBatchCreator(SerializerPredicate v)
        {
            this.RateList(v);
            // Stored login, password and server pass through CountSetter on read and ResolveSetter
            // on write, so both must stay paired. Missing keys fall back to empty strings and to
            // port 21, no SSL, passive mode and encoding 0.
            this.m_ProcessInterceptor = Listeners.AuthenticationInterpreterListener.CountSetter(v.FillServer(this.Name + ".Login", ""));
            this._TestsInterceptor = Listeners.AuthenticationInterpreterListener.CountSetter(v.FillServer(this.Name + ".Password", ""));
            this._InitializerInterceptor = Listeners.AuthenticationInterpreterListener.CountSetter(v.FillServer(this.Name + ".Server", ""));
            // int.Parse and bool.Parse throw on a malformed stored value, so a bad setting aborts
            // this method before the dialog opens.
            this._SetterInterceptor = int.Parse(v.FillServer(this.Name + ".Port", "21"));
            this._StatusInterceptor = bool.Parse(v.FillServer(this.Name + ".SSL", "False"));
            this._ProducerInterceptor = bool.Parse(v.FillServer(this.Name + ".Passive", "True"));
            this.m_ResolverInterceptor = (WriterInterceptor.FTPEncoding)int.Parse(v.FillServer(this.Name + ".Encoding", "0"));
            Annotations.ReponseInterceptor reponseInterceptor = new Annotations.ReponseInterceptor(this._InitializerInterceptor, this.m_ProcessInterceptor, this._TestsInterceptor, this._SetterInterceptor, this._ProducerInterceptor, this._StatusInterceptor, this.m_ResolverInterceptor);
            // Cancelling the dialog leaves the fields holding the stored values and writes nothing
            // back.
            if (reponseInterceptor.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            this._InitializerInterceptor = reponseInterceptor._PoolInterceptor;
            this.m_ProcessInterceptor = reponseInterceptor._RepositoryInterceptor;
            this._TestsInterceptor = reponseInterceptor.connectionInterceptor;
            this._SetterInterceptor = reponseInterceptor._AccountInterceptor;
            this._ProducerInterceptor = reponseInterceptor.publisherInterceptor;
            this._StatusInterceptor = reponseInterceptor._InfoInterceptor;
            this.m_ResolverInterceptor = reponseInterceptor.proxyInterceptor;
            // A server shorter than two characters is rejected without saving, though the fields
            // already hold the dialog values.
            if (this._InitializerInterceptor.Length < 2)
            {
                return;
            }
            if (this._InitializerInterceptor.EndsWith("/"))
            {
                this._InitializerInterceptor = this._InitializerInterceptor.Substring(0, this._InitializerInterceptor.Length - 1);
            }
            if (this._InitializerInterceptor.StartsWith("ftp://"))
            {
                this._InitializerInterceptor = this._InitializerInterceptor.Substring(6, this._InitializerInterceptor.Length - 6);
            }
            // Settings are saved here without a test connection, unlike AwakeContainer which saves
            // only once VisitContainer connects.
            this.RevertMap().PublishServer(this.Name + ".Login", Listeners.AuthenticationInterpreterListener.ResolveSetter(this.m_ProcessInterceptor), false);
            this.RevertMap().PublishServer(this.Name + ".Password", Listeners.AuthenticationInterpreterListener.ResolveSetter(this._TestsInterceptor), false);
            this.RevertMap().PublishServer(this.Name + ".Server", Listeners.AuthenticationInterpreterListener.ResolveSetter(this._InitializerInterceptor), false);
            this.RevertMap().PublishServer(this.Name + ".SSL", this._StatusInterceptor.ToString(), false);
            this.RevertMap().PublishServer(this.Name + ".Passive", this._ProducerInterceptor.ToString(), false);
            this.RevertMap().PublishServer(this.Name + ".Port", this._SetterInterceptor.ToString(), false);
            this.RevertMap().PublishServer(this.Name + ".Encoding", ((int)this.m_ResolverInterceptor).ToString(), false);
        }

        // Token: 0x060050C8 RID: 20680 RVA: 0x001393A8 File Offset: 0x001375A8
        internal override List<ResolverModelConsumer> PostBatchCreator(SerializerPredicate value)
        {
            List<ResolverModelConsumer> list = new List<ResolverModelConsumer>();
            // The button reopens the login dialog against the same settings object.
            list.Add(new ResolverModelConsumer(ResolverModelConsumer.ParameterKind.Button, "Login parameters", "EDIT", null, value, delegate (SerializerPredicate p)
            {
                this.InitBatchCreator(p);
            }));
            list.Add(new ResolverModelConsumer(ResolverModelConsumer.ParameterKind.Numeric, "Data Timeout (seconds)", this.Name + ".ReadTimeout", 15, value, null));
            return list;
        }

        // Token: 0x060050C9 RID: 20681 RVA: 0x00139460 File Offset: 0x00137660
        public override SerializerPredicate DisableBatchCreator()
        {
            // A fresh settings object is bound before prompting, so the login flow always starts
            // from defaults.
            this.RateList(new SerializerPredicate());
            this.RevertMap().Provider = this.Name;
            bool result = this.CustomizeBatchCreator(this.RevertMap(), true);
            if (result)
            {
                // The account shows as "user - server" only after a successful login; null means
                // the user gave up.
                this.RevertMap().Name = this.m_ProcessInterceptor + " - " + this._InitializerInterceptor;
                return this.RevertMap();
            }
            return null;
        }

        // Token: 0x060050CA RID: 20682 RVA: 0x001394D0 File Offset: 0x001376D0
        private bool VisitContainer()
        {
            // Settings are persisted only after Connect succeeds, so a failed login never
            // overwrites the stored values. Any exception counts as failure.
            try
            {
                this.CustomizeContainer().Connect();
                this.RevertMap().PublishServer(this.Name + ".Login", Listeners.AuthenticationInterpreterListener.ResolveSetter(this.m_ProcessInterceptor), false);
                this.RevertMap().PublishServer(this.Name + ".Password", Listeners.AuthenticationInterpreterListener.ResolveSetter(this._TestsInterceptor), false);
                this.RevertMap().PublishServer(this.Name + ".Server", Listeners.AuthenticationInterpreterListener.ResolveSetter(this._InitializerInterceptor), false);
                this.RevertMap().PublishServer(this.Name + ".SSL", this._StatusInterceptor.ToString(), false);
                this.RevertMap().PublishServer(this.Name + ".Passive", this._ProducerInterceptor.ToString(), false);
                this.RevertMap().PublishServer(this.Name + ".Port", this._SetterInterceptor.ToString(), false);
                this.RevertMap().PublishServer(this.Name + ".Encoding", ((int)this.m_ResolverInterceptor).ToString(), false);
                return true;
            }
            catch
            {
                return false;
            }
        }

        // Token: 0x060050CB RID: 20683 RVA: 0x00139608 File Offset: 0x00137808
        public override ServerModelConsumer CustomizeBatchCreator(SerializerPredicate i, bool addcol = true)
        {
            WriterInterceptor.LoginPrompt prompt = new WriterInterceptor.LoginPrompt();
            prompt.m_ParamSerializer = this;
            this.RateList(i);
            this.m_ProcessInterceptor = Listeners.AuthenticationInterpreterListener.CountSetter(i.FillServer(this.Name + ".Login", ""));
            this._TestsInterceptor = Listeners.AuthenticationInterpreterListener.CountSetter(i.FillServer(this.Name + ".Password", ""));
            this._InitializerInterceptor = Listeners.AuthenticationInterpreterListener.CountSetter(i.FillServer(this.Name + ".Server", ""));
            this._SetterInterceptor = int.Parse(i.FillServer(this.Name + ".Port", "21"));
            this._StatusInterceptor = bool.Parse(i.FillServer(this.Name + ".SSL", "False"));
            this._ProducerInterceptor = bool.Parse(i.FillServer(this.Name + ".Passive", "True"));
            this.m_ResolverInterceptor = (WriterInterceptor.FTPEncoding)int.Parse(i.FillServer(this.Name + ".Encoding", "0"));
            bool flag = false;
            // A connection is attempted only when login, password and server are all non-empty;
            // otherwise it goes straight to the prompt.
            if (this.m_ProcessInterceptor.Length > 0 && this._TestsInterceptor.Length > 0 && this._InitializerInterceptor.Length > 0)
            {
                flag = this.VisitContainer();
            }
            if (!flag)
            {
                // With addcol false, a failed silent login returns without showing any dialog.
                if (!addcol)
                {
                    return new SessionExpiredError();
                }
                // Starts true, then DefinePublisher overwrites it with the dialog result. The read
                // below assumes RemoveSetter runs the delegate before returning.
                prompt._HelperSerializer = true;
                Listeners.AuthenticationInterpreterListener.RemoveSetter(new MethodInvoker(prompt.DefinePublisher));
                return prompt._HelperSerializer;
            }
            return true;
        }

        // Token: 0x060050CC RID: 20684 RVA: 0x0013971C File Offset: 0x0013791C
        private bool AwakeContainer()
        {
            Annotations.ReponseInterceptor reponseInterceptor = new Annotations.ReponseInterceptor(this._InitializerInterceptor, this.m_ProcessInterceptor, this._TestsInterceptor, this._SetterInterceptor, this._ProducerInterceptor, this._StatusInterceptor, this.m_ResolverInterceptor);
            if (reponseInterceptor.ShowDialog() != DialogResult.OK)
            {
                return false;
            }
            this._InitializerInterceptor = reponseInterceptor._PoolInterceptor;
            this.m_ProcessInterceptor = reponseInterceptor._RepositoryInterceptor;
            this._TestsInterceptor = reponseInterceptor.connectionInterceptor;
            this._SetterInterceptor = reponseInterceptor._AccountInterceptor;
            this._ProducerInterceptor = reponseInterceptor.publisherInterceptor;
            this._StatusInterceptor = reponseInterceptor._InfoInterceptor;
            this.m_ResolverInterceptor = reponseInterceptor.proxyInterceptor;
            // Unlike InitBatchCreator, this path saves nothing itself; VisitContainer persists the
            // values only when it connects.
            if (this._InitializerInterceptor.Length < 2)
            {
                return false;
            }
            if (this._InitializerInterceptor.EndsWith("/"))
            {
                this._InitializerInterceptor = this._InitializerInterceptor.Substring(0, this._InitializerInterceptor.Length - 1);
            }
            if (this._InitializerInterceptor.StartsWith("ftp://"))
            {
                this._InitializerInterceptor = this._InitializerInterceptor.Substring(6, this._InitializerInterceptor.Length - 6);
            }
            return this.VisitContainer();
        }

        // Token: 0x060050CD RID: 20685 RVA: 0x00139814 File Offset: 0x00137A14
        public override bool ChangeBatchCreator()
        {
            bool result;
            try
            {
                // The root listing is rebuilt on every call; on any failure it is set to null
                // rather than left partly filled.
                this._ConsumerCode = new List<Lists.AccountTokenList>();
                Renci.Consumers.ManagerInterceptor rootFolder = new Renci.Consumers.ManagerInterceptor("/", null, this);
                if (!rootFolder.Refresh())
                {
                    result = false;
                }
                else
                {
                    this._ConsumerCode.Add(rootFolder);
                    result = true;
                }
            }
            catch (InvalidProgramException ex)
            {
                throw ex;
            }
            catch
            {
                this._ConsumerCode = null;
                result = false;
            }
            return result;
        }

        // Token: 0x060050CE RID: 20686 RVA: 0x000043A3 File Offset: 0x000025A3
        public override bool PopBatchCreator()
        {
            return false;
        }

        // Token: 0x060050CF RID: 20687 RVA: 0x001398C8 File Offset: 0x00137AC8
        public override bool TestBatchCreator(CloudFeatures param)
        {
            switch (param)
            {
                // Only resumed downloads and editing of parameters are reported as supported;
                // every other feature, including ones not listed, returns false.
                case CloudFeatures.OpenFileInBrowser:
                case CloudFeatures.PlayVideo:
                case CloudFeatures.ContinueUpload:
                case CloudFeatures.ShowSizeInFolders:
                case CloudFeatures.CreateSharedLink:
                    return false;
                case CloudFeatures.ContinueDownload:
                case CloudFeatures.EditParameters:
                    return true;
                default:
                    return false;
            }
        }

        // Token: 0x02000537 RID: 1335
        private sealed class LoginPrompt
        {
            // Token: 0x04001C21 RID: 7201
            public WriterInterceptor m_ParamSerializer;

            // Token: 0x04001C22 RID: 7202
            public bool _HelperSerializer;

            // Token: 0x060050D1 RID: 20689 RVA: 0x000043A3 File Offset: 0x000025A3
            public LoginPrompt()
            {
            }

            // Token: 0x060050D2 RID: 20690 RVA: 0x00139929 File Offset: 0x00137B29
            internal void DefinePublisher()
            {
                this._HelperSerializer = this.m_ParamSerializer.AwakeContainer();
            }
        }

        // Token: 0x02000538 RID: 1336
        internal enum FTPEncoding
        {
            // Token: 0x04001C24 RID: 7204
            Autodetect,
            // Token: 0x04001C25 RID: 7205
            ForceUTF8,
            // Token: 0x04001C26 RID: 7206
            LocalEncoding
        }
    }
}
