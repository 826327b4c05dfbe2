/*
 * Holds one stored version of a file: id, name, author, size, date and whether it can be restored;
 * subclasses fill it in through protected setters.
 */
using System;

namespace CloudClient.Model
{
    public class FileVersion
    {
        public string Id { get; protected set; }
        public string Name { get; protected set; }
        public string User { get; protected set; }
        public long Size { get; protected set; }
        public DateTime Date { get; protected set; }
        public bool RestoreSupported { get; protected set; }
    }

}
