/*
 * Holds a tree of location nodes whose single root is the Desktop node created in the constructor.
 * VerifyTests finds a node by walking down from the root, following children whose paths prefix
 * the wanted path, and registers a UNC server beforehand when needed. DisableTests instead walks
 * by name segments through StartTests.
 */
using CloudClient;
using AirExplorer.Actions;
using System;
using System.Windows;
using AirExplorer.Expressions;
using CloudClient.Misc;
using CloudClient.Model;
using AirExplorer.Items;
using System.Resources;
using System.Windows.Controls;
using AWS = Amazon.S3;
using Microsoft.WindowsAPICodePack.Dialogs;
using Amazon.S3;
using AirExplorer.Utils;
using Amazon.S3.Model;
using Microsoft.Azure.Storage.Blob;
using System.Security.Cryptography;
using AirExplorer.Roles;
using AirExplorer.Schemes;
using System.IO.Compression;
using System.Text.RegularExpressions;
using AirExplorer.Serialization;
using Renci.Instances;
using Renci.Consumers;
using Renci.Schemes;
using Renci.Common;
using AirExplorer.Services;
using AirExplorer.Filter;
using AirExplorer.Initializer;
using AirExplorer.Annotations;
using GongSolutions.Wpf.DragDrop;
using System.Collections.Generic;

namespace Renci.Schemes
{
    internal class ProxyObserverSchema
    {
        [System.Runtime.CompilerServices.SpecialName]
        public List<InitializerAttributeService> SetTests()
        {
            return _StateCollection;
        }
        [System.Runtime.CompilerServices.SpecialName]
        void ValidateTests(List<InitializerAttributeService> init)
        {
            _StateCollection = init;
        }
        /// <summary>
        /// Root list; index 0 is the Desktop node and is where both lookups start.
        /// </summary>
        private List<InitializerAttributeService> _StateCollection;
        public ProxyObserverSchema()
        {
            ValidateTests(new List<InitializerAttributeService>());
            InitializerAttributeService ct = new InitializerAttributeService(Environment.SpecialFolder.DesktopDirectory, null);
            SetTests().Add(ct);
        }
        internal InitializerAttributeService VerifyTests(string ident)
        {
            // A trailing backslash is appended so that the full-path comparison and the prefix
            // test below work on whole names.
            if (!ident.EndsWith("\\"))
            {
                ident += "\\";
            }
            // For UNC paths the server name is registered before the walk. Length > 2 excludes the
            // bare two-backslash string, which DestroyTests looks up itself, so the call cannot
            // recurse.
            if (ident.StartsWith("\\\\") && ident.Length > 2)
            {
                DestroyTests(ident);
            }
            InitializerAttributeService it = SetTests()[0];
            InitializerAttributeService lt;
            do
            {
                lt = null;
                foreach (InitializerAttributeService itr in it.ResetTests())
                {
                    string fullpath = itr.OrderBatchCreator();
                    // With the trailing backslash, "C:\Us\" is not a prefix of "C:\Users\",
                    // although "C:\Us" would be.
                    if (fullpath.Length > 0 && !fullpath.EndsWith("\\"))
                    {
                        fullpath += "\\";
                    }
                    if (fullpath == ident)
                    {
                        return itr;
                    }
                    if (fullpath.Length > 0)
                    {
                        if (ident.StartsWith(fullpath))
                        {
                            lt = itr;
                            break;
                        }
                    }
                    else
                    {
                        // A child with an empty path is a fallback to descend into; the loop keeps
                        // going, so a later sibling whose path is a prefix takes precedence
                        // through break.
                        lt = itr;
                    }
                }
                // When no child at a level matches, lt stays null, the loop ends and null is
                // returned.
                it = lt;
            } while (lt != null);
            return null;
        }
        private void DestroyTests(string task)
        {
            // For "\\srv\share" the regex captures "srv", which is added through PostTests under
            // the node for the two-backslash path. Any exception is swallowed so that VerifyTests
            // continues its walk.
            try
            {
                if (!task.EndsWith("\\"))
                {
                    task += "\\";
                }
                string select = Regex.Match(task, @"^\\\\([^\\]+)").Result("${1}");
                InitializerAttributeService rt = VerifyTests("\\\\");
                rt.PostTests(select, true);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Trace for "A\B\C": the first segment "A" is dropped, root.StartTests("B") runs, then
        /// that node's StartTests("C"), and rest becomes "" so the C node is returned. Input
        /// without a backslash makes Substring throw, and the catch returns null; a segment that
        /// StartTests cannot find also returns null.
        /// </summary>
        internal InitializerAttributeService DisableTests(string i)
        {
            try
            {
                string path;
                string rest;
                rest = i.Substring(0, i.IndexOf('\\'));
                path = i.Substring(i.IndexOf('\\') + 1);
                if (path.IndexOf('\\') > 0)
                {
                    rest = path.Substring(0, path.IndexOf('\\'));
                    path = path.Substring(path.IndexOf('\\') + 1);
                }
                else
                {
                    rest = path;
                    path = "";
                }
                InitializerAttributeService bt = SetTests()[0];
                while (rest.Length > 0)
                {
                    bt = bt.StartTests(rest);
                    if (bt == null)
                    {
                        break;
                    }
                    if (path.IndexOf('\\') > 0)
                    {
                        rest = path.Substring(0, path.IndexOf('\\'));
                        path = path.Substring(path.IndexOf('\\') + 1);
                    }
                    else
                    {
                        rest = path;
                        path = "";
                    }
                }
                return bt;
            }
            catch
            {
                return null;
            }
        }
    }
}
