using CloudClient.Model;

namespace ZALRIZO
{
    /// <summary>
    /// One local file whose upload meets a file of the same name in the cloud folder, with the user's answer
    /// (written from its caller, the upload's conflict resolver PDJACLCCFCLPFOENCDJGIPCLMLFNGBKFHIAO).
    /// </summary>
    internal class IAOMLMIFPECJMOMJAIFFJELHFEIODJKFCDKA
    {
        public ICloudFolder JCCIDLBCBADAMHBAPBCLBOAAEPNBEOHGOOFM;
        public string NLJACLLNOOMIJDEJECHIKMFJMKMOGJIOLMKJ;
        public CloudClient.ConflictOptions AILJGFGMOPHOCBNBONJPKKMGOEAPFFANJHLF;

        public IAOMLMIFPECJMOMJAIFFJELHFEIODJKFCDKA(ICloudFolder folder, string path)
        {
            JCCIDLBCBADAMHBAPBCLBOAAEPNBEOHGOOFM = folder;
            NLJACLLNOOMIJDEJECHIKMFJMKMOGJIOLMKJ = path;
            AILJGFGMOPHOCBNBONJPKKMGOEAPFFANJHLF = CloudClient.ConflictOptions.NotSelected;
        }
    }
}
