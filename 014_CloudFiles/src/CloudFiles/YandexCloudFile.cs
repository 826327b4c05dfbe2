/*
 * Represents one file in cloud storage as an ICloudFile, built from a property dictionary that the
 * provider's API returned. _LoadFromDictionary fills identity, dates, size, share link, thumbnail
 * URL and MD5 from that dictionary. Later operations (rename, move, copy, delete, download URL,
 * share link) send requests through the CloudProviderYandex held in CloudProvider and parse the
 * JSON replies with JavaScriptSerializer. A reply that carries a link may be handed to
 * WaitForConfirmation, which blocks until the operation is done. After a successful rename or
 * move, Id, Name and the parent links are rewritten so the object matches the server. Downloads go
 * through FileDownloader, which asks this object for a download URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Web.Script.Serialization;
using System.Web;
using CloudClient;
using CloudYandex;
using CloudClient.Model;
using Downloads;
using Support;
using YandexDiskFolders;

namespace CloudFiles
{
    /// <summary>
    /// Клас файлу хмарного сервісу Яндекс. Реалізує інтерфейс ICloudFile.
    /// </summary>
    class YandexCloudFile : ICloudFile
    {
        /// <summary>
        /// Cached thumbnail bytes. They stay null until GetThumbnail first downloads them, and
        /// every later call returns the same array without asking the server again.
        /// </summary>
        private byte[] _thumbnail                       = null;

        /// <summary>
        /// The thumbnail URL read from the property dictionary. While it is null or empty,
        /// GetThumbnail returns null and caches nothing.
        /// </summary>
        public string GetThumbnailUrl()       { return _thumbnailUrl; }     private void SetThumbnailUrl(string value) { _thumbnailUrl = value; }            private string _thumbnailUrl;
        public string GetMd5Hash()        { return _md5Hash; }     private void SetMd5Hash(string value) { _md5Hash = value; }            private string _md5Hash;
        /// <summary>
        /// In the shown code the SHA-256 value is set only by CopyFrom, because _LoadFromDictionary
        /// never fills it. GetHash(SHA256) therefore returns null unless the value was copied from
        /// another instance.
        /// </summary>
        public string GetSha256Hash()       { return _sha256Hash; }     private void SetSha256Hash(string value) { _sha256Hash = value; }          private string _sha256Hash;
        /// <summary>
        /// The public link read from the property dictionary. GetShareLink returns it as-is when it
        /// is non-empty and only asks the server when it is empty.
        /// </summary>
        public string GetShareLink2()   { return _shareLink2; }     private void SetShareLink2(string value)     { _shareLink2 = value; }       private string _shareLink2;

        /// <summary>
        /// Конструктор класу. Створюїть екземпляр класу
        /// </summary>
        /// <param name="properties">JSON об'єкт зі словником властивостей файла.</param>
        /// <param name="parent">Папка до якої належить цей файл.</param>
        public YandexCloudFile(Dictionary<string, object> properties, ICloudFolder parent)
        {
            // The provider is taken from the parent, so a null parent makes the next line throw
            // NullReferenceException.
            _Parent                     = parent;
            CloudProvider             = parent.CloudProvider;
            // _LoadFromDictionary is virtual and is called from the constructor. An override in a
            // derived class therefore runs before that class's own constructor body.
            _LoadFromDictionary(properties);
        }

        /// <summary>
        /// Конструктор класу. Создає екземпляр класу.
        /// </summary>
        /// <param name="properties">Словник з переліком властивостей файлу.</param>
        /// <param name="provider">Об'єкт з'єднання з хмарним сервісом.</param>
        public YandexCloudFile(Dictionary<string, object> properties, CloudProviderYandex provider)
        {
            // With no parent, FullPath later builds a YandexFolder from Parent_Id the first time
            // it is read.
            _Parent                     = null;
            CloudProvider               = provider;
            _LoadFromDictionary(properties);
        }

        /// <summary>
        /// Метод копіювання значень з переданого у метод об'єкту у простоту.
        /// </summary>
        /// <param name="source">Об'єкт значення з якого треба копіювати</param>
        public override void CopyFrom(ICloudItem source)
        {
            base.CopyFrom(source);
            // The as-cast gives null when source is not a YandexCloudFile, so these four calls
            // throw NullReferenceException for any other ICloudItem. base.CopyFrom has already run
            // by then.
            SetShareLink2((source as YandexCloudFile).GetShareLink2());
            SetThumbnailUrl((source as YandexCloudFile).GetThumbnailUrl());
            SetMd5Hash((source as YandexCloudFile).GetMd5Hash());
            SetSha256Hash((source as YandexCloudFile).GetSha256Hash());
        }

        /// <summary>
        /// Метод встановлює повний наступний шлях до файлу хмарного сервісу.
        /// </summary>
        internal void UpdateIdFromParent()
        {
            // Id is rebuilt by joining the parent's Id with Name through CombineUrl. Name and
            // Parent must therefore already hold their new values, and a null Parent throws here.
            Parent_Id = Parent.Id;
            Id = CloudProviderYandex.CombineUrl(Parent.Id, Name);
        }
        /// <summary>
        /// Протокульрний метод для заповнення настройко файлу на основі словника властивостей.
        /// </summary>
        /// <param name="properties">Словник властивостей файлу.</param>
        protected virtual void _LoadFromDictionary(Dictionary<string, object> properties)
        {
            // Both the name key and the id key are required. A missing key throws
            // KeyNotFoundException from the indexer, and a non-string value throws
            // InvalidCastException.
            Name                        = (string)properties[StringTable.UFU(0)];
            Id                          = (string)properties[StringTable.UFU(12)];

            // When Id begins with the UFU(24) prefix, exactly five characters are removed.
            // Substring(5) is fixed, so the prefix must be five characters long.
            if(Id.StartsWith(StringTable.UFU(24)))
            {
                Id                      = Id.Substring(5);
            }

            // Parent_Id is the part of Id before the last UFU(38) separator. For a ten-character
            // Id whose last separator sits at index 4, Parent_Id is its first four characters. An
            // Id with no separator gives -1, and Substring then throws
            // ArgumentOutOfRangeException.
            Parent_Id                   = Id.Substring(0, Id.LastIndexOf(StringTable.UFU(38)));

            DateTime parsed;
            // RoundtripKind keeps the time zone kind written in the string. If parsing fails,
            // parsed becomes DateTime.MinValue instead of an exception being thrown, but the key
            // itself must still exist.
            DateTime.TryParse((string)properties[StringTable.UFU(44)], null, System.Globalization.DateTimeStyles.RoundtripKind, out parsed);
            CreatedTime                = parsed;

            // parsed is reused here. TryParse always overwrites it, even when it fails, so the
            // created time can never leak into UpdatedTime.
            DateTime.TryParse((string)properties[StringTable.UFU(62)], null, System.Globalization.DateTimeStyles.RoundtripKind, out parsed);
            UpdatedTime                = parsed;

            // Size is optional. When the key is absent, the previous Size stays. ToString followed
            // by Int64.Parse accepts whatever numeric type the deserializer produced.
            if(properties.ContainsKey(StringTable.UFU(82)))
            {
                Size                    = Int64.Parse(properties[StringTable.UFU(82)].ToString());
            }

            // Like the thumbnail URL and the MD5 below, the link is set only when its key exists.
            // A reload that lacks the key therefore keeps the old value.
            if (properties.ContainsKey(StringTable.UFU(94)))
            {
                SetShareLink2((string)properties[StringTable.UFU(94)]);
            }

            if (properties.ContainsKey(StringTable.UFU(118)))
            {
                SetThumbnailUrl((string)properties[StringTable.UFU(118)]);
            }

            if (properties.ContainsKey(StringTable.UFU(136)))
            {
                SetMd5Hash((string)properties[StringTable.UFU(136)]);
            }
        }

        /// <summary>
        /// Changing the created and updated times is not supported for this file type. Every call
        /// throws.
        /// </summary>
        public override bool Touch(DateTime created, DateTime updated)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Метод для одержання мініатюри файлу з хмарного сервісу.
        /// </summary>
        /// <returns>Массив байтів мініатюри.</returns>
        public override byte[] GetThumbnail()
        {
            // A cached thumbnail is returned at once, so the bytes are downloaded at most once per
            // instance.
            if (_thumbnail != null)
            {
                return _thumbnail;
            }

            if (!string.IsNullOrEmpty(GetThumbnailUrl()))
            {
                using (WebClient client = new WebClient())
                {
                    // The request is authorised with the UFU(176) prefix followed by the
                    // provider's current access token. This needs CloudProvider to be a
                    // CloudProviderYandex.
                    client.Headers.Add(StringTable.UFU(146), StringTable.UFU(176) + (CloudProvider as CloudProviderYandex).GetAccessToken());
                    // DownloadData blocks until the whole image is read. Network errors are not
                    // caught here and reach the caller.
                    _thumbnail              = client.DownloadData(GetThumbnailUrl());
                }

                return _thumbnail;
            }
            // When there is no URL, nothing is cached, so each later call checks the URL again.
            return null;
        }

        /// <summary>
        /// Метод для одержання об'єкта IDownloader, що реалізює завантаження файлу з хмарного сервісу.
        /// </summary>
        /// <param name="fileName">Визначене ім'я файлу, під яким його треба зберігати (рекомендоване ім'я файлу).</param>
        /// <returns>IDownloader об'єкт.</returns>
        public override IDownloader CreateDownloader(ref string fileName )
        {
            // fileName is left unchanged. FileDownloader requests the download URL only when
            // StartDownload runs, not when it is created.
            return new FileDownloader(this);
        }

        /// <summary>
        /// Метод для одержання URL завантаження файлу із хмарного сервісу.
        /// </summary>
        /// <returns>URL завантаження файлу.</returns>
        public override string GetDownloadUrl()
        {
            // Each call sends a new request carrying the URL-encoded Id, and the returned link is
            // not cached.
            string response             = (CloudProvider as CloudProviderYandex).SendRequest(StringTable.UFU(192), StringTable.UFU(244) + System.Web.HttpUtility.UrlEncode(Id), StringTable.UFU(258));

            JavaScriptSerializer serializer = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
            Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(response);
            // When the reply lacks the UFU(268) key, the method returns null. FileDownloader then
            // passes that null URL on to its base download routine.
            if (result.ContainsKey(StringTable.UFU(268)))
            {
                return (string)result[StringTable.UFU(268)];
            }

            return null;
        }

        /// <summary>
        /// Метод для перейменнування файлу у хмарному сервісі.
        /// </summary>
        /// <param name="newName">Нова повна назва файлу в хмарному серсісі (включно з шляхом у хмарному сревісі).</param>
        /// <returns></returns>
        public override CloudClient.Model.CloudResult Rename(string newName)
        {
            bool success                = false;
            try
            {
                // Only the last path segment changes: the folder part of Id up to its last
                // separator is kept and newName is appended. newName is therefore used as a bare
                // name inside the same folder.
                string newId            = Id.Substring(0, Id.LastIndexOf(StringTable.UFU(38))) + StringTable.UFU(38) + newName;
                // This is the same request shape that Move uses: the new path comes first,
                // followed by the current Id as the source.
                string response         = (CloudProvider as CloudProviderYandex).SendRequest(StringTable.UFU(280), StringTable.UFU(324) + System.Web.HttpUtility.UrlEncode(newId) + StringTable.UFU(368) + System.Web.HttpUtility.UrlEncode(Id), StringTable.UFU(384));

                // An empty body counts as immediate success, with no confirmation step.
                if (response.Length == 0)
                {
                    success             = true;
                }
                else
                {
                    JavaScriptSerializer serializer = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                    Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(response);
                    if (result.ContainsKey(StringTable.UFU(268)))
                    {
                        // A returned link that contains UFU(396) counts as already finished. Any
                        // other link is passed to WaitForConfirmation, which blocks until the
                        // provider reports the outcome.
                        if (((string)result[StringTable.UFU(268)]).Contains(StringTable.UFU(396)))
                        {
                            success     = true;
                        }
                        else
                        {
                            success     = (CloudProvider as CloudProviderYandex).WaitForConfirmation((string)result[StringTable.UFU(268)]);
                        }
                    }
                    else
                    {
                        success         = false;
                    }
                }

                if(success)
                {
                    // Name must be set before UpdateIdFromParent runs, because that method
                    // combines Parent.Id with Name. It also refreshes Parent_Id and overwrites the
                    // Id assigned just above.
                    Id = newId;
                    Name = newName;
                    UpdateIdFromParent();
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a network or JSON error, becomes a CloudResultError
                // carrying the message instead of being rethrown.
                return new CloudResultError(ex.Message);
            }



            // The bool is returned through an implicit conversion to CloudResult.
            return success;
        }

        public override CloudClient.Model.CloudResult Delete()
        {
            bool success                = false;

            try
            {
                // The URL-encoded Id identifies the file to delete.
                string response         = (CloudProvider as CloudProviderYandex).SendRequest(StringTable.UFU(418), StringTable.UFU(452) + System.Web.HttpUtility.UrlEncode(Id), StringTable.UFU(502));

                if (response.Length == 0)
                {
                    success             = true;
                }
                else
                {
                    JavaScriptSerializer serializer = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                    Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(response);
                    if (result.ContainsKey(StringTable.UFU(268)))
                    {
                        // Unlike Rename, Move and Copy, there is no UFU(396) shortcut here. Any
                        // returned link is passed to WaitForConfirmation.
                        success         = (CloudProvider as CloudProviderYandex).WaitForConfirmation((string)result[StringTable.UFU(268)]);
                    }
                    else
                    {
                        success         = false;
                    }
                }

                (CloudProvider as CloudProviderYandex).ResetRecycleBins();
            }
            catch(Exception ex)
            {
                return new CloudResultError(ex.Message);
            }

            if (success)
            {
                // The file is removed from its parent's cached list only when a parent is known
                // and that list has been loaded.
                if (_Parent != null && _Parent.Files != null)
                {
                    _Parent.Files.Remove(this);
                }
            }

            return success; 
        }

        public override CloudClient.Model.CloudResult Move(ICloudFolder destination)
        {
            bool success                = false;

            try
            {
                // The target path is the destination folder's Id combined with the current Name,
                // so the file keeps its name.
                string newId            = CloudProviderYandex.CombineUrl(destination.Id, Name);
                string response         = (CloudProvider as CloudProviderYandex).SendRequest(StringTable.UFU(280), StringTable.UFU(324) + System.Web.HttpUtility.UrlEncode(newId) + StringTable.UFU(368) + System.Web.HttpUtility.UrlEncode(Id), StringTable.UFU(384));

                if (response.Length == 0)
                {
                    success             = true;
                }
                else
                {
                    JavaScriptSerializer serializer = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                    Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(response);
                    if (result.ContainsKey(StringTable.UFU(268)))
                    {
                        if (((string)result[StringTable.UFU(268)]).Contains(StringTable.UFU(396)))
                        {
                            success     = true;
                        }
                        else
                        {
                            success     = (CloudProvider as CloudProviderYandex).WaitForConfirmation((string)result[StringTable.UFU(268)]);
                        }
                    }
                    else
                    {
                        success         = false;
                    }
                }

                if(success)
                {
                    // The file is taken out of the old parent's loaded list before _Parent is
                    // replaced, which keeps both cached lists consistent.
                    if (_Parent != null && _Parent.Files != null)
                    {
                        _Parent.Files.Remove(this);
                    }

                    // _Parent must point to the destination before UpdateIdFromParent runs, so the
                    // new Id is built from the destination's Id.
                    _Parent = destination;
                    if (destination.Files != null)
                    {
                        destination.Files.Add(this);
                    }

                    UpdateIdFromParent();
                }

            }
            catch(Exception ex)
            {
                return new CloudResultError(ex.Message);
            }

            return success;
        }

        public override CloudClient.Model.CloudResult Copy(ICloudFolder destination)
        {
            bool success                = false;

            try
            {
                string newId            = CloudProviderYandex.CombineUrl(destination.Id, Name);
                // This uses the same parameters as Move but a different request method, UFU(518),
                // so the original stays in place and this instance keeps describing it.
                string response         = (CloudProvider as CloudProviderYandex).SendRequest(StringTable.UFU(518), StringTable.UFU(324) + System.Web.HttpUtility.UrlEncode(newId) + StringTable.UFU(368) + System.Web.HttpUtility.UrlEncode(Id), StringTable.UFU(384));

                if (response.Length == 0)
                {
                    success             = true;
                }
                else
                {
                    JavaScriptSerializer serializer = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                    Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(response);
                    if (result.ContainsKey(StringTable.UFU(268)))
                    {
                        if (((string)result[StringTable.UFU(268)]).Contains(StringTable.UFU(396)))
                        {
                            success     = true;
                        }
                        else
                        {
                            success     = (CloudProvider as CloudProviderYandex).WaitForConfirmation((string)result[StringTable.UFU(268)]);
                        }
                    }
                    else
                    {
                        success         = false;
                    }
                }

                if (success)
                {
                    // No object is built for the new copy. Refresh reloads the destination so its
                    // contents include the copy.
                    destination.Refresh();
                }

            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }



            return success;
        }

        /// <summary>
        /// Opening the file in a browser is not supported for this file type. Every call throws.
        /// </summary>
        public override void OpenInWebBrowser()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Метод одержання посилання у мережі Інтернет, що можно використати для доступу до файлу хмарного сервісу.
        /// </summary>
        /// <returns>Рядок посилання.</returns>
        public override string GetShareLink()
        {
            // A known link is returned without a request. Only an empty link triggers the two-step
            // request below.
            if (!string.IsNullOrEmpty(GetShareLink2()))
            {
                return GetShareLink2();
            }

            try
            {
                string response        = (CloudProvider as CloudProviderYandex).SendRequest(StringTable.UFU(562), StringTable.UFU(244) + System.Web.HttpUtility.UrlEncode(Id), StringTable.UFU(612));

                JavaScriptSerializer serializer  = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                Dictionary<string, object> result  = serializer.Deserialize<Dictionary<string, object>>(response);
                // When the first reply carries UFU(268), the file's properties are fetched again.
                // _LoadFromDictionary then reloads the whole object (Name, Id, dates and size as
                // well as the link), and the link is read from that reload.
                if (result.ContainsKey(StringTable.UFU(268)))
                {
                    response            = (CloudProvider as CloudProviderYandex).SendRequest(StringTable.UFU(418), StringTable.UFU(622) + System.Web.HttpUtility.UrlEncode(Id), StringTable.UFU(258));
                    result              = serializer.Deserialize<Dictionary<string, object>>(response);
                    _LoadFromDictionary(result);

                    if (!string.IsNullOrEmpty(GetShareLink2()))
                    {
                        return GetShareLink2();
                    }
                }
            }
            catch
            {
                // Any failure gives an empty string rather than null or an exception.
                return "";
            }

            // This is reached when the first reply lacks UFU(268) or the reloaded properties still
            // hold no link.
            return "";
        }

        /// <summary>
        /// Властивість: повна назва файлу у хмарному сервісі.
        /// </summary>
        public override string FullPath
        {
            get
            {
                // A missing parent is built lazily from Parent_Id unless Parent_Id is null or just
                // the separator. Later reads reuse the same folder object.
                if (_Parent == null && Parent_Id != null && Parent_Id != StringTable.UFU(38))
                {
                    _Parent             = new YandexFolder(Parent_Id, (CloudProviderYandex)CloudProvider);
                }

                // The path is built recursively through each parent's FullPath, joined with the
                // separator. A file with no parent gives just its Name.
                if(_Parent != null)
                    return _Parent.FullPath + StringTable.UFU(38) + Name;

                return Name;
            }
        }


        /// <summary>
        /// Метод одержання хешу (значення контрольної суми) файлу у хмарному сервісі.
        /// </summary>
        /// <param name="hashType">Хеш-функція.</param>
        /// <returns>Хешо-об'єкт.</returns>
        public override Hash GetHash(HashEnum hashType)
        {
            // No request is sent. A hash is returned only when the requested type matches a stored
            // non-empty value. Any other case, including MD5 never being loaded, gives null.
            if (hashType == HashEnum.SHA256 && !string.IsNullOrEmpty(GetSha256Hash()))
            {
                return new Hash(HashEnum.SHA256, GetSha256Hash());
            }

            if (hashType == HashEnum.MD5 && !string.IsNullOrEmpty(GetMd5Hash()))
            {
                return new Hash(HashEnum.MD5, GetMd5Hash());
            }
        
            return null;
        }
    }
}
