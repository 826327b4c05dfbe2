using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace AirExplorer.Dictionaries
{
    /// <summary>
    /// FormLoginS3
    /// </summary>
    public partial class TestsErrorDic : Form
    {
        private string _helpLink;

        /// <summary>
        /// Gets the help link of the dialog
        /// </summary>
        /// <returns>string</returns>
        public string ResetBroadcaster()
        {
            return _helpLink;
        }

        /// <summary>
        /// Sets the help link of the dialog
        /// </summary>
        /// <param name="v">System.string</param>
        public void SetupBroadcaster(string v)
        {
            _helpLink = v;
        }

        /// <summary> Initializes a new instance of the <see cref="TestsErrorDic"/> class. </summary>
        public TestsErrorDic()
        {
            InitializeComponent();
        }

        internal static List<string> VisitBroadcaster(string title, List<string> endpoints, string endpoint, string accessKeyId, string secretAccessKey, string helpLink, string bucket, bool pathStyle, bool showPathStyle = true)
        {
            List<string> result = null;

            MethodInvoker showDialog = () =>
            {
                using (var dlg = new TestsErrorDic())
                {
                    dlg.labelServer.Text = AirExplorer.Filter.RuleListenerFilter.MoveTest().InterruptTest("RESTENDPOINT");
                    dlg.labelUser.Text = AirExplorer.Filter.RuleListenerFilter.MoveTest().InterruptTest("ACCESSKEYID");
                    dlg.labelPassword.Text = AirExplorer.Filter.RuleListenerFilter.MoveTest().InterruptTest("SECRETACCESSKEY");

                    dlg.Text = title;
                    dlg.linkLabelHelp.Visible = !string.IsNullOrEmpty(helpLink);
                    dlg.SetupBroadcaster(helpLink);
                    dlg.checkBoxPathStyle.Visible = showPathStyle;

                    if (endpoints != null)
                    {
                        foreach (var item in endpoints)
                        {
                            dlg.comboBoxEndPoint.Items.Add(item);
                        }
                    }
                    if (!string.IsNullOrEmpty(endpoint))
                    {
                        dlg.comboBoxEndPoint.Text = endpoint;
                    }
                    if (!string.IsNullOrEmpty(accessKeyId))
                    {
                        dlg.textBoxUser.Text = accessKeyId;
                    }
                    if (!string.IsNullOrEmpty(secretAccessKey))
                    {
                        dlg.textBoxPassword.Text = secretAccessKey;
                    }
                    if (!string.IsNullOrEmpty(bucket))
                    {
                        dlg.comboBoxBucket.Text = bucket;
                        dlg.checkBoxBucket.Checked = true;
                        dlg.comboBoxBucket.Enabled = true;
                    }
                    dlg.checkBoxPathStyle.Checked = pathStyle;

                    if (dlg.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(dlg.comboBoxEndPoint.Text))
                    {
                        result = new List<string>();
                        result.Add(dlg.comboBoxEndPoint.Text);
                        result.Add(dlg.textBoxUser.Text);
                        result.Add(dlg.textBoxPassword.Text);
                        result.Add(dlg.checkBoxBucket.Checked ? dlg.comboBoxBucket.Text : "");
                        result.Add(dlg.checkBoxPathStyle.Checked.ToString());
                    }
                }
            };
            AirExplorer.Listeners.AuthenticationInterpreterListener.RemoveSetter(showDialog);
            return result;
        }

        private void PrepareForm()
        {
            Renci.Instances.DicUtilsInstance.SearchIndexer().CalcIndexer().OrderException(this, true);
        }

        private void FormLoginS3_Load(object sender, EventArgs e)
        {
            PrepareForm();
        }

        private void linkLabelHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                AirExplorer.Listeners.AuthenticationInterpreterListener.InstantiateProducer(ResetBroadcaster());
            }
            catch
            {
            }
        }

        private void checkBoxBucket_CheckedChanged(object sender, EventArgs e)
        {
            comboBoxBucket.Enabled = checkBoxBucket.Checked;
        }

        private void buttonBuckets_Click(object sender, EventArgs e)
        {
            var key = textBoxUser.Text;
            var value = textBoxPassword.Text;
            var uri = comboBoxEndPoint.Text;
            var vhost = checkBoxPathStyle.Checked;

            if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(uri))
            {
                try
                {
                    var credentials = new Amazon.Runtime.BasicAWSCredentials(key, value);

                    if (!uri.StartsWith("http"))
                    {
                        uri = "https://" + uri;
                    }

                    var config = new Amazon.S3.AmazonS3Config() { ServiceURL = uri };

                    if (uri.Contains("digitaloceanspaces.com"))
                    {
                        config.SignatureVersion = "2";
                    }

                    // path style addressing
                    config.ForcePathStyle = vhost;

                    var client = new Amazon.S3.AmazonS3Client(credentials, config);

                    var buckets = client.ListBuckets().Buckets;

                    comboBoxBucket.Items.Clear();
                    foreach (var item in buckets)
                    {
                        comboBoxBucket.Items.Add(item.BucketName);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Can not get buckets list: " + ex.Message);
                    return;
                }

            }
        }
    }
}
