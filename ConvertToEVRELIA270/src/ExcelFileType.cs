/*
 * Lists the categories an Excel file can be put in for link handling; NotSet has value zero, so it
 * is the default.
 */
using System.Windows;

namespace ConvertToEVRELIA270
{
    public enum ExcelFileType
        {
            NotSet,
            UnknownFileType,
            ExcelLinksNotSupported,
            ExcelLinksSupportedPre2007,
            ExcelLinksSupported2007,
        };
}
