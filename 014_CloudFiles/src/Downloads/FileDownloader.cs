using System.Collections.Generic;
using System.IO;
using CloudFiles;
using CloudClient.Model;

namespace Downloads
{
    /// <summary>
    /// Клас реалізації інтерфейсу IHttpDownloader. Описує процедуру завантаження файлів з хмарного сервісу на комп'ютер у потоці.
    /// </summary>
    class FileDownloader : IHttpDownloader
    {
        private ICloudFile _file;

        /// <summary>
        /// Конструктор класу. Створює екземпляр класу.
        /// </summary>
        /// <param name="file">Файл, який треба завантажити.</param>
        public FileDownloader(ICloudFile file)
        {
            _file = file;
        }

        /// <summary>
        /// Метод запуску процеса завантаження файлу у окремому потоці.
        /// </summary>
        /// <param name="stream">Потік, у який треба записати файл.</param>
        /// <param name="offset">Індекс у файлі (в байтах) з якого треба починати читати файл при завантаженні.</param>
        /// <returns>True - якщо збереження файлу почате успішно; False - якщо під час збереження файлу відбулися помилки.</returns>
        public override bool StartDownload(Stream stream, long offset)
        {
            // Every failure is reported as false, including one while getting the URL, so the
            // caller never sees the exception.
            try
            {
                // A fresh URL is requested on every start, so each start or resume makes its own
                // request.
                string url = _file.GetDownloadUrl();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                // The stored Size is passed along with the offset.
                base._startDownload(stream, offset, url, headers, _file.Size);
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
